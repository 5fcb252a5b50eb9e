/*
 * Holds a `System.Version` together with file metadata, and prints the version as four
 * dot-separated numbers formatted with the invariant culture. The collection type is just a list
 * of `IVersionInfo` entries.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Serialization;
using CyveZo.Fuse2.Noah4Host.Interfaces;

namespace CyveZo.Fuse2.Noah4Host
{
	public class VersionInfoCollection : List<IVersionInfo> { }
	public class VersionInfo : IVersionInfo
	{
		/// <summary>
		/// Set only by a constructor, so the version cannot be replaced after construction.
		/// </summary>
		public Version Version { get; }

		/// <summary>
		/// A default `Version` has build and revision of -1, so `ToString` gives "0.0.-1.-1".
		/// </summary>
		public VersionInfo() : this(new Version())
		{
		}

		public VersionInfo(Version version)
		{
			Version = version;
		}

		public string FileName { get; set; }
		public string Name { get; set; }
		public DateTime Date { get; set; }
		public long Size { get; set; }
		public override string ToString()
		{
			return Version.Major.ToString(System.Globalization.CultureInfo.InvariantCulture) + "." +
					Version.Minor.ToString(System.Globalization.CultureInfo.InvariantCulture) + "." +
					Version.Build.ToString(System.Globalization.CultureInfo.InvariantCulture) + "." +
					Version.Revision.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
