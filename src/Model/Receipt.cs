/*
 * Carries everything a printed receipt shows: the shop header, order items, custom header and
 * footer lines, payment amounts and totals, and flags such as copy, preview, pay-now and void. The
 * constructor starts each new instance with an empty item list and a default discount request.
 * Clone makes an independent copy through a Newtonsoft JSON round trip, and ReceiptPrinter filters
 * items on that copy for each printer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.Script.Serialization;

using Newtonsoft.Json;

namespace PrintService.Model
{
    public class Receipt : ICloneable
    {
        public string CardChargeText { get; set; }
        public string UniqueId { get; set; }
        /// <summary>
        /// Marked JsonIgnore so that serialization skips it; any code that serializes a Receipt
        /// outside Clone loses the logo.
        /// </summary>
        [JsonIgnore]
        public Image Logo { get; set; }
        public DateTime Date { get; set; }
        public string DateString { get; set; }
        public string ReceiptId { get; set; }
        public string ShopName { get; set; }
        public string Address { get; set; }
        public string Telephone { get; set; }
        public string TaxId { get; set; }
        public string Cashier { get; set; }
        public string ShopId { get; set; }
        public string Reference { get; set; }
        public string OrderTaker { get; set; }
        public string Note { get; set; }
        public string Table { get; set; }
        public List<NameValue> CustomHeaders { get; set; }
        /// <summary>
        /// ReceiptPrinter.EnsureReceiptData clears this list on a clone and refills it with the
        /// original's item objects that are routed to the target printer.
        /// </summary>
        public List<ReceiptItem> OrderItems { get; set; }
        public List<NameValue> CustomFooters { get; set; }
        public decimal Discount { get; set; }
        public DiscountRequest DiscountRequest { get; set; }
        public decimal Received { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public PrintMode PrintMode { get; set; }
        public string PaymentType { get; set; }
        public decimal Change { get; set; }
        public decimal Vat { get; set; }
        public decimal ServiceCharge { get; set; }
        public decimal CardCharge { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Rounding { get; set; }
        public decimal GrandTotal { get; set; }
        public string Comments { get; set; }
        public string Footer { get; set; }
        /// <summary>
        /// EnsureReceiptData sets this on printer 0's receipt when a routed item also names printer
        /// 0.
        /// </summary>
        public bool IsCopy { get; set; }
        /// <summary>
        /// Null or false means not a preview; only true suppresses the printed copy.
        /// </summary>
        public bool? IsPreview { get; set; }
        /// <summary>
        /// ReceiptPrinter.Print prints a pay-now receipt twice, whatever PrintCopy says.
        /// </summary>
        public bool IsPayNow { get; set; }
        public bool IsVoid { get; set; }
        public string WaterMark { get; set; }
        public bool OpenDrawer { get; set; }
        public string VatText { get; set; }
        public string ServiceChargeText { get; set; }
        public string DiscountText { get; set; }
        public string CustomerCount { get; set; }

        public bool IsToKitchen { get; set; }
        public bool IsMoveTable { get; set; }
        public VatType VatMode { get; set; }
        public decimal VatValue { get; set; }
        public bool IsReprint { get; set; }
        public bool IsHideQtyComboSet { get; set; }
        public int ServiceMode { get; set; }
        public decimal ServiceValue { get; set; }
        public decimal AccumulateGrandTotal { get; set; }
        public int CountNoOfJobs { get; set; }
        public decimal PreviousGrandTotal { get; set; }
        public String NoOfJobs { get; set; }
        /// <summary>
        /// Makes OrderItems and DiscountRequest non-null on a new Receipt, so callers can add items
        /// without a check.
        /// </summary>
        public Receipt()
        {
            this.OrderItems = new List<ReceiptItem>();
            this.DiscountRequest = new DiscountRequest();
        }

        /// <summary>
        /// Deep copy through a JSON round trip, so filtering items on the copy never touches the
        /// original. Logo, which JSON cannot carry, is left out of the round trip and shared with
        /// the copy.
        /// </summary>
        public object Clone()
        {
            var jsonData = JsonConvert.SerializeObject(this);
            var copy = JsonConvert.DeserializeObject<Receipt>(jsonData);
            copy.Logo = this.Logo;
            return copy;
        }
    }
    /// <summary>
    /// Requested discount, given as a value and a DiscountType mode.
    /// </summary>
    public class DiscountRequest
    {
        public decimal Value { get; set; }
        public DiscountType Mode { get; set; }
    }
}
