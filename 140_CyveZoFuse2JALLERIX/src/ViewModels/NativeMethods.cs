/*
 * Declares P/Invoke entry points into the Windows Installer library msi.dll, using Unicode
 * marshaling and a DLL search limited to safe directories. AboutVersionViewModel.CollectUpdates
 * uses MsiEnumPatches and MsiGetPatchInfoEx with the machine install context to list installed
 * patches.
 */
namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    using System.Runtime.InteropServices;
    using System.Text;

    internal class NativeMethods
    {
        // flags returned from MsiEnumPatchesEx
        public const int MSIINSTALLCONTEXT_USERMANAGED = 1;
        public const int MSIINSTALLCONTEXT_USERUNMANAGED = 2;
        public const int MSIINSTALLCONTEXT_MACHINE = 4;

        /// <summary>
        /// The StringBuilder arguments receive text. The ref length goes in as their capacity in
        /// characters and comes back as the length written, so callers reset it before each call.
        /// </summary>
        [DllImport("msi.dll", EntryPoint = "MsiEnumPatches", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        public static extern int MsiEnumPatches(string product, int patchIndex, StringBuilder patchGUID, StringBuilder transformBuf, ref int lenTransforms);

        [DllImport("msi.dll", EntryPoint = "MsiGetPatchInfoEx", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        public static extern int MsiGetPatchInfoEx(string patch, string product, string userSid, int context, string property, [Out]StringBuilder patchInfo, ref int len);

        [DllImport("msi.dll", EntryPoint = "MsiGetProductInfo", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        public static extern int MsiGetProductInfo(string productCode, string property, [Out]StringBuilder info, ref int len);
    }
}
