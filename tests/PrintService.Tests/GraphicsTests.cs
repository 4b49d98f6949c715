/*
 * Checks that a receipt is drawn onto a caller's Graphics and that the labels load in English for
 * a culture without a translation.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using PrintService.Print;
using Xunit;

namespace PrintService.Tests
{
    public class GraphicsTests
    {
        [Fact]
        public void ReceiptDrawnOntoCallersGraphics()
        {
            using (var bitmap = new Bitmap(300, 1000))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                var receipt = StandIns.Receipt(StandIns.Item("Fried rice"));
                var graphics = new ReceiptGraphics(g, receipt, 300) { StringResources = new StringResources() };
                graphics.StringResources.Load();
                graphics.Print();

                Assert.Equal("Thank you", graphics.Data.Receipt.Footer);
                // Finds the lowest row that holds a dark pixel (red below 128); Last throws if the
                // bitmap stayed blank. The range checks that the drawing reached below row 100 but
                // not beyond the height the graphics reports.
                int lowest = Enumerable.Range(0, bitmap.Height).Last(y => Enumerable.Range(0, bitmap.Width).Any(x => bitmap.GetPixel(x, y).R < 128));
                Assert.InRange(lowest, 100, graphics.Height);
            }
        }

        [Fact]
        public void LabelsLoadInEnglishWhenNoTranslation()
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            var labels = new StringResources();
            labels.Load();
            // The culture is restored before the asserts, so a failing assert does not leave this
            // thread in French.
            Thread.CurrentThread.CurrentUICulture = culture;

            Assert.Equal("Grand total", labels.GrandTotal);
            Assert.All(typeof(StringResources).GetProperties(), p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(labels))));
        }
    }
}
