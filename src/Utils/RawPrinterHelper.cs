using System;
using System.Linq;
using Rensavio.API.PrintSpool;

namespace PrintService.Utils
{
    public static class RawPrinterHelper
    {
        /// <summary>
        /// Sends the text to the printer as one spooler document of datatype RAW, each char as one
        /// byte, so ESC/POS commands reach the printer unchanged. Returns false when the printer
        /// cannot be opened or the document is refused.
        /// </summary>
        public static bool SendStringToPrinter(string printerName, string text)
        {
            byte[] bytes = text.Select(c => (byte)c).ToArray();
            IntPtr handle;
            if (!WinSpool.OpenPrinter(printerName, out handle, IntPtr.Zero))
            {
                return false;
            }
            try
            {
                var doc = new DOC_INFO_1 { pDocName = "ESC/POS", pDataType = "RAW" };
                if (WinSpool.StartDocPrinter(handle, 1, ref doc) == 0)
                {
                    return false;
                }
                int written = 0;
                if (WinSpool.StartPagePrinter(handle))
                {
                    WinSpool.WritePrinter(handle, bytes, bytes.Length, out written);
                    WinSpool.EndPagePrinter(handle);
                }
                WinSpool.EndDocPrinter(handle);
                return written == bytes.Length;
            }
            finally
            {
                WinSpool.ClosePrinter(handle);
            }
        }
    }
}
