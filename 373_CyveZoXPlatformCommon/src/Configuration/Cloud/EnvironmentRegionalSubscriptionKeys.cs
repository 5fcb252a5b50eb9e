/*
 * Maps each IxdetorCloudEnvironment to a RegionalKey; SubscriptionKeys.Regional holds one per
 * Brand.
 */
namespace CyveZo.XPlatform.Common.Configuration.Cloud
{
    using System.Collections.Generic;

    public class EnvironmentRegionalSubscriptionKeys
    {
        public Dictionary<IxdetorCloudEnvironment, RegionalKey> Environment { get; set; }
    }
}
