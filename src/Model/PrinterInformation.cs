/*
 * Settings record for one configured printer: its index, name, station, mode, right offset, blank
 * lines, sound flag, port, pending document count and a tag string.
 */
using System;

namespace PrintService.Model
{
    public class PrinterInformation
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Station { get; set; }
        public Mode Mode { get; set; }
        public int RightOffset { get; set; }
        public int BlankLines { get; set; }
        public bool EnableSound { get; set; }
        public string Port { get; set; }
        public int PendingDocuments { get; set; }
        public string TagLooking { get; set; }
    }
}
