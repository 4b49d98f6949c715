/*
 * Drives one named Windows printer, drawing receipts and name-value slips through ReceiptGraphics
 * in a PrintDocument and sending raw ESC/POS commands to cut paper, sound the buzzer and open the
 * drawer. A receipt job runs AddPrintQueue, then EnsureReceiptData clones the receipt and keeps
 * only the items routed to the printer index. Print then stores the result in Graphics.Data and
 * prints it, pd_PrintPage draws the page, and pd_EndPrint cuts. UpdateReceiptGraphics feeds the
 * same Graphics object to a PictureBox preview, and PrintQueueMonitor events log the spooler state
 * of each job.
 */
using Rensavio.API.PrintSpool;

using PrintService.Model;
using PrintService.Utils;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Printing;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Linq;
using System.Management;
using log4net;

namespace PrintService.Print
{
    public class ReceiptPrinter
    {
        private static readonly ILog log = LogManager.GetLogger("ReceiptPrinter.Class");
        /// <summary>
        /// This lock is static, so Graphics.Data updates and page drawing are serialized across
        /// every ReceiptPrinter instance, not just this one.
        /// </summary>
        private static object printLocker = new object();
        private static object paintLocker = new object();
        private static object locker4 = new object();

        /// <summary>
        /// AddPrintQueue clears this for printer index 0 so the main receipt does not buzz, and
        /// Print sets it back to true at the end of a normal job.
        /// </summary>
        public bool CanMakeSound = true;
        /// <summary>
        /// When true, items with an ExtendedPrice of 0 are left off printer 0's receipt; other
        /// printers still get them.
        /// </summary>
        public bool SkipPrintItemWithPrice0 { get; set; }

        private string _printerName;
        private bool _cutPaper = false;
        private Queue<PrintData> _queue = new Queue<PrintData>();
        private PictureBox _picture;
        public PictureBox Picture { get { return _picture; } }

        private PrintQueueMonitor _monitor;
        private PrintServer _printServer;
        private List<PrintTicketLog> _ticketList = new List<PrintTicketLog>();

        /// <summary>
        /// An empty name returns before Graphics, the preview box and the monitor are created.
        /// Later prints then do nothing, because Print checks Graphics and the name-value overload
        /// checks active.
        /// </summary>
        public ReceiptPrinter(string printerName)
        {
            if (printerName.Equals(""))
            {
                active = false;
                return;
            }

            this._printerName = printerName;

            Graphics = new ReceiptGraphics();

            _picture = new PictureBox();
            _picture.Paint += new PaintEventHandler(picture_Paint);
            _monitor = new PrintQueueMonitor(printerName);
            _monitor.OnJobStatusChange += new PrintJobStatusChanged(monitor_OnJobStatusChange);
            _logPrinterName = _printerName.Replace(" ", "");
        }
        public string PrinterName { get { return _printerName; } }
        public bool IsOffline
        {
            get
            {
                return PrinterUtil.IsOffline(_printerName);
            }
        }
        public bool IsReceiptPrintable
        {
            get
            {
                if (Graphics == null)
                {
                    return false;
                }
                return Graphics.IsReceiptPrintable;
            }
        }
        public bool IsNameValuesPrintable
        {
            get
            {
                if (Graphics == null)
                {
                    return false;
                }
                return Graphics.IsNameValuesPrintable;
            }
        }
        /// <summary>
        /// Keeps one PrintTicketLog per job id, created on the first event for that job. Spooling
        /// is logged once, and deletion marks the ticket done so later events are ignored. The
        /// error bit does not mark the ticket done, so it is logged every time it appears. Example:
        /// an event with both SPOOLING and ERROR set logs a spooling line and then an ERROR line.
        /// </summary>
        void monitor_OnJobStatusChange(object sender, PrintJobChangeEventArgs e)
        {
            PrintTicketLog ticket = _ticketList.Find(x => x.Id == e.JobID);
            if (ticket == null)
            {
                ticket = new PrintTicketLog(e.JobID);
                _ticketList.Add(ticket);
            }
            if (ticket.IsDone) return;

            //SPOOLING
            if ((e.JobStatus & JOBSTATUS.JOB_STATUS_SPOOLING) == JOBSTATUS.JOB_STATUS_SPOOLING && !ticket.IsLogSpooling)
            {
                ticket.Status = TicketStatus.Spooling;
                ticket.IsLogSpooling = true;
                log.Info(ticket.Id + " " + ticket.Status.ToString() + " " + _logPrinterName);
            }

            //DELETED
            if ((e.JobStatus & JOBSTATUS.JOB_STATUS_DELETED) == JOBSTATUS.JOB_STATUS_DELETED)
            {
                if (ticket.IsLogDeleted) return;
                ticket.Status = TicketStatus.Deleted;
                ticket.IsDone = true;
                ticket.IsLogDeleted = true;
                log.Info(ticket.Id + " " + ticket.Status.ToString() + " " + _logPrinterName);
            }

            if ((e.JobStatus & JOBSTATUS.JOB_STATUS_ERROR) == JOBSTATUS.JOB_STATUS_ERROR)
            {
                ticket.Status = TicketStatus.Deleted;
                log.Info(ticket.Id + " " + "ERROR" + " " + _logPrinterName);
            }
        }
        private object printLock = new object();
        public ReceiptGraphics Graphics { get; set; }
        /// <summary>
        /// Name-value slips skip item filtering and print only when the printer is active.
        /// </summary>
        public void AddPrintQueue(int index, List<NameValue> values)
        {
            if (active)
            {
                AddPrintQueue(index, new PrintData(values));
            }
        }
        /// <summary>
        /// Returns false when no item is routed to this index, and then nothing prints. Filtering
        /// and printing both run under MainForm.MainAppLocker, so the copy delays in Print hold
        /// that lock.
        /// </summary>
        public bool AddPrintQueue(int index, Receipt receipt, bool cutPaper, bool openDrawer, bool printCopy, int printCopyDelay)
        {
               
            try
            {
                if (index == 0)
                {
                    CanMakeSound = false;
                }
                PrintData data;
                lock (MainForm.MainAppLocker)
                {
                    data=this.EnsureReceiptData(index, receipt);
                    if (data != null)
                    {
                        data.CutPaper = cutPaper;
                        data.OpenDrawer = openDrawer;
                        data.PrintCopy = printCopy;
                        data.PrintCopyDelay = printCopyDelay;
                        this.AddPrintQueue(index, data);
                    }
                }
                return data!=null ;
            }catch(Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Prints at once on the caller's thread; nothing is queued, and index is not used.
        /// </summary>
        private void AddPrintQueue(int index, PrintData data)
        {
            Print(data);
        }
 

        /// <summary>
        /// Graphics.Data is shared state read by pd_PrintPage, so it is set under printLocker before
        /// the document prints.
        /// </summary>
        private void Print(PrintData data)
        {
            if (Graphics != null)
            {
                lock (printLocker)
                {
                    Graphics.Data = data;
                    Graphics.StringResources.Load();
                }
                using (PrintDocument pd = new PrintDocument())
                {
                    // Kept in a field because pd_EndPrint reads it after each pd.Print call,
                    // including the copy.
                    _cutPaper = data.CutPaper;
                    pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                    pd.EndPrint += new PrintEventHandler(pd_EndPrint);
                    // StandardPrintController prints without showing a progress dialog.
                    pd.PrintController = new StandardPrintController();
                    pd.PrinterSettings.PrinterName = _printerName;
                    
                    // Buzzes only when this job allows it and setMakeSound(true) has been called;
                    // allowToMakeSound starts false.
                    if (CanMakeSound && allowToMakeSound)
                    {
                        makeSound(_printerName);
                        buzzerCoolDown = true;
                    }

                    if (data.OpenDrawer)
                    {
                        OpenDrawer(_printerName);
                    }


                    pd.Print();

                    // Pay-now receipts always print a second time after (PrintCopyDelay + 1)
                    // seconds, so a delay of 2 waits 3000 ms. This happens whatever PrintCopy and
                    // IsShort say, and the method then returns before the copy check and the
                    // CanMakeSound reset.
                    if(data.Receipt!=null && data.Receipt.IsPayNow)
                    {
                        Thread.Sleep((data.PrintCopyDelay + 1) * 1000);
                        pd.Print();
                        return;
                    }

                    // Otherwise a copy prints only for printer 0 (IsShort false), when PrintCopy
                    // is set and the receipt is not a preview; name-value jobs never get one.
                    if (!data.IsShort && data.PrintCopy && data.Receipt != null)
                    {
                        if (data.Receipt.IsPreview != true && (data.Receipt.IsPayNow==false))
                        {
                            Thread.Sleep((data.PrintCopyDelay + 1) * 1000);
                            pd.Print();
                        }
                    }

                    CanMakeSound = true;
                }
            }
        }

        /// <summary>
        /// Runs for each pd.Print and leaves HasMorePages false, so each print is a single page
        /// whose width comes from the page bounds.
        /// </summary>
        void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            lock (printLocker)
            {
                if (Graphics != null)
                {
                    Graphics.PrintGraphics = e.Graphics;
                    Graphics.Width = e.PageBounds.Width;

                    Graphics.Print();
                }
            }
        }

        /// <summary>
        /// Raised once per pd.Print, so a receipt with a copy is cut after each printout.
        /// </summary>
        void pd_EndPrint(object sender, PrintEventArgs e)
        {
            if (_cutPaper && _printerName != null)
            {
                CutPaper(_printerName);
            }
        }

        void picture_Paint(object sender, PaintEventArgs e)
        {
            lock (paintLocker)
            {
                Graphics.DisplayGraphics = e.Graphics;
                // Falls back to 189 until a print has set a width from the page bounds.
                if (Graphics.Width == 0)
                {
                    Graphics.Width = 189;
                }
                Graphics.Display();
            }
        }
        /// <summary>
        /// The command is sent raw: ESC @ resets the printer, then GS V with 0 asks for the cut.
        /// </summary>
        public static void CutPaper(string printerName)
        {
            string gs = Convert.ToString((char)29);

            string escPosCmdCut = Convert.ToChar(0x1B) + "@" + gs + "V" + "\0";
            RawPrinterHelper.SendStringToPrinter(printerName, escPosCmdCut);
        }
        /// <summary>
        /// Sends the ESC B buzzer command with its two parameter bytes, then starts the timer that
        /// clears buzzerCoolDown.
        /// </summary>
        public void makeSound(string printerName)
        {
            string esc = Convert.ToString((char)0x1B);
            string B = Convert.ToString((char)66);
            string escPosCmdBuzzer = esc + B + '\x0003' + '\x0002';
            RawPrinterHelper.SendStringToPrinter(printerName, escPosCmdBuzzer);
            StartTimerBuzzer();
        }
        System.Timers.Timer timer = new System.Timers.Timer();
        /// <summary>
        /// Set after each buzz and cleared when the one-shot timer fires three minutes later.
        /// </summary>
        private bool buzzerCoolDown = false;
        private bool allowToMakeSound = false;
        /// <summary>
        /// The Elapsed handler is removed before it is added, so the timer holds it once.
        /// </summary>
        private void StartTimerBuzzer()
        {
            timer.AutoReset = false;
            timer.Elapsed -= new ElapsedEventHandler(t_Elapsed);
            timer.Elapsed += new ElapsedEventHandler(t_Elapsed);
            timer.Interval = 180000; //3 mins
            timer.Start();
        }
        /// <summary>
        /// Runs on a thread-pool thread, because the timer has no synchronizing object.
        /// </summary>
        void t_Elapsed(object sender, ElapsedEventArgs e)
        {
            buzzerCoolDown = false;
        }
        public void setMakeSound(bool b)
        {
            allowToMakeSound = b;
        }
        /// <summary>
        /// ISO-8859-1 maps each byte to one char of the same value, so the byte sequence reaches
        /// RawPrinterHelper intact as a string.
        /// </summary>
        public static void OpenDrawer(string printerName)
        {
            string escPosCmdDrawer = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(new byte[] { 27, 112, 0, 25, 250 });
            RawPrinterHelper.SendStringToPrinter(printerName, escPosCmdDrawer);
        }

        /// <summary>
        /// Needs an active printer, because Graphics is null otherwise. EnsureReceiptData returns
        /// null when no item belongs to this index, which leaves the preview with no data.
        /// </summary>
        public void UpdateReceiptGraphics(int index, Receipt data, EventHandler sizeChangeEventHandler, Font generalFont, Font shopNameFont, 
            Font titleFont
            , Font footerFont
            )
        {
            Graphics.Data = this.EnsureReceiptData(index, data);
            UpdateReceiptGraphics(index, sizeChangeEventHandler, generalFont, shopNameFont, titleFont, footerFont);
        }
        public void UpdateReceiptGraphics(int index, List<NameValue> values, EventHandler sizeChangeEventHandler, Font generalFont, Font shopNameFont
            , Font titleFont
            , Font footerFont
            )
        {
            Graphics.Data = new PrintData(values);
            UpdateReceiptGraphics(index, sizeChangeEventHandler, generalFont, shopNameFont, titleFont, footerFont);
        }

        /// <summary>
        /// The size-change handler is removed before it is added, so it is held once. Fonts passed
        /// as null keep their current values.
        /// </summary>
        void UpdateReceiptGraphics(int index, EventHandler sizeChangeEventHandler, Font generalFont, Font shopNameFont
            , Font titleFont
            , Font footerFont
            )
        {
            Graphics.SizeChangeEvent -= sizeChangeEventHandler;
            Graphics.SizeChangeEvent += sizeChangeEventHandler;
            if (shopNameFont != null)
            {
                Graphics.ShopNameFont =shopNameFont;
            }
            if (titleFont != null)
            {
                Graphics.TitleFont = titleFont;
            }
            if (generalFont != null)
            {
                Graphics.GeneralFont = generalFont;
            }
            if (footerFont!=null)
            {
                Graphics.FooterFont = footerFont;
            }
            // A fresh StringResources instance replaces the old one here; Print only reloads
            // whatever instance is set.
            Graphics.StringResources = new StringResources();
            Graphics.StringResources.Load();
            // Invalidate makes the PictureBox repaint, which runs picture_Paint with the new data
            // and fonts.
            Picture.Invalidate();
        }
        /// <summary>
        /// Builds one printer's data from a clone, so the caller's receipt keeps all its items.
        /// Example: items A (no printers), B [1] and C [0, 1]. Index 0 keeps A and C and marks the
        /// receipt a copy, while index 1 keeps B and C with IsShort set. Without C, index 0 would
        /// clear A because routed items exist, and it would return null.
        /// </summary>
        public PrintData EnsureReceiptData(int index, Receipt data)
        {

            var newData = new PrintData((Receipt)data.Clone());
            newData.IsShort = index > 0;

            // Only the clone's list is cleared; the loop below refills it from the original list.
            newData.Receipt.OrderItems.Clear();

            bool anyItemHasPrinters = false;
            bool currentPrinterIncluded = false;
            for (int i = 0; i < data.OrderItems.Count; i++)
            {
                bool include = false;
                if (data.OrderItems[i].Printers == null)
                {
                    if (index == 0)
                        include = true;
                }
                else
                {
                    anyItemHasPrinters = true;
                    // Set once any item with a printer list names this printer.
                    include = data.OrderItems[i].Printers.Contains(index);
                    currentPrinterIncluded |= include;
                }

                // Applied after routing, so a zero-priced item is dropped from printer 0 even when
                // its printer list names 0.
                if (SkipPrintItemWithPrice0)
                {
                    if (data.OrderItems[i].ExtendedPrice == 0 && index == 0)
                    {
                        include = false;
                    }
                }

                if (include)
                {
                    // Adds the original item object, so the clone's list shares ReceiptItem
                    // instances with the caller's receipt.
                    newData.Receipt.OrderItems.Add(data.OrderItems[i]);
                }
            }
            // On the main printer, if any item is routed to stations, the receipt is cleared
            // unless a routed item also names printer 0, in which case it is marked as a copy.
            if (index == 0 & anyItemHasPrinters)
            {
                if (!currentPrinterIncluded)
                {
                    newData.Receipt.OrderItems.Clear();
                }
                else
                {
                    newData.Receipt.IsCopy = true;
                }
            }

            // A null result tells AddPrintQueue to return false and print nothing.
            if (newData.Receipt.OrderItems.Count == 0)
            {
                return null;
            }
            return newData;
        }


        /// <summary>
        /// Stops and drops the job monitor; a second call finds it null and does nothing.
        /// </summary>
        public void Close()
        {
            if (_monitor != null)
            {
                _monitor.Stop();
            }
            _monitor = null;
        }

        

        private string _logPrinterName;
        private bool active = true;//false if the printer name is not set
    }
}
