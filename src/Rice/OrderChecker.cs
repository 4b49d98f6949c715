/*
 * Sends per-item order slips to selected receipt printers. A comma-separated list of printer
 * indexes, set through the constructor or SetChecker, decides which printers may take slips.
 * PrintChecker is called with one printer index at a time and queues a slip for every order item
 * routed to that index. Each slip holds the reference and time, quantity, name, toppings, comments
 * and order taker. Printers are addressed by their position in the list held in _printers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PrintService.Model;
using PrintService.Print;

namespace PrintService.Rice
{
    internal class OrderChecker
    {
        /// <summary>
        /// Holds the caller's list itself, so ClearPrinter empties that same list for every holder
        /// of it.
        /// </summary>
        private List<ReceiptPrinter> _printers;
        /// <summary>
        /// Printer indexes allowed to receive slips; while empty, PrintChecker queues nothing.
        /// </summary>
        private List<int> _printerToUse = new List<int>();

        public OrderChecker(List<ReceiptPrinter> printers)
        {
            _printers = printers;
        }

        public OrderChecker(List<ReceiptPrinter> printers, string textOrderChecker)
        {
            _printers = printers;
            // A null text leaves the allowed list empty.
            if (textOrderChecker == null) return;
            SetChecker(textOrderChecker);
        }

        public void SetPrinter(List<ReceiptPrinter> printers)
        {
            _printers = printers;
        }

        public void ClearPrinter()
        {
            _printers.Clear();
        }

        public void SetChecker(string text)
        {
            // Text "1,3" gives [1, 3]; one entry that fails to convert, or null text, leaves the
            // list empty instead of keeping the earlier entries.
            try
            {
                _printerToUse.Clear();
                foreach (var entry in text.Split(','))
                {
                    _printerToUse.Add(Convert.ToInt16(entry));
                }
            }
            catch (Exception )
            {
                _printerToUse.Clear();
            }
        }

        public void PrintChecker(Receipt receipt,int currentPrinterLoop)
        {
            // Index 0 is never served here, even if listed.
            if (currentPrinterLoop == 0) return;
            if (!_printerToUse.Contains(currentPrinterLoop)) return;

            var time = receipt.Date;
            // 1-based position of the current item, advanced per item rather than per printer
            // entry; with 3 items only the third matches totalOrder and gets the extra line feeds.
            int totalLoop = 1;
            int totalOrder = receipt.OrderItems.Count;

            foreach (var row in receipt.OrderItems)
            {
                // An item without a printer list belongs to the main receipt only.
                foreach (var printerIndex in row.Printers ?? new List<int>())
                {
                    var printable = new List<NameValue>();
                    if (totalLoop == totalOrder)
                    {
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "_" });
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "_" });
                    }

                    // The time is shown in en-GB day and month-name form, such as 05/Mar 14:07:09.
                    printable.Add(new NameValue() { Name = receipt.Reference, Value = time.ToString("dd/MMM HH:mm:ss", new CultureInfo("en-GB")) });

                    var itemToPrint = row.Quantity + "  " + row.Name;

                    if (row.ToppingList != null && !row.ToppingList.Equals(""))
                        itemToPrint = itemToPrint + " (" + row.ToppingList + ")";

                    printable.Add(new NameValue() { Name = "PrintTextLine", Value = itemToPrint });
                    if (row.Comments != null && !row.Comments.Equals(""))
                    {
                        var comments = "      " + row.Comments;
                        printable.Add(new NameValue() { Name = "PrintTextLine", Value = comments });
                    }

                    printable.Add(new NameValue() { Name = " ", Value = receipt.OrderTaker });

                    if (totalLoop == totalOrder)
                    {
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "\n" });
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "\n" });
                    }

                    if (totalLoop == totalOrder)
                    {
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "_" });
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "_" });
                    }

                    if (totalLoop == totalOrder)
                    {
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "_" });
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "_" });
                    }

                    if (totalLoop == totalOrder)
                    {
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "_" });
                        printable.Add(new NameValue() { Name = "LineFeed", Value = "_" });
                    }

                    // A slip is built for every printer index on the item but queued only for the
                    // printer of this call, with its sound turned off first.
                    if (printerIndex == currentPrinterLoop)
                    {
                        _printers[printerIndex].CanMakeSound = false;
                        _printers[printerIndex].AddPrintQueue(0, printable);
                    }
                }

                totalLoop++;
            }
        }
    }
}
