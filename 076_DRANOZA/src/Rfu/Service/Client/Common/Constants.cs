/*
 * Holds shared string constants: the RFU name, the ".rfu" extension used when stripping product
 * names, and three folder-list keys.
 */
namespace DRANOZA.Rfu.Service.Client.Common
{
    public class Constants
    {
        public const string Rfu = "RFU";

        public const string RfuExtension = ".rfu";

        public const string RfuAllFolders = "Rfu:AllFolders";

        public const string RfuInstallFolders = "Rfu:InstallFolders";

        public const string RfuDownloadFolders = "Rfu:DownloadFolders";
    }
}
