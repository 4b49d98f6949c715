/*
 * One order line on a receipt: its name, quantity, prices, discount, set numbers, cancel flag and
 * the printer indexes it is routed to. Instances come from the constructors, from a JObject or
 * from Clone. ToString gives a tab-separated line.
 */
using System;
using System.Collections.Generic;
using PrintService.JSON;

namespace PrintService.Model
{
    public class ReceiptItem : ICloneable
    {
        public string Name { get; set; }
        public double Quantity { get; set; }
        public decimal ExtendedPrice { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public string DiscountText { get; set; }
        public decimal DiscountedPrice { get; set; }
        public string ToppingList { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Printer indexes this item goes to; ReceiptPrinter.EnsureReceiptData sends an item with a
        /// null list to printer 0 only.
        /// </summary>
        public List<int> Printers { get; set; }
        public int MajorSet { get; set; }
        public int MinorSet { get; set; }
        public bool IsCancelled { get; set; }
        public List<string> Tags = new List<string>();

        /// <summary>
        /// Reads only Name, Quantity and Price. The JSON price lands in ExtendedPrice while Price
        /// stays 0, and the integer quantity widens to double.
        /// </summary>
        public static ReceiptItem fromJObject(JObject obj)
        {   
            return new ReceiptItem
            {
                Name = obj.ObjectValue["Name"].StringValue,
                Quantity = obj.ObjectValue["Quantity"].IntValue,
                ExtendedPrice = (decimal)(obj.ObjectValue["Price"].FloatValue),
            };
        }

        public ReceiptItem() { }
        public ReceiptItem(string product, int quantity, decimal price, int majorSet = 0, int minorSet = 0)
            : this(product, quantity, price, 0, majorSet, minorSet, "")
        {
        }
        /// <summary>
        /// Price and ExtendedPrice both start at the given price. For example, ("Tea", 2, 3.50m, 0)
        /// gives 3.50 for both, not 7.00.
        /// </summary>
        public ReceiptItem(string product, int quantity, decimal price, decimal discount, int majorSet = 0, int minorSet = 0, string discountText = "")
        {
            this.Name = product;
            this.Quantity = quantity;
            this.ExtendedPrice = price;
            this.Price = price;
            this.Discount = discount;
            this.DiscountText = discountText;
            this.MinorSet = minorSet;
            this.MajorSet = majorSet;
        }

        public override string ToString()
        {
            return this.Name + "\t" + this.Quantity + "\t" + this.ExtendedPrice.ToString("0.00");
        }

        /// <summary>
        /// Copies the name, quantity, prices, discount, cancel flag and set numbers. Printers,
        /// Tags, ToppingList, Comments and DiscountedPrice keep their defaults on the copy.
        /// </summary>
        public object Clone()
        {
            return new ReceiptItem()
            {
                Name = this.Name,
                Quantity = this.Quantity,
                ExtendedPrice = this.ExtendedPrice,
                Price = this.Price,
                Discount = this.Discount,
                DiscountText = this.DiscountText,
                IsCancelled = this.IsCancelled,
                MajorSet = this.MajorSet,
                MinorSet = this.MinorSet
            };
        }
    }
}
