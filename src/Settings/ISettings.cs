/*
 * Declares the contract for the print service's settings: receipt text and fonts, the printer
 * names and port, switches for printing behaviour, and a generic store addressed by string keys
 * through GetSetting, SaveSetting and DeleteSetting. Implementations decide where values are kept.
 */
namespace PrintService.Settings
{
    using System.Collections.Generic;
    using System.Drawing;

    public interface ISettings
    {
        string Address { get; set; }

        bool Checked { get; set; }

        bool CutPapar { get; set; }

        string Footer { get; set; }

        Font GeneralFont { get; set; }

        Font TitleFont { get; set; }

        Font FooterFont { get; set; }

        Font ShopNameFont { get; set; }

        string Logo { get; set; }

        bool IsTaxInvoice { get; set; }

        string Language { get; set; }

        string LatestVersion { get; set; }

        int Port { get; set; }

        /// <summary>
        /// The getter hands back a mutable list, so callers can change its contents without going
        /// through the setter.
        /// </summary>
        List<string> PrinterNames { get; set; }

        bool PrintCopy { get; set; }

        int PrintCopyDelay { get; set; }

        string ShopName { get; set; }

        bool SkipPrintingItemWithPrice0 { get; set; }

        /// <summary>
        /// Used to left/right the print region to avoid miss printing of the last several character.
        /// </summary>
        int OffsetRight { get; set; }

        string TaxId { get; set; }

        string Telephone { get; set; }

        bool IsAutoStart { get; set; }

        /// <summary>
        /// The result is typed object, so callers must cast it to whatever type was saved under the
        /// key.
        /// </summary>
        object GetSetting(string key);

        bool SaveSetting(string key, object value);

        void DeleteSetting(string key);

        bool SecondCashier { get; set; }

        bool OrderCheckerPaper { get; set; }

        string CheckerList { get; set; }

        bool MakeSound { get; set; }
    }
}
