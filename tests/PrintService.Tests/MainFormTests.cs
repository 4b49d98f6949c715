/*
 * Runs the real form end to end: the settings are saved to the settings file, the form runs on its
 * own UI thread, and receipts are posted to its HTTP port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using PrintService.Settings;
using Xunit;

namespace PrintService.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Returns the HTTP status and body. WebClient throws on non-success codes, so a 400 body
        /// is read from the exception's response.
        /// </summary>
        static int Post(string body, out string answer)
        {
            using (var client = new WebClient())
            {
                try
                {
                    answer = client.UploadString("http://localhost:18089/", body);
                    return 200;
                }
                catch (WebException e)
                {
                    var response = (HttpWebResponse)e.Response;
                    answer = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    return (int)response.StatusCode;
                }
            }
        }

        [Fact]
        public void PostedReceiptReachesItsPrinters()
        {
            // MainForm builds its own AppSettings, so these values reach it only through the file
            // each setter writes; they must be set before the form is created.
            var settings = new AppSettings();
            settings.PrinterNames = new List<string> { "Receipt", "Kitchen" };
            // Must match the port that Post sends to.
            settings.Port = 18089;
            settings.ShopName = "Rice shop";
            settings.CutPapar = false;
            settings.PrintCopy = false;

            MainForm form = null;
            var started = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                form = new MainForm();
                form.Shown += (s, e) => started.Set();
                Application.Run(form);
            });
            // The form needs an STA thread with its own message loop so that BeginInvoke calls
            // from the listener thread are processed.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(started.WaitOne(30000));

            string answer = null;
            var kitchen = new List<byte[]>();
            // Fried rice names no printers while Green tea lists 0 and 1, so the asserts below
            // expect both items on Receipt and only Green tea on Kitchen.
            string receipt = "{\"Date\": \"2026-12-13T12:30:00\", \"ReceiptId\": \"R-18\", \"OrderItems\": [" +
                "{\"Name\": \"Fried rice\", \"Quantity\": 1, \"ExtendedPrice\": 5}," +
                "{\"Name\": \"Green tea\", \"Quantity\": 2, \"ExtendedPrice\": 3, \"Printers\": [0, 1]}]}";
            var main = StandIns.Jobs("Receipt", 1, () => kitchen = StandIns.Jobs("Kitchen", 1, () => Assert.Equal(200, Post(receipt, out answer))));
            Assert.Equal("OK", answer);
            string text = StandIns.Text(main.Single());
            Assert.Contains("Fried rice", text);
            Assert.Contains("Green tea", text);
            text = StandIns.Text(kitchen.Single());
            Assert.Contains("Green tea", text);
            Assert.DoesNotContain("Fried rice", text);

            // An empty body is answered with 400, and no job is expected on the Receipt printer.
            Assert.Empty(StandIns.Jobs("Receipt", 0, () => Assert.Equal(400, Post("", out answer))));
            Assert.NotEmpty(answer);

            var preview = (PictureBox)form.Controls[0].Controls[0];
            Label status = null;
            form.Invoke((Action)(() => status = (Label)form.Controls[1]));
            // A height above 100 shows that the posted receipt resized the preview through
            // SizeChangeEvent.
            Assert.True(preview.Height > 100, preview.Size.ToString());
            Assert.Equal("Receipt: online   Kitchen: online", status.Text);
            form.Invoke((Action)form.Close);
            ui.Join();
        }
    }
}
