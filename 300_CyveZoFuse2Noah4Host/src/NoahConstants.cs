/*
 * Holds NOAH-related constants and reads the installed NOAH version and install path from the
 * local machine registry. The static constructor calls GetNoahRegistryInformation, which queries
 * two keys in order for each value and parses the version string into a VersionInfo. Reading
 * NoahVersion, InstallPath or another static readonly member triggers that work. const members
 * such as NoahUndefined are compiled into callers and do not.
 */
using CyveZo.Fuse2.Noah4Host.Interfaces;
using System;
using System.IO;
using Microsoft.Win32;

namespace CyveZo.Fuse2.Noah4Host
{
    public static class NoahConstants
    {
        /// <summary>
        /// Sentinel for an undefined value. Speech reading starts its maximum score here and
        /// rejects points whose score equals it.
        /// </summary>
        public const int NoahUndefined = -32767;
        public const int NoahUnknown = 0;
        public const double TdB10 = 10;
        public const decimal TdB10Decimal = 10;
        public const int TPct100 = 100;
        public const int DBMaxLevel = 120;
        public const string LOGO_DLL_PATH = "LogoDllPath";

        // This ID is not generated, it is a pre-defined ID used by NOAH for testing
        public const int IMC2_CLIENT_TESTER_MODULE_ID = 65838;
        public const string IMC2_CLIENT_TESTER_MODULE_NAME = "IMC Client Compliance Tester Module";

        // NOAH minimum versions
        public static readonly Version MinimumNoahVersion = new Version(4, 9, 2, 4165); //  by supporting N4CBR#22274 NOAH 4 H/SW exchange of calibration stimulus type
        public static readonly Version MinimumNoahAutoREMVersion = new Version(4, 14, 2, 5678); //  NOAH 4 AutoREM Display

        // Noah version
        public static readonly IVersionInfo NoahVersion;
        public static readonly string InstallPath;

        public static readonly string NOAHClientCore = "NOAHClientCore";
        public static readonly string NOAHClientIF = "NOAHClientIF";

        // Header definitions according to NOAH standards
        public const int ActionDescriptionLength = 64;

        static NoahConstants()
        {
            // Both values are assigned once per process. An exception from the registry reads
            // surfaces as a TypeInitializationException on the first access that runs this
            // constructor.
            GetNoahRegistryInformation(out IVersionInfo version, out string installPath);

            NoahVersion = version;
            InstallPath = installPath;
        }

        private static void GetNoahRegistryInformation(out IVersionInfo version, out string installPath)
        {
            // The 32-bit registry view is tried first, then the native one.
            var registryPaths = new[] { Path.Combine(@"HKEY_LOCAL_MACHINE\", @"SOFTWARE\WOW6432Node\PRIVEVEX\Installationinfo\Noah\v4"),
                                        Path.Combine(@"HKEY_LOCAL_MACHINE\", @"SOFTWARE\PRIVEVEX\Installationinfo\Noah\v4") };

            version = GetNoahVersion(registryPaths);
            installPath = GetNoahInstallPath(registryPaths);
        }

        /// <summary>
        /// Takes the first non-blank Version value among the keys. If there is none, the string is
        /// empty, or null when the last key is missing, and parsing yields 0.0.0.0.
        /// </summary>
        private static VersionInfo GetNoahVersion(params string[] registryPaths)
        {
            string version = string.Empty;
            if (registryPaths != null)
            {
                for (int i = 0; i < registryPaths.Length; i++)
                {
                    version = (string)Registry.GetValue(registryPaths[i], "Version", string.Empty);
                    if (!string.IsNullOrWhiteSpace(version))
                    {
                        break;
                    }
                }
            }

            return GetNoahVersionFromString(version);
        }

        /// <summary>
        /// Same search for InstallPath. With no usable value, the result is whatever the last key
        /// gave: null when that key is missing, or empty when the key exists without the value.
        /// </summary>
        private static string GetNoahInstallPath(params string[] registryPaths)
        {
            string installPath = string.Empty;
            if (registryPaths != null)
            {
                for (int i = 0; i < registryPaths.Length; i++)
                {
                    installPath = (string)Registry.GetValue(registryPaths[i], "InstallPath", string.Empty);
                    if (!string.IsNullOrWhiteSpace(installPath))
                    {
                        break;
                    }
                }
            }

            return installPath;
        }

        private static VersionInfo GetNoahVersionFromString(string version)
        {
            int major = 0;
            int minor = 0;
            int build = 0;
            int revision = 0;

            if (!string.IsNullOrEmpty(version))
            {
                string[] versionParts = version.Split('.');

                if (versionParts.Length > 3)
                {
                    int tmpNumber;
                    if (Int32.TryParse(versionParts[0], out tmpNumber))
                    {
                        major = tmpNumber;
                    }

                    if (Int32.TryParse(versionParts[1], out tmpNumber))
                    {
                        minor = tmpNumber;
                    }

                    if (Int32.TryParse(versionParts[2], out tmpNumber))
                    {
                        build = tmpNumber;
                    }

                    if (Int32.TryParse(versionParts[3], out tmpNumber))
                    {
                        revision = tmpNumber;
                    }
                }
            }

            // Version format: Major.Minor.Build.Revision
            return new VersionInfo(new Version(major, minor, build, revision));
        }
    }
}
