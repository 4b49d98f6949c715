/*
 * Checks that AppSettings values persist: a second instance reads back what the first wrote,
 * including a list with an empty entry and a font's size and style. Deleting a key removes it from
 * storage, and the properties then fall back to defaults.
 */
using System.Collections.Generic;
using System.Drawing;
using PrintService.Settings;
using Xunit;

namespace PrintService.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedValuesSurviveARestart()
        {
            var settings = new AppSettings();
            settings.CutPapar = true;
            settings.PrintCopyDelay = 3;
            settings.ShopName = "Rice shop";
            // The empty middle entry has to survive the round trip, or "Kitchen" would no longer
            // sit at index 2.
            settings.PrinterNames = new List<string> { "Receipt", "", "Kitchen" };
            settings.FooterFont = new Font("Arial", 9f, FontStyle.Italic);

            var restarted = new AppSettings();
            Assert.True(restarted.CutPapar);
            Assert.Equal(3, restarted.PrintCopyDelay);
            Assert.Equal("Rice shop", restarted.ShopName);
            Assert.Equal(new List<string> { "Receipt", "", "Kitchen" }, restarted.PrinterNames);
            Assert.Equal(9f, restarted.FooterFont.Size);
            Assert.Equal(FontStyle.Italic, restarted.FooterFont.Style);

            // This instance read 9 and 3 before the delete and reads a 10-point font and 0 after
            // it, so the getters go back to storage instead of returning earlier values.
            restarted.DeleteSetting("PrintCopyDelay");
            restarted.DeleteSetting("FooterFont");
            Assert.Null(new AppSettings().GetSetting("PrintCopyDelay"));
            Assert.Equal(0, restarted.PrintCopyDelay);
            Assert.Equal(10f, restarted.FooterFont.Size);
        }
    }
}
