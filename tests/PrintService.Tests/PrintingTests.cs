/*
 * Drives ReceiptPrinter and OrderChecker and checks what lands in the CUPS queues: a full receipt
 * with drawer, copy and cuts, a station ticket after the buzzer, routing of items by printer
 * index, a name-value list and per-item checker tickets. Most tests send work through
 * StandIns.Jobs, which waits for the expected job count and an idle queue, then compare raw bytes
 * or read PostScript text back through Ghostscript.
 */
using System.Collections.Generic;
using System.Linq;
using PrintService.Model;
using PrintService.Print;
using PrintService.Rice;
using Xunit;

namespace PrintService.Tests
{
    public class PrintingTests
    {
        /// <summary>
        /// Raw command jobs are compared byte for byte with what reaches the queue; SpoolerTests
        /// checks the same sequences sent on their own.
        /// </summary>
        static readonly byte[] Drawer = { 0x1B, 0x70, 0x00, 0x19, 0xFA };
        static readonly byte[] Cut = { 0x1B, 0x40, 0x1D, 0x56, 0x00 };
        static readonly byte[] Buzzer = { 0x1B, 0x42, 0x03, 0x02 };

        [Fact]
        public void FullReceiptWithDrawerCopyAndCuts()
        {
            var printer = StandIns.Printer("Receipt");
            var receipt = StandIns.Receipt(StandIns.Item("Fried rice"), StandIns.Item("Green tea"));
            receipt.IsPreview = false;
            var jobs = StandIns.Jobs("Receipt", 5, () => Assert.True(printer.AddPrintQueue(0, receipt, true, true, true, 0)));
            printer.Close();

            Assert.Equal(Drawer, jobs[0]);
            // Two cuts and two PostScript prints, each with both items, plus the leading drawer
            // job make exactly the five jobs checked below.
            Assert.Equal(2, jobs.Count(j => j.SequenceEqual(Cut)));
            var prints = jobs.Where(StandIns.IsPostScript).Select(StandIns.Text).ToList();
            Assert.Equal(2, prints.Count);
            Assert.All(prints, text => Assert.Contains("Fried rice", text));
            Assert.All(prints, text => Assert.Contains("Green tea", text));
            Assert.Equal(5, jobs.Count);
        }

        [Fact]
        public void StationTicketAfterBuzzer()
        {
            var printer = StandIns.Printer("Kitchen");
            printer.setMakeSound(true);
            var receipt = StandIns.Receipt(StandIns.Item("Fried rice", 1), StandIns.Item("Green tea", 2));
            // Fried rice lists printer 1 and Green tea lists printer 2, so index 1 gets the buzzer
            // job first and then one ticket holding only Fried rice.
            var jobs = StandIns.Jobs("Kitchen", 2, () => printer.AddPrintQueue(1, receipt, false, false, false, 0));

            Assert.Equal(Buzzer, jobs[0]);
            string ticket = StandIns.Text(jobs.Single(StandIns.IsPostScript));
            Assert.Contains("Fried rice", ticket);
            Assert.DoesNotContain("Green tea", ticket);
            // Neither item here lists printer 0, and the data for printer 0 comes back null.
            Assert.Null(printer.EnsureReceiptData(0, receipt));
            printer.Close();
        }

        [Fact]
        public void MainPrinterKeepsRoutedItemsWhateverTheirOrder()
        {
            var printer = new ReceiptPrinter("");
            // The same two items in both orders show that the result does not depend on item
            // position.
            foreach (var receipt in new[] {
                StandIns.Receipt(StandIns.Item("Fried rice", 0, 1), StandIns.Item("Green tea", 1)),
                StandIns.Receipt(StandIns.Item("Green tea", 1), StandIns.Item("Fried rice", 0, 1)) })
            {
                // Only Fried rice lists printer 0 (with printer 1), so printer 0's data holds that
                // item alone and is marked as a copy.
                var data = printer.EnsureReceiptData(0, receipt);
                Assert.Equal("Fried rice", data.Receipt.OrderItems.Single().Name);
                Assert.True(data.Receipt.IsCopy);
            }
        }

        [Fact]
        public void NameValueList()
        {
            var printer = StandIns.Printer("Receipt");
            var values = new List<NameValue> {
                new NameValue { Name = "PrintTitle", Value = "Closing" },
                new NameValue { Name = "Cash", Value = "120.00" } };
            // The overload taking a name-value list gives a single job whose text holds both the
            // title value and the other name.
            var jobs = StandIns.Jobs("Receipt", 1, () => printer.AddPrintQueue(0, values));
            printer.Close();

            string text = StandIns.Text(jobs.Single());
            Assert.Contains("Closing", text);
            Assert.Contains("Cash", text);
        }

        [Fact]
        public void OrderCheckerTicketPerRoutedItem()
        {
            var printers = new List<ReceiptPrinter> { StandIns.Printer("Receipt"), StandIns.Printer("Kitchen") };
            var receipt = StandIns.Receipt(StandIns.Item("Fried rice", 1), StandIns.Item("Soup"), StandIns.Item("Green tea", 0, 1));

            // Soup lists no printer and gets no ticket; Fried rice and Green tea both list printer
            // 1, so the Kitchen queue gets one ticket each, with quantity 2 before the name.
            var kitchen = StandIns.Jobs("Kitchen", 2, () => new OrderChecker(printers, "1").PrintChecker(receipt, 1));
            var tickets = kitchen.Select(StandIns.Text).ToList();
            Assert.Equal(2, tickets.Count);
            Assert.Contains("2  Fried rice", tickets[0]);
            Assert.Contains("2  Green tea", tickets[1]);

            // With "0,1" and index 0 the Receipt queue gets nothing, even though Green tea lists
            // printer 0; with "2" and index 1 the Kitchen queue gets nothing either.
            Assert.Empty(StandIns.Jobs("Receipt", 0, () => new OrderChecker(printers, "0,1").PrintChecker(receipt, 0)));
            Assert.Empty(StandIns.Jobs("Kitchen", 0, () => new OrderChecker(printers, "2").PrintChecker(receipt, 1)));
            printers.ForEach(p => p.Close());
        }
    }
}
