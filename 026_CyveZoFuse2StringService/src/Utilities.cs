/*
 * Holds small helpers for the string service: an import of a native ID generator, the record
 * describing one loaded XLIFF file, and the XML tag names that the serialization attributes refer
 * to.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.StringService
{
    internal static class NativeMethods
    {
        [DllImport(@"SharedGenClient.dll", EntryPoint = "GENERATE_STR_ID", CharSet = CharSet.Ansi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        public static extern Int32 GENERATE_STR_ID();
    }

    /// <summary>
    /// Priority sets the search order, and PathToXLF is the key into the parsed-data cache.
    /// </summary>
    internal struct StringStorageUnit
    {
        public int Priority;
        public string PathToXLF;
        public string CultureID;
    }

    static class XlfTag
    {
        public const string ID = "id";
        public const string BODY = "body";
        public const string TRANS_UNIT = "trans-unit";
        public const string TARGET = "target";
        public const string FILE = "file";
        public const string TARGET_LANGUAGE = "target-language";
        public const string LANG = "lang";
    }
}
