/*
 * Checks that cloning a receipt copies its item list and each item's printer list but shares the
 * logo bitmap, and checks how print data renders as text.
 */
using PrintService.Model;
using Xunit;

namespace PrintService.Tests
{
    public class ModelTests
    {
        [Fact]
        public void CloneIsDeepAndToStringSummarises()
        {
            var receipt = StandIns.Receipt(StandIns.Item("Fried rice", 1));
            var clone = (Receipt)receipt.Clone();
            // The clone's item gains printer 2 and the clone's list is emptied, yet the original
            // keeps its one item routed to printer 1.
            clone.OrderItems[0].Printers.Add(2);
            clone.OrderItems.Clear();
            Assert.Equal(new[] { 1 }, receipt.OrderItems[0].Printers);
            receipt.Logo = new System.Drawing.Bitmap(2, 2);
            Assert.Same(receipt.Logo, ((Receipt)receipt.Clone()).Logo);

            string line = new PrintData(receipt) { NameValues = new System.Collections.Generic.List<NameValue> { new NameValue { Name = "Table", Value = "4" } } }.ToString();
            // The item renders as name, "x", quantity 2 and price 3.5, and each name-value pair
            // follows on a new line as ", Name: Value".
            Assert.EndsWith("OrderItems: [Fried ricex2 3.5]" + System.Environment.NewLine + ", Table: 4", line);
        }
    }
}
