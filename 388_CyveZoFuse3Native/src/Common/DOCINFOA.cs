using System.Runtime.InteropServices;

namespace CyveZo.Fuse3.Native.Common
{
    /// <summary>
    /// Document description of a print job (winspool DOC_INFO_1, ANSI).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class DOCINFOA
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string pDocName;
        [MarshalAs(UnmanagedType.LPStr)]
        public string pOutputFile;
        [MarshalAs(UnmanagedType.LPStr)]
        public string pDataType;
    }
}
