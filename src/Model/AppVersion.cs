/*
 * Plain data record for one application release: an id, a name, a timestamp, a three-part version
 * number, a critical flag and release notes.
 */
using System;

namespace PrintService.Model
{
    public class AppVersion
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime DateTime { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int Revision { get; set; }
        public bool IsCritical { get; set; }
        public string ReleaseNotes { get; set; }

    }
}
