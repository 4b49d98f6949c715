/*
 * Declares the interop layer to the Windows print spooler in winspool.drv. Its structs mirror
 * native layouts field by field, JOBSTATUS names the job status bits, and WinSpool exposes the
 * extern calls. Printing raw bytes takes a fixed order: OpenPrinter for a handle, then
 * StartDocPrinter, StartPagePrinter, WritePrinter, EndPagePrinter, EndDocPrinter, and finally
 * ClosePrinter on the same handle. GetPrinter and EnumJobs fill caller-allocated unmanaged buffers
 * that are then read into PRINTER_INFO_2 or JOB_INFO_1.
 */
using System;
using System.Runtime.InteropServices;
using Rensavio.API.PrintSpool;

namespace Rensavio.API.PrintSpool
{
    #region Interop
    /// <summary>
    /// Sequential layout means field order must match the native PRINTER_INFO_2 exactly.
    /// CharSet.Auto with LPTStr keeps the strings' character width the same as the GetPrinter entry
    /// point, which is also declared Auto.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PRINTER_INFO_2
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pServerName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPrinterName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pShareName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPortName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDriverName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pComment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pLocation;
        /// <summary>
        /// The DEVMODE pointer is left raw; it points into the buffer GetPrinter filled and is only
        /// valid while that buffer is alive.
        /// </summary>
        public IntPtr pDevMode;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pSepFile;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPrintProcessor;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDatatype;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pParameters;
        public IntPtr pSecurityDescriptor;
        /// <summary>
        /// Bits here can be tested against WinSpool.PRINTER_ATTRIBUTE_WORK_OFFLINE.
        /// </summary>
        public uint Attributes;
        public uint Priority;
        public uint DefaultPriority;
        public uint StartTime;
        public uint UntilTime;
        /// <summary>
        /// Bits here can be tested against WinSpool.PRINTER_STATUS_OFFLINE.
        /// </summary>
        public uint Status;
        public uint cJobs;
        public uint AveragePPM;
    }

    public struct PRINTER_NOTIFY_INFO
    {
        public uint Version;
        public uint Flags;
        public uint Count;
        public PRINTER_NOTIFY_INFO_DATA_UNION aData;
    }
    public struct PRINTER_NOTIFY_INFO_DATA_UNION
    {
        PRINTER_NOTIFY_INFO_DATA[] PNotifyData;
    }
    public struct PRINTER_NOTIFY_INFO_DATA
    {
        public ushort Type;
        public ushort Field;
        public uint Reserved;
        public uint Id;
        public PRINTER_NOTIFY_INFO_DATA_DATA NotifyData;
    }
    public struct PRINTER_NOTIFY_INFO_DATA_DATA
    {
        /// <summary>
        /// cbBuf is the byte length of the data at pBuf.
        /// </summary>
        public uint cbBuf;
        public IntPtr pBuf;
    }
    /// <summary>
    /// Win32 job status flags, as the spooler reports them in JOB_INFO_1.Status.
    /// </summary>
    [Flags]
    public enum JOBSTATUS : uint
    {
        /// <summary>
        /// A job's Status can carry several bits at once: 0x18 is JOB_STATUS_SPOOLING together with
        /// JOB_STATUS_PRINTING, so test members with a bitwise AND rather than equality.
        /// </summary>
        JOB_STATUS_PAUSED = 0x1,
        JOB_STATUS_ERROR = 0x2,
        JOB_STATUS_DELETING = 0x4,
        JOB_STATUS_SPOOLING = 0x8,
        JOB_STATUS_PRINTING = 0x10,
        JOB_STATUS_OFFLINE = 0x20,
        JOB_STATUS_PAPEROUT = 0x40,
        JOB_STATUS_PRINTED = 0x80,
        JOB_STATUS_DELETED = 0x100,
        JOB_STATUS_BLOCKED_DEVQ = 0x200,
        JOB_STATUS_USER_INTERVENTION = 0x400,
        JOB_STATUS_RESTART = 0x800,
        JOB_STATUS_COMPLETE = 0x1000,
        JOB_STATUS_RETAINED = 0x2000,
        JOB_STATUS_RENDERING_LOCALLY = 0x4000
    }

    /// <summary>
    /// Passed by reference to StartDocPrinter at level 1; the string fields marshal with the same
    /// Auto character width as that call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DOC_INFO_1
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDocName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pOutputFile;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDataType;
    }

    /// <summary>
    /// Mirrors the Win32 JOB_INFO_1 layout; Submitted is the SYSTEMTIME as its eight WORDs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct JOB_INFO_1
    {
        public uint JobId;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPrinterName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pMachineName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pUserName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDocument;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDatatype;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pStatus;
        /// <summary>
        /// Holds JOBSTATUS bits; cast it to JOBSTATUS to test them.
        /// </summary>
        public uint Status;
        public uint Priority;
        public uint Position;
        public uint TotalPages;
        public uint PagesPrinted;
        /// <summary>
        /// SizeConst of 8 makes the marshaler read the eight WORDs inline, so the struct size
        /// matches the native record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public ushort[] Submitted;
    }

    public static class WinSpool
    {
        public const uint PRINTER_STATUS_OFFLINE = 0x80;
        public const uint PRINTER_ATTRIBUTE_WORK_OFFLINE = 0x400;

        /// <summary>
        /// A handle opened here has to be released with ClosePrinter. Because SetLastError is true,
        /// Marshal.GetLastWin32Error gives the reason for a false result.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinter", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Returns the new job's identifier, or zero on failure; level 1 means the DOC_INFO_1
        /// layout.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "StartDocPrinter", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int StartDocPrinter(IntPtr hPrinter, int level, ref DOC_INFO_1 pDocInfo);

        [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// pcWritten can be smaller than cbBuf, so a caller that must send every byte compares the
        /// two.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "WritePrinter", SetLastError = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, byte[] pBuf, int cbBuf, out int pcWritten);

        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        /// <summary>
        /// Used in two calls: first with a null buffer and zero size to learn pcbNeeded, then again
        /// with a buffer of that size.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "GetPrinter", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetPrinter(IntPtr hPrinter, int level, IntPtr pPrinter, int cbBuf, out int pcbNeeded);

        /// <summary>
        /// firstJob is a zero-based index and noJobs a maximum count. On success, pcReturned
        /// records lie back to back in pJob, each Marshal.SizeOf(typeof(JOB_INFO_1)) bytes apart
        /// when level is 1, and the same size query as GetPrinter applies.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "EnumJobs", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool EnumJobs(IntPtr hPrinter, int firstJob, int noJobs, int level, IntPtr pJob, int cbBuf, out int pcbNeeded, out int pcReturned);
    }
    #endregion
}
