/*
 * Root of the key configuration: API settings per IxdetorCloudEnvironment, legacy and regional
 * keys per Brand (each nested per environment), and Telriria keys per TelririaCloudEnvironment.
 */
namespace CyveZo.XPlatform.Common.Configuration.Cloud
{
    using System.Collections.Generic;

    public class SubscriptionKeys
    {
        public Dictionary<IxdetorCloudEnvironment, Api> Api { get; set; }

        public Dictionary<Brand, EnvironmentLegacySubscriptionKeys> Legacy { get; set; }

        public Dictionary<Brand, EnvironmentRegionalSubscriptionKeys> Regional { get; set; }

        public Dictionary<TelririaCloudEnvironment, TelririaKey> Telriria { get; set;}
    }
}
