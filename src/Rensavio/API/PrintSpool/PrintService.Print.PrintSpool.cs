using System;
using System.Runtime.InteropServices;
using Rensavio.API.PrintSpool;

namespace Rensavio.API.PrintSpool
{
    #region Interop
    /// <summary>
    /// Mirrors the Win32 PRINTER_INFO_2 layout; fields must stay in this order and with these
    /// types, since marshalling copies them by position, and CharSet.Auto picks the wide-character
    /// form on Windows NT.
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
        /// Left as a raw pointer so the variable-size DEVMODE block is not copied; it is read or
        /// freed through the spooler memory it points into.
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
        /// <summary>
        /// Kept as a pointer because the security descriptor has no fixed managed layout.
        /// </summary>
        public IntPtr pSecurityDescriptor;
        public uint Attributes;
        public uint Priority;
        public uint DefaultPriority;
        public uint StartTime;
        public uint UntilTime;
        public uint Status;
        public uint cJobs;
        public uint AveragePPM;
    }

    /// <summary>
    /// Count gives how many entries the aData array holds.
    /// </summary>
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
        public PRINTER_NOTIFY_INFO_DATA_UNION NotifyData;
    }
    /// <summary>
    /// cbBuf is the byte length of the buffer at pBuf.
    /// </summary>
    public struct PRINTER_NOTIFY_INFO_DATA_DATA
    {
        public uint cbBuf;
        public IntPtr pBuf;
    }
    #endregion
}
