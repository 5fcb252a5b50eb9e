/*
 * Splits a dotted product name into a display Name and a numeric Version, and adds value equality,
 * formatting and JSON support around that pair. The constructor picks a layout by checking which
 * trailing dot-separated segments parse as integers. Version keeps only the parts that layout
 * supplies, while FullVersion pads the same numbers to four parts. Input that fits no layout, or
 * whose last segment is "P", keeps the whole text as Name and leaves Version null.
 * StringVersionConverterAttribute writes ToString and reads it back through this constructor, and
 * StringVersionVersionComparer orders instances by Version alone.
 */
namespace CyveZo.XPlatform.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Newtonsoft.Json;

    [Serializable]
    [JsonConverter(typeof(StringVersionConverterAttribute))]
    public class StringVersion
    {
        #region public properties

        /// <summary>
        /// Text before the version segments, or the whole input when no version was parsed; null
        /// after empty input or the parameterless constructor.
        /// </summary>
        public string Name { get; private set; }

        public string FullName { get; private set; }

        /// <summary>
        /// Holds two, three or four components, depending on the layout. Absent Build and Revision
        /// read as -1, and ToString relies on that.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// The same numbers padded with zeros, e.g. a parsed 12.5.6 is held here as 12.5.6.0.
        /// </summary>
        public Version FullVersion { get; set; }

        #endregion

        #region constructors

        public StringVersion(string fullname) : this()
        {
            // Null or empty input returns before anything is set, so every property stays null and
            // IsEmpty is true.
            if (String.IsNullOrEmpty(fullname))
                return;

            this.FullName = fullname;

            var items = fullname.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            // The layouts below read back as far as items[lastIndex - 5], so fewer than five
            // segments skip parsing and keep the whole text as Name.
            if (items.Length > 4
                && !IsPrivateLabelProductWithNoVersion(items))
            {
                double majorNo = Double.NaN, schemaNo = Double.NaN, revisionNo = Double.NaN, buildNo = Double.NaN;
                int lastIndex = items.Length;
                // The four-part layout needs the last four segments to parse as Int32, e.g.
                // "Foo.Bar.1.2.3.4".
                bool isRevision = Int32.TryParse(items[lastIndex - 1], out int versionNo)
                        && Int32.TryParse(items[lastIndex - 2], out _)
                        && Int32.TryParse(items[lastIndex - 3], out _)
                        && Int32.TryParse(items[lastIndex - 4], out _);

                if (isRevision)
                {
                    // These parses follow successful Int32 checks, so all four numbers are set and
                    // the four-part branch below is taken.
                    double.TryParse(items[lastIndex - 1], out revisionNo);
                    double.TryParse(items[lastIndex - 2], out buildNo);
                    double.TryParse(items[lastIndex - 3], out schemaNo);
                    double.TryParse(items[lastIndex - 4], out majorNo);
                }
                else
                {
                    // Here five segments are known to exist; items[lastIndex - 6] is read below
                    // only when a sixth exists.
                    bool isOldNamingConvention = Int32.TryParse(items[lastIndex - 5], out _);
                    if (isOldNamingConvention)
                    {
                        // The first condition repeats the check on the line above, so only the presence
                        // and value of segment lastIndex - 6 decide the branch.
                        bool namingConventionWithCodeNumber = Int32.TryParse(items[lastIndex - 5], out _)
                                && lastIndex > 5 && Int32.TryParse(items[lastIndex - 6], out _);
                        // Neither old-convention branch sets revisionNo, so it stays NaN and the
                        // three-part branch below applies.
                        if (namingConventionWithCodeNumber)
                        {
                            // Major comes from the sixth-from-last segment, and the
                            // fifth-from-last is skipped; "Dev.12.34.A.B.5.6" gives major 12,
                            // schema 5, build 6.
                            double.TryParse(items[lastIndex - 1], out buildNo);
                            double.TryParse(items[lastIndex - 2], out schemaNo);
                            double.TryParse(items[lastIndex - 6], out majorNo);
                        }
                        else // naming convention without code number
                        {
                            // "Dev.34.A.B.5.6" gives major 34, schema 5, build 6.
                            double.TryParse(items[lastIndex - 1], out buildNo);
                            double.TryParse(items[lastIndex - 2], out schemaNo);
                            double.TryParse(items[lastIndex - 5], out majorNo);
                        }
                    }
                    else // new naming convention
                    {
                        // TryParse writes 0 on failure, so a non-numeric segment here (or in the
                        // old-convention branches) yields 0 rather than NaN. Outside the four-part
                        // layout, only majorNo and revisionNo can remain NaN.
                        double.TryParse(items[lastIndex - 1], out buildNo);
                        double.TryParse(items[lastIndex - 2], out schemaNo);
                        //we can not determine the p schema based on firmware no.
                        switch (items[1])
                        {
                            case "P2":
                                majorNo = 8;
                                break;
                            case "P3":
                                majorNo = 7;
                                break;
                            case "P4":
                                majorNo = 5;
                                break;
                            case "P5":
                                majorNo = 4;
                                break;
                            case "P6":
                                majorNo = 7;
                                break;
                            case "D1":
                                majorNo = 0;
                                break;
                        }
                    }
                }

                // Branches run from most parts to fewest, and the first whose numbers are all set
                // wins.
                if (!(Double.IsNaN(majorNo))
                    && !Double.IsNaN(schemaNo)
                    && !Double.IsNaN(buildNo)
                    && !Double.IsNaN(revisionNo))
                {
                    this.Version = new Version((int)majorNo, (int)schemaNo, (int)buildNo, (int)revisionNo);
                    this.FullVersion = new Version((int)majorNo, (int)schemaNo, (int)buildNo, (int)revisionNo);
                    // Removes the four version segments and their four dots. For "Foo.Bar.1.2.3.4"
                    // that is 4 + 4 = 8 of 15 characters, leaving "Foo.Bar".
                    this.Name = fullname.Remove(fullname.Length - (items[lastIndex - 1].Length + items[lastIndex - 2].Length + items[lastIndex - 3].Length + items[lastIndex - 4].Length + 4));
                }
                else if (!Double.IsNaN(majorNo) && !Double.IsNaN(schemaNo) && !Double.IsNaN(buildNo))
                {
                    this.Version = new Version((int)majorNo, (int)schemaNo, (int)buildNo);
                    this.FullVersion = new Version((int)majorNo, (int)schemaNo, (int)buildNo, 0);
                    // Only the last two segments and their dots are removed, so middle segments
                    // stay in Name; "Dev.12.34.A.B.5.6" leaves "Dev.12.34.A.B".
                    this.Name = fullname.Remove(fullname.Length - (items[lastIndex - 1].Length + items[lastIndex - 2].Length + 2));
                }
                else if (!Double.IsNaN(majorNo) && !Double.IsNaN(schemaNo))
                {
                    this.Version = new Version((int)majorNo, (int)schemaNo);
                    this.FullVersion = new Version((int)majorNo, (int)schemaNo, 0, 0);
                    this.Name = fullname.Remove(fullname.Length - (items[lastIndex - 1].Length + items[lastIndex - 2].Length + 2));
                }
                else if (items[lastIndex - 3] == "P" && !Double.IsNaN(schemaNo) && !Double.IsNaN(buildNo))
                {
                    this.Version = new Version((int)schemaNo, (int)buildNo);
                    this.FullVersion = new Version((int)schemaNo, (int)buildNo, 0, 0);
                    this.Name = fullname.Remove(fullname.Length - (items[lastIndex - 1].Length + items[lastIndex - 2].Length + 2));
                }
            }

            // Together with the branches above, this ensures Name is set for every non-empty
            // input.
            if (Version == null) // if name can not be decomposed in parts (e.g. Flash application region product names)
                this.Name = fullname;
        }

        /// <summary>
        /// True only when the last segment is exactly "P"; the caller then skips version parsing.
        /// </summary>
        private bool IsPrivateLabelProductWithNoVersion(string[] info)
        {
            return info.Length > 0 && info[info.Length - 1] == "P";
        }

        /// <summary>
        /// Leaves every property null; the comparer uses this form with an explicit zero Version.
        /// </summary>
        public StringVersion()
        {
        }
        #endregion

        /// <summary>
        /// Checks Name only, whatever Version holds.
        /// </summary>
        public bool IsEmpty() { return String.IsNullOrEmpty(this.Name); }

        public override bool Equals(object obj)
        {
            // Equal by Name and Version, the same two values GetHashCode is built on.
            return obj is StringVersion && (this == (StringVersion)obj);
        }

        /// <summary>
        /// XOR of the Name and Version hashes, using 0 for a null side, so instances that are equal
        /// under == hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name == null ? 0 : Name.GetHashCode()) ^ (Version == null ? 0 : Version.GetHashCode());
        }

        /// <summary>
        /// Appends the parsed parts to Name, so a four-part Version rebuilds "Foo.Bar.1.2.3.4";
        /// with a null Version only Name is returned.
        /// </summary>
        public override string ToString()
        {
            if (this.Version != null)
            {
                if (this.Version.Build != -1 && this.Version.Revision != -1)
                {
                    return $"{Name}.{Version.Major}.{Version.Minor}.{Version.Build}.{Version.Revision}";
                }
                else if (this.Version.Build != -1)
                {
                    return $"{Name}.{Version.Minor}.{Version.Build}";
                }
                // Two-part versions, as from the "P" layout, print as Name.Major.Minor, e.g.
                // "Dev.X.P.5.6".
                return $"{Name}.{Version.Major}.{Version.Minor}";
            }
            return Name;
        }

        /// <summary>
        /// Tolerates null: two nulls are equal, and a null equals an instance whose Name and
        /// Version are both null. Version is compared by value through its own operator.
        /// </summary>
        public static bool operator ==(StringVersion v1, StringVersion v2)
        {
            return (v1?.Name == v2?.Name) && (v1?.Version == v2?.Version);
        }

        public static bool operator !=(StringVersion v1, StringVersion v2)
        {
            return (v1?.Name != v2?.Name) || (v1?.Version != v2?.Version);
        }

        [Conditional("DEBUG")]
        private void VerifyParsing(string fullName)
        {
            string verificationName = this.ToString();
        }
    }

    /// <summary>
    /// Orders by Version only, so instances with different Names but equal versions compare as 0.
    /// </summary>
    public class StringVersionVersionComparer : IComparer<StringVersion>
    {
        public int Compare(StringVersion x, StringVersion y)
        {
            if(x == null)
            {
                x = new StringVersion()
                    {
                        Version = new Version(0,0,0,0)
                    };
            }
            if (y == null)
            {
                y = new StringVersion()
                    {
                        Version = new Version(0, 0, 0, 0)
                    };
            }
            // An instance whose Version is null (an unparsed name) is ordered as version 0.0.0.0 too.
            return (x.Version ?? new Version(0, 0, 0, 0)).CompareTo(y.Version ?? new Version(0, 0, 0, 0));
        }
    }
}
