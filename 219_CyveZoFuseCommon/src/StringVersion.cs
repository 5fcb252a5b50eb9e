/*
 * Splits a dotted name whose last two segments are numbers into a base name and a major.minor
 * Version, then compares, hashes and prints values by those two parts.
 */
using System;

namespace CyveZo.Fuse.Common
{
	public struct StringVersion
	{
		private static int _NextId;

		private int _Id;

		public static readonly StringVersion Empty;

		public string Name
		{
			get;
			private set;
		}

		public Version Version { get; set; }

		public StringVersion(string fullname)
		{
			this = default(StringVersion);
			// Each constructed value takes a new id from the shared static counter, but equality
			// and hashing ignore it.
			_Id = ++_NextId;
			if (string.IsNullOrEmpty(fullname)) return;
			var split = fullname.Split(new char[1] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			// At least three segments are needed, so "Foo.1.2" gives Name "Foo" and Version 1.2,
			// while "1.2" stays a plain name.
			if (split.Length >= 3)
			{
				double major = double.NaN;
				double minor = double.NaN;
				var length = split.Length;
				if (!double.TryParse(split[length - 1], out minor)) minor = double.NaN;
				if (!double.TryParse(split[length - 2], out major)) major = double.NaN;
				if (!double.IsNaN(major) && !double.IsNaN(minor))
				{
					Version = new Version((int)major, (int)minor);
					// Removes both numeric segments and their two dots: "A.B.3.4" loses 1+1+2=4
					// characters, leaving "A.B".
					Name = fullname.Remove(fullname.Length - (split[length - 1].Length + split[length - 2].Length + 2));
				}
			}
			// When parsing fails or there are too few segments, the whole input becomes the name.
			if (Version == null)
			{
				Name = fullname;
			}
		}

		public bool IsEmpty()
		{
			return string.IsNullOrEmpty(Name);
		}

		public override bool Equals(object obj)
		{
			return obj is StringVersion && (StringVersion)obj == this;
		}

		public override int GetHashCode()
		{
			return (Name == null ? 0 : Name.GetHashCode()) ^ (Version == null ? 0 : Version.GetHashCode());
		}

		public override string ToString()
		{
			if (Version != null)
			{
				return string.Format("{0}.{1}.{2}", Name, Version.Major, Version.Minor);
			}

			return Name;
		}

		public static bool operator ==(StringVersion v1, StringVersion v2)
		{
			return v1.Name == v2.Name && v1.Version == v2.Version;
		}

		public static bool operator !=(StringVersion v1, StringVersion v2)
		{
			return v1.Name != v2.Name || v1.Version != v2.Version;
		}
	}
}
