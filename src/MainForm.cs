/*
 * Runs the print service's window and its HTTP endpoint. The constructor builds one ReceiptPrinter
 * per configured name and copies layout settings into each printer that has graphics. It then
 * starts a background thread that serves requests one at a time. Print handles each request body:
 * it queues the job on the printers from that listener thread and posts the preview and status
 * updates to the UI thread with BeginInvoke. Closing the form closes the printers and the
 * listener, which ends the listening loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Newtonsoft.Json.Linq;
using PrintService.Model;
using PrintService.Print;
using PrintService.Rice;
using PrintService.Settings;

namespace PrintService
{
    /// <summary>
    /// The window: creates the printers from the settings, shows printer 0's last receipt and the
    /// printers' status, and takes print jobs as JSON posted to http://localhost:{Port}/.
    /// </summary>
    public class MainForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger("MainForm");
        public static object MainAppLocker = new object();

        private ISettings _settings = new AppSettings();
        private List<ReceiptPrinter> _printers = new List<ReceiptPrinter>();
        private OrderChecker _orderChecker;
        private HttpListener _listener = new HttpListener();
        private Panel _preview = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.White };
        private Label _status = new Label { Dock = DockStyle.Bottom };

        public MainForm()
        {
            // An empty Language keeps the system UI culture. Any other value becomes the UI
            // culture for new threads and for this one.
            if (_settings.Language != "")
            {
                CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(_settings.Language);
                Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture;
            }
            foreach (string name in _settings.PrinterNames)
            {
                var printer = new ReceiptPrinter(name);
                // Added even when it has no Graphics, so list indices stay equal to positions in
                // PrinterNames and to the printer index later passed to AddPrintQueue.
                _printers.Add(printer);
                if (printer.Graphics == null)
                {
                    continue;
                }
                printer.SkipPrintItemWithPrice0 = _settings.SkipPrintingItemWithPrice0;
                printer.setMakeSound(_settings.MakeSound);
                printer.Graphics.GeneralFont = _settings.GeneralFont;
                printer.Graphics.TitleFont = _settings.TitleFont;
                printer.Graphics.ShopNameFont = _settings.ShopNameFont;
                printer.Graphics.FooterFont = _settings.FooterFont;
                printer.Graphics.OffsetRight = _settings.OffsetRight;
                printer.Graphics.IsTaxInvoice = _settings.IsTaxInvoice;
                if (_settings.Logo != "")
                {
                    printer.Graphics.Logo = Image.FromFile(_settings.Logo);
                }
                printer.Graphics.StringResources = new StringResources();
            }
            // Checker slips get their list only when OrderCheckerPaper is on; otherwise the
            // checker receives null.
            _orderChecker = new OrderChecker(_printers, _settings.OrderCheckerPaper ? _settings.CheckerList : null);

            Text = "PrintService";
            Size = new Size(360, 600);
            Controls.Add(_preview);
            Controls.Add(_status);
            if (_printers.Count > 0 && _printers[0].Picture != null)
            {
                _preview.Controls.Add(_printers[0].Picture);
            }
            UpdateStatus();

            _listener.Prefixes.Add("http://localhost:" + _settings.Port + "/");
            _listener.Start();
            // Background, so this thread does not keep the process alive after the window closes.
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void UpdateStatus()
        {
            // Printers without a name are left out, and the rest are joined with three spaces,
            // e.g. "Receipt: online   Kitchen: online".
            _status.Text = string.Join("   ", _printers.Where(p => p.PrinterName != null)
                .Select(p => p.PrinterName + (p.IsOffline ? ": offline" : ": online")));
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                // Any exception from reading or printing becomes a 400 whose body is the exception
                // message; success answers 200 with OK.
                int status = 200;
                string answer = "OK";
                try
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        Print(reader.ReadToEnd());
                    }
                }
                catch (Exception e)
                {
                    log.Error(e);
                    status = 400;
                    answer = e.Message;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// A JSON object is a receipt for every printer; a JSON array is a NameValue list for
        /// printer 0.
        /// </summary>
        private void Print(string body)
        {
            // An empty or malformed body throws here, and Listen answers it with 400.
            JToken json = JToken.Parse(body);
            if (json is JArray)
            {
                var values = json.ToObject<List<NameValue>>();
                log.Info(new PrintData(values));
                // Index 0 is fixed here, so with no printers configured this throws and the
                // request gets 400.
                _printers[0].AddPrintQueue(0, values);
                BeginInvoke((Action)UpdateStatus);
                return;
            }
            // JObject here is Newtonsoft's type. A body that is neither an object nor an array,
            // such as 5, fails this cast and is answered with 400.
            Receipt receipt = ((JObject)json).ToObject<Receipt>();
            // Blank shop details in the request are filled from the settings; a value sent in the
            // request wins.
            receipt.ShopName = string.IsNullOrEmpty(receipt.ShopName) ? _settings.ShopName : receipt.ShopName;
            receipt.Address = string.IsNullOrEmpty(receipt.Address) ? _settings.Address : receipt.Address;
            receipt.Telephone = string.IsNullOrEmpty(receipt.Telephone) ? _settings.Telephone : receipt.Telephone;
            receipt.TaxId = string.IsNullOrEmpty(receipt.TaxId) ? _settings.TaxId : receipt.TaxId;
            receipt.Footer = string.IsNullOrEmpty(receipt.Footer) ? _settings.Footer : receipt.Footer;
            log.Info(new PrintData(receipt));
            for (int i = 0; i < _printers.Count; i++)
            {
                // Every printer gets the same receipt with its own index. The cash drawer opens
                // only through printer 0, and only when the receipt asks for it.
                _printers[i].AddPrintQueue(i, receipt, _settings.CutPapar, i == 0 && receipt.OpenDrawer, _settings.PrintCopy, _settings.PrintCopyDelay);
                _orderChecker.PrintChecker(receipt, i);
            }
            // The queueing above runs on the listener thread, while the preview and status touch
            // controls, so they run on the UI thread.
            BeginInvoke((Action)(() =>
            {
                if (_printers[0].Graphics != null)
                {
                    _printers[0].UpdateReceiptGraphics(0, receipt, SizeChangeEvent, null, null, null, null);
                    // The event fires on changes only, and printing has set the size already.
                    SizeChangeEvent(_printers[0].Graphics, EventArgs.Empty);
                }
                UpdateStatus();
            }));
        }

        private void SizeChangeEvent(object sender, EventArgs e)
        {
            var graphics = (ReceiptGraphics)sender;
            // Posted again with BeginInvoke so the resize happens on the UI thread, whichever
            // thread raised the event.
            BeginInvoke((Action)(() => _printers[0].Picture.Size = new Size(graphics.Width, graphics.Height)));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (var printer in _printers)
            {
                printer.Close();
            }
            // Closing the listener makes the blocked GetContext throw, which ends Listen.
            _listener.Close();
            base.OnFormClosed(e);
        }
    }
}
