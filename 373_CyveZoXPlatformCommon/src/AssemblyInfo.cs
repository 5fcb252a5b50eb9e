using System;
using System.IO;
using System.Reflection;

namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// The company, product and version an assembly (the entry assembly by default) is built
    /// with, and the data folders the program keeps under them.
    /// </summary>
    public class AssemblyInfo
    {
        /// <summary>
        /// How much of the version names the version folder of a data path.
        /// </summary>
        public enum VersionType
        {
            /// <summary>The whole version, e.g. 4.2.1.0.</summary>
            Current,
            /// <summary>The major version, e.g. 4.</summary>
            MajorVersions,
            /// <summary>Major and minor, e.g. 4.2.</summary>
            MajorMinor,
            /// <summary>Major, minor and build, e.g. 4.2.1.</summary>
            Patch,
            /// <summary>No version folder.</summary>
            MSIX_OFF
        }

        private readonly Assembly _Assembly;

        public AssemblyInfo() : this(null)
        {
        }

        public AssemblyInfo(Assembly assembly)
        {
            _Assembly = assembly ?? Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        }

        public string Company =>
            _Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? Product;

        public string Product =>
            _Assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? _Assembly.GetName().Name;

        public string Version =>
            _Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? _Assembly.GetName().Version?.ToString();

        /// <summary>
        /// basePath\Company\Product\version, the version folder as versionType names it; with
        /// includeCommon a "Common" folder below it. With returnEmptyIfNotExists, an empty string
        /// when that folder does not exist. includeDateSubfolder and includeUsersInSubFolder add
        /// no folder here.
        /// </summary>
        public string GetDataPath(string basePath, bool includeDateSubfolder = false, bool includeUsersInSubFolder = false, bool includeCommon = false, VersionType versionType = VersionType.Current, bool returnEmptyIfNotExists = false)
        {
            var path = Path.Combine(basePath, Company, Product);
            var version = _Assembly.GetName().Version ?? new Version(0, 0, 0, 0);
            switch (versionType)
            {
                case VersionType.Current:
                    path = Path.Combine(path, version.ToString());
                    break;
                case VersionType.MajorVersions:
                    path = Path.Combine(path, version.ToString(1));
                    break;
                case VersionType.MajorMinor:
                    path = Path.Combine(path, version.ToString(2));
                    break;
                case VersionType.Patch:
                    path = Path.Combine(path, version.ToString(3));
                    break;
            }

            if (includeCommon)
            {
                path = Path.Combine(path, "Common");
            }

            return returnEmptyIfNotExists && !Directory.Exists(path) ? string.Empty : path;
        }
    }
}
