using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using PrintService.Model;
using PrintService.Print;

namespace PrintService.Tests
{
    /// <summary>
    /// Reads what reaches the stand-in printers of stubs/: each job is a file in
    /// /var/spool/receipt-printer/QUEUE/, named by its CUPS job id.
    /// </summary>
    static class StandIns
    {
        public const string Folder = "/var/spool/receipt-printer";

        /// <summary>The log lines of all tests, as log4net gives them to the program's appenders.</summary>
        public static readonly MemoryAppender Log = new MemoryAppender();

        static StandIns()
        {
            BasicConfigurator.Configure(Log);
        }

        public static string[] LogLines()
        {
            return Log.GetEvents().Select(e => e.RenderedMessage).ToArray();
        }

        /// <summary>A printer as MainForm sets it up: its labels come from StringResources.</summary>
        public static ReceiptPrinter Printer(string name)
        {
            var printer = new ReceiptPrinter(name);
            printer.Graphics.StringResources = new StringResources();
            return printer;
        }

        public static ReceiptItem Item(string name, params int[] printers)
        {
            return new ReceiptItem(name, 2, 3.5m) { Printers = printers.Length == 0 ? null : printers.ToList() };
        }

        public static Receipt Receipt(params ReceiptItem[] items)
        {
            return new Receipt { Date = new DateTime(2026, 12, 13, 12, 30, 0), ReceiptId = "R-17", ShopName = "Rice shop",
                Reference = "T4", OrderTaker = "Ann", SubTotal = 7, GrandTotal = 7, OrderItems = items.ToList() };
        }

        static string[] Files(string queue)
        {
            string dir = Path.Combine(Folder, queue);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "job-*").Where(f => !f.EndsWith(".tmp")).OrderBy(f => f).ToArray() : new string[0];
        }

        /// <summary>
        /// Runs the action and returns the jobs that the queue received meanwhile, in the order
        /// CUPS took them, waiting until there are at least `expected` and the queue is idle.
        /// </summary>
        public static List<byte[]> Jobs(string queue, int expected, Action action)
        {
            var before = new HashSet<string>(Files(queue));
            action();
            var deadline = DateTime.Now.AddSeconds(60);
            string[] added;
            do
            {
                Thread.Sleep(500);
                added = Files(queue).Where(f => !before.Contains(f)).ToArray();
            } while ((added.Length < expected || Run("lpstat", "-o " + queue) != "") && DateTime.Now < deadline);
            Thread.Sleep(1500);
            return Files(queue).Where(f => !before.Contains(f)).Select(File.ReadAllBytes).ToList();
        }

        public static string LastJobId(string queue)
        {
            return int.Parse(Path.GetFileName(Files(queue).Last()).Substring(4)).ToString();
        }

        public static bool IsPostScript(byte[] job)
        {
            return job.Length > 4 && job[0] == '%' && job[1] == '!';
        }

        /// <summary>The text of a PostScript job, read back with Ghostscript.</summary>
        public static string Text(byte[] job)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, job);
            try
            {
                return Run("gs", "-q -dNOPAUSE -dBATCH -sDEVICE=txtwrite -sOutputFile=- " + file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        public static string Run(string command, string arguments)
        {
            var info = new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }
    }
}
