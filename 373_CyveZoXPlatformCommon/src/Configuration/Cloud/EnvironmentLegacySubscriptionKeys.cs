/*
 * Maps each IxdetorCloudEnvironment to one string key; SubscriptionKeys.Legacy holds one per
 * Brand.
 */
namespace CyveZo.XPlatform.Common.Configuration.Cloud
{
    using System.Collections.Generic;

    public class EnvironmentLegacySubscriptionKeys
    {
        public Dictionary<IxdetorCloudEnvironment, string> Environment { get; set; }
    }
}
