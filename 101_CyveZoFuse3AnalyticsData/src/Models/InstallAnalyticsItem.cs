using Newtonsoft.Json;
using System;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents an install analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class InstallAnalyticsItem
    {
        /// <summary>
        /// Gets or sets the name of the package.
        /// </summary>
        /// <value>The name of the package.</value>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Brand.
        /// </summary>
        /// <value>The Name of the Brand name.</value>
        [JsonProperty("value")]
        public string Brand { get; set; }

        /// <summary>
        /// Gets or sets the Market.
        /// </summary>
        /// <value>The Market Name.</value>
        [JsonProperty("Market")]
        public string Market { get; set; }

        /// <summary>
        /// Gets or sets the Product Name with Version.
        /// </summary>
        /// <value>The Product Name of the Product.</value>
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the Product Code.
        /// </summary>
        /// <value>The Product Code.</value>
        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }

        /// <summary>
        /// Gets or sets the InstallerRunningMode.
        /// </summary>
        /// <value>The running mode of the installer.</value>
        [JsonProperty("InstallerRunningMode")]
        public string InstallerRunningMode { get; set; }

        /// <summary>
        /// Gets or sets the UILevel.
        /// </summary>
        /// <value>The user interface level of the installer.</value>
        [JsonProperty("UILevel")]
        public string UILevel { get; set; }

        /// <summary>
        /// Gets or sets the STANDALONE.
        /// </summary>
        /// <value>The standalone setting.</value>
        [JsonProperty("STANDALONE")]
        public string STANDALONE { get; set; }

        /// <summary>
        /// Gets or sets the MEDIATYPE.
        /// </summary>
        /// <value>The media type.</value>
        [JsonProperty("MEDIATYPE")]
        public string MEDIATYPE { get; set; }

        /// <summary>
        /// Gets or sets the Product Installation Start Date and Time.
        /// </summary>
        /// <value>The start date and time of the installation.</value>
        [JsonProperty("StartDateTime")]
        public DateTime StartDateTime { get; set; }

        /// <summary>
        /// Gets or sets the Product Installation Duration in hours, minutes and seconds.
        /// </summary>
        /// <value>The duration of the installation.</value>
        [JsonProperty("InstallationDuration")]
        public string InstallationDuration { get; set; }

        /// <summary>
        /// Gets or sets the Install Process Name.
        /// </summary>
        /// <value>The name of the install process.</value>
        [JsonProperty("ProcessName")]
        public string ProcessName { get; set; }

        /// <summary>
        /// Gets or sets the Install Process Version.
        /// </summary>
        /// <value>The version of the install process.</value>
        [JsonProperty("ProcessVer")]
        public string ProcessVer { get; set; }

        /// <summary>
        /// Gets or sets the AllowRemoteServices.
        /// </summary>
        /// <value>Will it allow remote services.</value>
        [JsonProperty("AllowRemoteServices")]
        public bool AllowRemoteServices { get; set; }

        /// <summary>
        /// Gets or sets the AllowWebUpdates.
        /// </summary>
        /// <value>Will it allow webupdates.</value>
        [JsonProperty("AllowWebUpdates")]
        public bool AllowWebUpdates { get; set; }

        /// <summary>
        /// Gets or sets the SourceDir.
        /// </summary>
        /// <value>The path which has package object which will be used to install the product</value>
        [JsonProperty("SourceDir")]
        public string SourceDir { get; set; }

        /// <summary>
        /// Gets or sets the InstalledMedia.
        /// </summary>
        /// <value>What is the installation Media used for install</value>
        [JsonProperty("InstalledMedia")]
        public string InstalledMedia { get; set; }

        /// <summary>
        /// Gets or sets the ProductVersion.
        /// </summary>
        /// <value>The version of the product</value>
        [JsonProperty("ProductVersion")]
        public string ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets the MsiProductVersion.
        /// </summary>
        /// <value>The version of the msi used to install.</value>
        [JsonProperty("MsiProductVersion")]
        public string MsiProductVersion { get; set; }

        /// <summary>
        /// Gets or sets the VersionMsi.
        /// </summary>
        /// <value>The version of the msi used to install.</value>
        [JsonProperty("VersionMsi")]
        public string VersionMsi { get; set; }

        /// <summary>
        /// Gets or sets the ComputerName.
        /// </summary>
        /// <value>Computer Name</value>
        [JsonProperty("ComputerName")]
        public string ComputerName { get; set; }

        /// <summary>
        /// Gets or sets the VersionNT64.
        /// </summary>
        /// <value>Version of the OS e.g.Windows 64 bit - 6</value>
        [JsonProperty("VersionNT64")]
        public string VersionNT64 { get; set; }

        /// <summary>
        /// Gets or sets the WindowsBuild.
        /// </summary>
        /// <value>OS Build e.g.Windows 7</value>
        [JsonProperty("WindowsBuild")]
        public string WindowsBuild { get; set; }

        /// <summary>
        /// Gets or sets the PhysicalMemory.
        /// </summary>
        /// <value>Physical Memory Size</value>
        [JsonProperty("PhysicalMemory")]
        public string PhysicalMemory { get; set; }

        /// <summary>
        /// Gets or sets the VirtualMemory.
        /// </summary>
        /// <value>Total memory size</value>
        [JsonProperty("VirtualMemory")]
        public string VirtualMemory { get; set; }

        /// <summary>
        /// Gets or sets the ScreenX.
        /// </summary>
        /// <value>Screen Resolution</value>
        [JsonProperty("ScreenX")]
        public string ScreenX { get; set; }

        /// <summary>
        /// Gets or sets the ScreenY.
        /// </summary>
        /// <value>Screen Resolution</value>
        [JsonProperty("ScreenY")]
        public string ScreenY { get; set; }

        /// <summary>
        /// Gets or sets the ColorBits.
        /// </summary>
        /// <value>Active Color Bits</value>
        [JsonProperty("ColorBits")]
        public string ColorBits { get; set; }

        /// <summary>
        /// Gets or sets the AdminUser.
        /// </summary>
        /// <value>Whether the Installation performed under Admin</value>
        [JsonProperty("AdminUser")]
        public string AdminUser { get; set; }

        /// <summary>
        /// Gets or sets the SystemLanguageID.
        /// </summary>
        /// <value>Specifies a language supported by both the user and the system</value>
        [JsonProperty("SystemLanguageID")]
        public string SystemLanguageID { get; set; }

        /// <summary>
        /// Gets or sets the UserLanguageID.
        /// </summary>
        ///  <value>Specifies the default installation language for the end user</value>
        [JsonProperty("UserLanguageID")]
        public string UserLanguageID { get; set; }

        /// <summary>
        /// Gets or sets the LanguageId specified when run the installation from command prompt.
        /// </summary>
        /// <value>Specifies the default language for the automated installation</value>
        [JsonProperty("LANGUAGE")]
        public string LANGUAGE { get; set; }

        /// <summary>
        /// Gets or sets the DefaultUIFont.
        /// </summary>
        /// <value>Specifies which default font to use</value>
        [JsonProperty("DefaultUIFont")]
        public string DefaultUIFont { get; set; }

        /// <summary>
        /// Gets or sets the INSTALLFSNOTIFY.
        /// </summary>
        /// <value>Indicates a change in product filesystem attributes</value>
        [JsonProperty("INSTALLFSNOTIFY")]
        public bool INSTALLFSNOTIFY { get; set; }

        /// <summary>
        /// Gets or sets the INSTALLOPENTOK.
        /// </summary>
        /// <value>Indicates the application-level component rule functions to enable or disable dialog and interChecksum request generation</value>
        [JsonProperty("INSTALLOPENTOK")]
        public bool INSTALLOPENTOK { get; set; }

        /// <summary>
        /// Gets or sets the MsiLogFileLocation.
        /// </summary>
        /// <value>The path and file name of the log file is stored in this property</value>
        [JsonProperty("MsiLogFileLocation")]
        public string MsiLogFileLocation { get; set; }

        /// <summary>
        /// Gets or sets the CLIENTUILEVEL.
        /// </summary>
        /// <value>Used for unattended installations and specifies the Level of the user interface</value>
        [JsonProperty("CLIENTUILEVEL")]
        public string CLIENTUILEVEL { get; set; }

        /// <summary>
        /// Gets or sets the ROOTDRIVE.
        /// </summary>
        /// <value>Used for unattended installations and specifies the default root drive if not specified</value>
        [JsonProperty("ROOTDRIVE")]
        public string ROOTDRIVE { get; set; }

        /// <summary>
        /// Gets or sets the WindowsVolume.
        /// </summary>
        /// <value>Specifies the volume containing the Windows directory</value>
        [JsonProperty("WindowsVolume")]
        public string WindowsVolume { get; set; }

        /// <summary>
        /// Gets or sets the WindowsFolder.
        /// </summary>
        /// <value>Specifies the Windows directory path on the target system</value>
        [JsonProperty("WindowsFolder")]
        public string WindowsFolder { get; set; }

        /// <summary>
        /// Gets or sets the SystemFolder.
        /// </summary>
        /// <value>Specifies the Windows System directory path on the target system</value>
        [JsonProperty("SystemFolder")]
        public string SystemFolder { get; set; }

        /// <summary>
        /// Gets or sets the ISNOAH4EXIST.
        /// </summary>
        /// <value>Whether the NOAH is already installed on the system?</value>
        [JsonProperty("ISNOAH4EXIST")]
        public bool ISNOAH4EXIST { get; set; }

        /// <summary>
        /// Gets or sets the NOAH4VERSION32BIT.
        /// </summary>
        /// <value>NOAH Version</value>
        [JsonProperty("NOAH4VERSION32BIT")]
        public string NOAH4VERSION32BIT { get; set; }

        /// <summary>
        /// Gets or sets the NOAH4FOUND64BIT.
        /// </summary>
        /// <value>NOAH 64 bit Version</value>
        [JsonProperty("NOAH4FOUND64BIT")]
        public string NOAH4FOUND64BIT { get; set; }

        /// <summary>
        /// Gets or sets the ReplacedInUseFiles.
        /// </summary>
        /// <value>Installer will be replacing the Inuseby other files on that system</value>
        [JsonProperty("ReplacedInUseFiles")]
        public string ReplacedInUseFiles { get; set; }

        /// <summary>
        /// Gets or sets the OutOfDiskSpace.
        /// </summary>
        /// <value>Whether there is sufficient disk space exists on system</value>
        [JsonProperty("OutOfDiskSpace")]
        public bool OutOfDiskSpace { get; set; }

        /// <summary>
        /// Gets or sets the OutOfNoRbDiskSpace.
        /// </summary>
        /// <value>Sufficient disk space for non-critical files is available</value>
        [JsonProperty("OutOfNoRbDiskSpace")]
        public bool OutOfNoRbDiskSpace { get; set; }

        /// <summary>
        /// Gets or sets the MsiSystemRebootPending.
        /// </summary>
        /// <value>Whether the system is awaiting a reboot after the install session</value>
        [JsonProperty("MsiSystemRebootPending")]
        public string MsiSystemRebootPending { get; set; }

        /// <summary>
        /// Gets or sets the MsiLogging.
        /// </summary>
        /// <value>Call Msi logging before installing the product</value>
        [JsonProperty("MsiLogging")]
        public string MsiLogging { get; set; }

        /// <summary>
        /// Gets or sets the MSIFASTINSTALL.
        /// </summary>
        /// <value>Whether the Installer property to optimize of end-user installations.</value>
        [JsonProperty("MSIFASTINSTALL")]
        public bool MSIFASTINSTALL { get; set; }

        /// <summary>
        /// Gets or sets the MSIENFORCEUPGRADECOMPONENTRULES.
        /// </summary>
        /// <value>Is Upgrade of product is enforced.</value>
        [JsonProperty("MSIENFORCEUPGRADECOMPONENTRULES")]
        public bool MSIENFORCEUPGRADECOMPONENTRULES { get; set; }

        /// <summary>
        /// Gets or sets the MSICHECKCRCS.
        /// </summary>
        /// <value>Is Cyclic Redundancy Checks will be executed to ensures component installation.</value>
        [JsonProperty("MSICHECKCRCS")]
        public string MSICHECKCRCS { get; set; }

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.</returns>
        public override string ToString()
        {
            // This never returns null. ToInstallAnalyticsItem matches pairs against the C#
            // property names, not the JSON names. So the brand must arrive under the key "Brand",
            // even though it is written to JSON as "value".
            return Name ?? string.Empty;
        }
    }
}
