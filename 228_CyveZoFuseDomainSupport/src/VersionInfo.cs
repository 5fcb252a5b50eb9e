/*
 * Holds a four-part version number for a named file, together with the file's date and size. It
 * can be built empty or from System.Version, and it exposes the parts joined with dots as a
 * culture-independent string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CyveZo.Fuse.DomainSupport
{
    public class VersionInfoCollection : List<VersionInfo>
    {
    }

    public class VersionInfo
    {
        public VersionInfo()
        {
            BuildNumber = RevisionNumber = MinorVersion =  MinorVersion = 0;
        }

        /// <summary>
        /// System.Version reports Build and Revision as -1 when they were not given, so new
        /// Version(1, 2) leads to the string "1.2.-1.-1". A null argument throws.
        /// </summary>
        public VersionInfo(System.Version version)
        {
            MajorVersion = version.Major;
            MinorVersion = version.Minor;
            BuildNumber = version.Build;
            RevisionNumber = version.Revision;
        }

        public string FileName { get; set; }
        public string Name { get; set; }
        public string Version { get { return MajorVersion.ToString(CultureInfo.InvariantCulture) + "." + MinorVersion.ToString(CultureInfo.InvariantCulture) + "."
            + BuildNumber.ToString(CultureInfo.InvariantCulture) + "." + RevisionNumber.ToString(CultureInfo.InvariantCulture); } }

        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int BuildNumber { get; set; }
        public int RevisionNumber { get; set; }

        public DateTime Date { get; set; }
        public long Size { get; set; }
    }
}
