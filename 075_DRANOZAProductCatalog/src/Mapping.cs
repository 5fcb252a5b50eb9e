using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using System.Text;
using CyveZo.XPlatform.Common;

namespace DRANOZA.ProductCatalog
{
    public static class Mapping
    {
        /// <summary>
        /// Both static properties must be set before any lookup, since the helpers dereference them
        /// directly.
        /// </summary>
        public static IStringServiceManager StringServiceManager { get; set; }

        public static IConfigMan ConfigMan { get; set; }

        /// <summary>
        /// Map call to string service manager
        /// </summary>
        public static ObjectName GetString(string stringId)
        {
            return StringServiceManager.GetString(stringId);
        }

        /// <summary>
        /// Map call to config man
        /// </summary>
        public static string GetConfig(string configId)
        {
            return ConfigMan.GetApplicationPreference(configId);
        }

    }
}
