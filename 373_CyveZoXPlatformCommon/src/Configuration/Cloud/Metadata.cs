/*
 * Company, product and install directory strings, held per Brand in SoftwareMetadata.
 */
namespace CyveZo.XPlatform.Common.Configuration.Cloud
{
    public class Metadata
    {
        public string Company { get; set; }

        public string Product { get; set; }

        public string InstallDirectory { get; set; }
    }
}
