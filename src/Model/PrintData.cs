/*
 * Wraps one print job, carrying either a receipt or a list of name-value lines, together with
 * flags for a delayed copy, paper cutting, opening the drawer and short printing. Each constructor
 * sets only one of the two payloads and leaves the other null. The two printable checks report
 * whether the payload that is set holds anything to print.
 */
using System;
using System.Collections.Generic;

namespace PrintService.Model
{
    public class PrintData
    {
        public Receipt Receipt { get; set; }
        public List<NameValue> NameValues { get; set; }
        /// <summary>
        /// These flags are set by ReceiptPrinter.AddPrintQueue after construction. A copy waits
        /// PrintCopyDelay + 1 seconds, so a delay of 0 still pauses for one second.
        /// </summary>
        public bool PrintCopy { get; set; }
        public int PrintCopyDelay { get; set; }
        public bool CutPaper { get; set; }
        public bool OpenDrawer { get; set; }
        /// <summary>
        /// True when the job targets a printer index above 0; such jobs never get the delayed copy.
        /// </summary>
        public bool IsShort { get; set; }
        public PrintData(Receipt receipt)
        {
            this.Receipt = receipt;
        }
        public PrintData(List<NameValue> values)
        {
            this.NameValues = values;
        }
        /// <summary>
        /// False when the receipt is missing or its item list is null or empty.
        /// </summary>
        public bool IsReceiptPrintable
        {
            get
            {
                if (this.Receipt == null)
                {
                    return false;
                }
                if (this.Receipt.OrderItems == null)
                {
                    return false;
                }
                if (this.Receipt.OrderItems.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }
        public bool IsNameValuesPrintable
        {
            get
            {
                if (NameValues == null)
                {
                    return false;
                }
                if (NameValues.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Example: items Tea x2 at 3.00 and Cake x1 at 2.50 give "Date: &lt;date&gt; OrderItems:
        /// [Teax2 3.00, Cakex1 2.50]". Name-value pairs follow on a new line as "Name: Value", each
        /// preceded by ", " once the result is non-empty.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            if (this.Receipt != null)
            {
                result = result + "Date: " + this.Receipt.Date.ToString();
                if (this.Receipt.OrderItems != null)
                {
                    result += " OrderItems: [";
                    for (int i = 0; i < this.Receipt.OrderItems.Count; i++)
                    {
                        ReceiptItem receiptItem = this.Receipt.OrderItems[i];
                        if (i > 0)
                        {
                            result += ", ";
                        }
                        result = result + receiptItem.Name + "x" + receiptItem.Quantity + " " + receiptItem.ExtendedPrice;
                    }
                    result += "]";
                }
            }
            if (this.NameValues != null)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += System.Environment.NewLine;
                }
                foreach (NameValue current in this.NameValues)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += ", ";
                    }
                    result = result + current.Name + ": " + current.Value;
                }
            }
            return result;
        }
    }
}
