/*
 * Holds the labels printed on a receipt and fills them from the PrintService.Strings resources.
 * Load walks every public property by reflection and looks up the resource entry with the same
 * name. It uses the current thread's UI culture at the time of the call.
 */
using System.Resources;

namespace PrintService
{
    /// <summary>
    /// The receipt's labels, read from the Strings resource for the current UI culture; a
    /// language without a translation falls back to English.
    /// </summary>
    public class StringResources
    {
        private static readonly ResourceManager resources = new ResourceManager("PrintService.Strings", typeof(StringResources).Assembly);

        public string Telephone { get; set; }
        public string TaxId { get; set; }
        public string PrintPreview { get; set; }
        public string TaxInvoice { get; set; }
        public string Receipt { get; set; }
        public string DateTime { get; set; }
        public string OrderTaker { get; set; }
        public string ReceiptId { get; set; }
        public string Cashier { get; set; }
        public string CustomerCount { get; set; }
        public string Table { get; set; }
        public string Items { get; set; }
        public string Price { get; set; }
        public string Cancelled { get; set; }
        public string Discount { get; set; }
        public string SubTotal { get; set; }
        public string ItemDiscount { get; set; }
        public string ServiceCharge { get; set; }
        public string AdditionalDiscount { get; set; }
        public string VAT { get; set; }
        public string CreditCardCharge { get; set; }
        public string GrandTotal { get; set; }
        public string CreditCard { get; set; }
        public string Cash { get; set; }
        public string Change { get; set; }

        public void Load()
        {
            foreach (var property in GetType().GetProperties())
            {
                // Until Load runs, every label is null. A property with no matching resource entry
                // gets null, and any new property must be a writable string or SetValue throws.
                property.SetValue(this, resources.GetString(property.Name));
            }
        }
    }
}
