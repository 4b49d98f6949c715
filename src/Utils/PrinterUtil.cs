using System;
using System.Runtime.InteropServices;
using Rensavio.API.PrintSpool;

namespace PrintService.Utils
{
    public static class PrinterUtil
    {
        /// <summary>
        /// Offline when the spooler reports the printer offline or set to work offline; a printer
        /// that cannot be opened or read counts as offline too.
        /// </summary>
        public static bool IsOffline(string printerName)
        {
            IntPtr handle;
            if (!WinSpool.OpenPrinter(printerName, out handle, IntPtr.Zero))
            {
                return true;
            }
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int needed;
                WinSpool.GetPrinter(handle, 2, IntPtr.Zero, 0, out needed);
                buffer = Marshal.AllocHGlobal(needed);
                if (!WinSpool.GetPrinter(handle, 2, buffer, needed, out needed))
                {
                    return true;
                }
                var info = (PRINTER_INFO_2)Marshal.PtrToStructure(buffer, typeof(PRINTER_INFO_2));
                return (info.Status & WinSpool.PRINTER_STATUS_OFFLINE) != 0
                    || (info.Attributes & WinSpool.PRINTER_ATTRIBUTE_WORK_OFFLINE) != 0;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                WinSpool.ClosePrinter(handle);
            }
        }
    }
}
