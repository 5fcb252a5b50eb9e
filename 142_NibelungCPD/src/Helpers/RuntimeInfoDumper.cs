/*
 * Builds a readable diagnostic report about the process and the machine: OS, bitness, .NET
 * Framework release, CPU, memory, thread pool, thread count, elevation, culture settings and file
 * versions for a set of assemblies the caller supplies. GetRuntimeInfo adds each item as a
 * label/value pair to one flat list, so labels sit at even indexes and values at odd ones.
 * Separator rows go in as "-" placeholders. InsertLineBreakers widens them to dashes once every
 * width is known, and the finished list goes to ApiLoggingHelpers.DumpRawParms for formatting.
 * Most values come from WMI and the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using CyveZo.Nibelung.Core;

namespace Nibelung.CPD.Helpers
{
    internal class RuntimeInfoDumper
    {
        /// <summary>
        /// Returns a label-to-assembly map. A null assembly produces a row whose value is null.
        /// </summary>
        public delegate IDictionary<string, Assembly> GetNibelungReferencesDelegate();

        public string GetRuntimeInfo(GetNibelungReferencesDelegate getNibelungReferences)
        {
            if (getNibelungReferences == null)
            {
                throw new ArgumentNullException(nameof(getNibelungReferences));
            }

            // Get Wmi items:
            var osInfo = WmiHelpers.GetWmiProperties("CIM_OperatingSystem");

            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
            var bitSize = BitSizeFromBool(IntPtr.Size == 8);

            var os = GetOsInfo(osInfo);

            var memory = GetMemoryInfo(osInfo);

            var cpu = GetCPUInfo();

            var elevation = (IsLocalAdmin() ? "Local Admin" : "Limited");

            var threadCount = Process.GetCurrentProcess().Threads.Count;


            var parms = new List<string>();
            // Each helper appends exactly two entries, which keeps the even/odd label/value
            // pairing that InsertLineBreakers relies on. AddParm calls value.ToString(), so it
            // throws on a null value.
            void AddParm(string info, object value) { parms.Add(info); parms.Add(value.ToString()); }
            void AddTuple(Tuple<string, string> tp) { parms.Add(tp.Item1); parms.Add(tp.Item2); }
            // A "-" pair marks a separator row. InsertLineBreakers later replaces both halves with
            // dashes sized to the widest label and the widest value.
            void AddLine() { parms.Add("-"); parms.Add("-"); }

            var threadPool = GetThreadpoolSetup();
            AddParm("OS Version", os);
            AddParm("32/64 Bit Process", bitSize);
            AddParm(".NET Framework", GetDotNetVersionString());
            AddParm("CPU", cpu);
            AddParm("Memory", memory);
            AddParm("Threadpool Config", threadPool);
            AddParm("Number of threads", threadCount);
            AddParm("Elevation", elevation);

            AddLine();
            AddParm("Installed UI Language", DumpLanguage(CultureInfo.InstalledUICulture));
            AddParm("Current UI Language", DumpLanguage(CultureInfo.CurrentUICulture));
            AddParm("Current Language", DumpLanguage(CultureInfo.CurrentCulture));
            AddLine();

            foreach (var reference in getNibelungReferences())
            {
                AddTuple(FormatReference(reference));
            }
            // Has to run after every row is added, because the dash lengths depend on the widest
            // entries in the whole list.
            InsertLineBreakers(parms);
            return ApiLoggingHelpers.DumpRawParms(parms.ToArray());
        }
        private static string GetThreadpoolSetup()
        {
            ThreadPool.GetAvailableThreads(out var workers, out var ui);

            return $"Max Worker Threads: {workers}, Max UI Threads: {ui}";
        }

        private static string DumpLanguage(CultureInfo culture)
        {
            // The English name is added in quotes only when it differs from the display name. A
            // culture whose display name already equals its English name shows that name only
            // once.
            var english = culture.DisplayName == culture.EnglishName ? string.Empty : $" = '{culture.EnglishName}'";
            return $"{culture.Name} ('{culture.DisplayName}'{english}) [{culture.TwoLetterISOLanguageName}/{culture.ThreeLetterISOLanguageName}/{culture.ThreeLetterWindowsLanguageName}]";
        }

        // The WMI memory values are reported in kilobytes.
        private static string GetMemoryInfo(IDictionary<string, object> cimOsInfo) =>
            $"{FormatBytes((ulong)cimOsInfo["TotalVisibleMemorySize"] * 1024)} Installed, {FormatBytes((ulong)cimOsInfo["FreePhysicalMemory"] * 1024)} Physical Free, {FormatBytes((ulong)cimOsInfo["FreeVirtualMemory"] * 1024)} Virtual Free";

        /// <summary>
        /// The caption is trimmed of surrounding whitespace. A null CSDVersion shows up as the N/A
        /// text that WmiHelpers puts in place of null properties.
        /// </summary>
        private static string GetOsInfo(IDictionary<string, object> cimOsInfo) =>
            $@"{cimOsInfo["Caption"].ToString().Trim()}, {cimOsInfo["CSDVersion"]} (version: {cimOsInfo["Version"]}, build: {cimOsInfo["BuildNumber"]})";

        private static bool IsLocalAdmin()
        {
            var user = WindowsIdentity.GetCurrent();
            // Without group information the process is reported as Limited.
            if (user.Groups == null)
            {
                return false;
            }

            var localAdminGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // Each group is translated to a SecurityIdentifier and compared with the built-in
            // Administrators SID. Any match reports Local Admin.
            return user.Groups.Select(g => (SecurityIdentifier)g.Translate(typeof(SecurityIdentifier))).Any(s => s == localAdminGroupSid);
        }

        private static string GetCPUInfo()
        {
            var cpu = WmiHelpers.GetWmiProperties("Win32_Processor", "Name", "Manufacturer");
            return $"{cpu["Manufacturer"]} {cpu["Name"]}";
        }

        private static string GetAssemblyVersion(Assembly assembly, bool showBuildInfo)
        {
            // An assembly loaded from a byte array has an empty Location, so no file version can
            // be read and an empty string is returned.
            if (string.IsNullOrEmpty(assembly.Location))
            {
                return "";
            }

            var versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            var debug = IsAssemblyDebugBuild(assembly);
            return showBuildInfo ? versionInfo.FileVersion + "  (" + (debug ? "DEBUG" : "Release") + " build)" : versionInfo.FileVersion;
        }

        /// <summary>
        /// Reads IsJITTrackingEnabled from the assembly's DebuggableAttribute. An assembly without
        /// the attribute yields false through FirstOrDefault.
        /// </summary>
        public static bool IsAssemblyDebugBuild(Assembly assembly) =>
            assembly.GetCustomAttributes(false).OfType<DebuggableAttribute>().Select(da => da.IsJITTrackingEnabled).FirstOrDefault();

        private static string GetDotNetVersionString()
        {
            // The 32-bit registry view is opened explicitly, so the same key is read whether the
            // process is 32-bit or 64-bit.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey adKeyVersion454 = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    // If the v4 Full key exists, its Release number is looked up. Otherwise the
                    // older NDP subkeys are scanned. A missing Release value converts to 0 and
                    // reports that no 4.5 version was detected.
                    var versionStr = (adKeyVersion454 != null) ? CheckFor45DotVersion(Convert.ToInt32(adKeyVersion454.GetValue("Release"))) : GetPreDot45VersionString();
                    return $@"{versionStr} ({Environment.Version})";
                }
            }
        }

        private static string GetPreDot45VersionString()
        {
            RegistryKey adKey2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
            if (adKey2 != null)
            {
                var names = adKey2.GetSubKeyNames();
                // Takes the last subkey name returned, drops its first character and parses the
                // rest as a number. For example, v3.5 becomes 3.5 and prints as 3.50.
                var ndpLatest = Convert.ToDouble(names[names.Length - 1].Remove(0, 1), CultureInfo.InvariantCulture);
                RegistryKey adKey3 = adKey2.OpenSubKey(names[names.Length - 1]);
                // A missing SP value defaults to 0.
                var sp = (adKey3 == null) ? "Unknown" : adKey3.GetValue("SP", 0).ToString();
                return string.Format(".NET Framework {0:0.00}, SP {1}", ndpLatest, sp);
            }

            return "Unknown";
        }

        //This code is recommended by MSDN to determine .net 4.5.1 vs .net 4.5 vs 4.5.2 running.
        //See http://msdn.microsoft.com/en-us/library/hh925568.aspx
        private static string CheckFor45DotVersion(int releaseKey)
        {
            // Thresholds are checked from highest to lowest, so the first match wins. For example,
            // 379893 fails the first check, passes the second and reports 4.5.2 or later.
            if (releaseKey >= 393273)
            {
                return "4.6 RC or later";
            }

            if (releaseKey >= 379893)
            {
                return "4.5.2 or later";
            }

            if (releaseKey >= 378675)
            {
                return "4.5.1 or later";
            }

            if (releaseKey >= 378389)
            {
                return "4.5 or later";
            }

            return "No 4.5 or later version detected";
        }

        private static string BitSizeFromBool(bool is64Bit) => is64Bit ? "64-bit" : "32-bit";

        private static string FormatBytes(ulong bytes)
        {
            var suffix = new[] { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes;
            // Each pass divides by 1024 and moves to the next suffix while the value is at least
            // 1024. For example, 3221225472 becomes 3145728 KB, then 3072 MB, then 3, and prints
            // as 3 GB.
            for (i = 0; i < suffix.Length && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes / 1024.0;
            }

            // The 0.## format prints at most two decimal places and drops trailing zeros.
            return string.Format("{0:0.##} {1}", dblSByte, suffix[i]);
        }

        private static Tuple<string, string> FormatReference(KeyValuePair<string, Assembly> reference)
        {
            // A null assembly leaves the value null. The label always gets a trailing colon.
            var value = (reference.Value == null) ? null : GetAssemblyVersion(reference.Value, true);
            return new Tuple<string, string>(reference.Key + ":", value);
        }

        private static void InsertLineBreakers(IList<string> parms)
        {
            var infoMax = 0;
            var valueMax = 0;
            for (var i = 0; i < parms.Count; i++)
            {
                var item = parms[i];
                // Even indexes are labels and odd indexes are values. Null values are skipped when
                // measuring, so reference rows without an assembly do not affect the widths.
                if (i % 2 == 0)
                {
                    infoMax = Math.Max(infoMax, item.Length);
                }
                else if (item != null)
                {
                    valueMax = Math.Max(valueMax, parms[i].Length);
                }
            }

            // The label dash is one character longer than the widest label. The value dash matches
            // the widest value exactly.
            var infoDash = new string('-', infoMax + 1);
            var valueDash = new string('-', valueMax);
            for (var i = 0; i < parms.Count; i++)
            {
                if (parms[i] == "-")
                {
                    parms[i] = (i % 2 == 0) ? infoDash : valueDash;
                }
            }
        }
    }
}
