/*
 * Holds Windows Installer property names as string constants, so code can read or set properties
 * without repeating literals. The values must match the installer's property names exactly,
 * because Windows Installer property names are case-sensitive.
 */
namespace FuseCACSharp
{
    public static class MSI_Constants
    {
        #region Public

        /// <summary>
        /// Names written in all uppercase are public properties in Windows Installer. They can be
        /// set on the msiexec command line and passed from the UI sequence to the execute sequence.
        /// The value used is the string on the right, not the constant's name.
        /// </summary>
        public const string PROP_ALLOWWEBUPDATES = "ALLOWWEBUPDATES";
        public const string PROP_ALLOWWREMOTESERVICES = "ALLOWREMOTESERVICES";
        public const string PROP_HASLEGACYPRODUCTS = "HASLEGACYPRODUCTS";
        public const string PROP_STANDALONE = "STANDALONE";
        public const string PROP_MEDIATYPE = "MEDIATYPE";
        /// <summary>
        /// Mixed-case names such as SetupType are private properties in Windows Installer. Their
        /// values are not carried across from the client to the server side.
        /// </summary>
        public const string PROP_SETUPTYPE = "SetupType";
        public const string PROP_ProductVersion = "ProductVersion";

        /// <summary>
        /// This group, from UILevel to SystemFolder, covers properties that Windows Installer sets
        /// itself for the session: UI level, installer version, machine, memory, display, user and
        /// language details, and system folders.
        /// </summary>
        public const string PROP_UILevel = "UILevel";
        public const string PROP_VersionMsi = "VersionMsi";
        public const string PROP_ComputerName = "ComputerName";
        public const string PROP_VersionNT64 = "VersionNT64";
        public const string PROP_WindowsBuild = "WindowsBuild";
        public const string PROP_PhysicalMemory = "PhysicalMemory";
        public const string PROP_VirtualMemory = "VirtualMemory";
        public const string PROP_ScreenX = "ScreenX";
        public const string PROP_ScreenY = "ScreenY";
        public const string PROP_ColorBits = "ColorBits";
        public const string PROP_AdminUser = "AdminUser";
        public const string PROP_SystemLanguageID = "SystemLanguageID";
        public const string PROP_UserLanguageID = "UserLanguageID";
        public const string PROP_LANGUAGE = "LANGUAGE";
        public const string PROP_DefaultUIFont = "DefaultUIFont";
        public const string PROP_INSTALLFSNOTIFY = "INSTALLFSNOTIFY";
        public const string PROP_INSTALLOPENTOK = "INSTALLOPENTOK";
        public const string PROP_MsiLogFileLocation = "MsiLogFileLocation";
        public const string PROP_CLIENTUILEVEL = "CLIENTUILEVEL";
        public const string PROP_ROOTDRIVE = "ROOTDRIVE";
        public const string PROP_WindowsVolume = "WindowsVolume";
        public const string PROP_WindowsFolder = "WindowsFolder";
        public const string PROP_SystemFolder = "SystemFolder";
        /// <summary>
        /// These three names use the same uppercase public style as the first group, so they can
        /// also be given on the command line.
        /// </summary>
        public const string PROP_ISNOAH4EXIST = "ISNOAH4EXIST";
        public const string PROP_NOAH4VERSION32BIT = "NOAH4VERSION32BIT";
        public const string PROP_NOAH4FOUND64BIT = "NOAH4FOUND64BIT";
        public const string PROP_PRODUCT_CODE = "ProductCode";
        public const string PROP_PRODUCT_NAME = "ProductName";
        public const string PROP_RUNANALYTICS = "RUNANALYTICS";
        public const string PROP_ReplacedInUseFiles = "ReplacedInUseFiles";
        public const string PROP_OutOfDiskSpace = "OutOfDiskSpace";
        public const string PROP_OutOfNoRbDiskSpace = "OutOfNoRbDiskSpace";
        public const string PROP_MSISYSTEMREBOOTPENDING = "MsiSystemRebootPending";
        public const string PROP_MSILOGGING = "MsiLogging";
        public const string PROP_MSIFASTINSTALL = "MSIFASTINSTALL";
        public const string PROP_MSIENFORCEUPGRADECOMPONENTRULES = "MSIENFORCEUPGRADECOMPONENTRULES";
        public const string PROP_MSICHECKCRCS = "MSICHECKCRCS";
        public const string PROP_MEDIASOUNDFILES = "MEDIASOUNDFILES";
        public const string PROP_UPGRADE_CODE = "UpgradeCode";
        /// <summary>
        /// REMOVE, PATCH, REINSTALL and ADDLOCAL are standard Installer properties that choose
        /// which features are removed, patched, reinstalled or installed locally. Installed is set
        /// by the installer when the product is already present on the machine.
        /// </summary>
        public const string PROP_REMOVE = "REMOVE";
        public const string PROP_PATCH = "PATCH";
        public const string PROP_INSTALLED = "Installed";
        public const string PROP_REINSTALL = "REINSTALL";
        /// <summary>
        /// The constant PROP_FEATUREUPDATE maps to the property name FU, so any lookup that uses it
        /// reads or writes FU.
        /// </summary>
        public const string PROP_FEATUREUPDATE = "FU";
        public const string PROP_ADDLOCAL = "ADDLOCAL";
        #endregion
    }
}
