/*
 * Four strings, one per region property; EnvironmentRegionalSubscriptionKeys holds one per
 * IxdetorCloudEnvironment.
 */
namespace CyveZo.XPlatform.Common.Configuration.Cloud
{
    public class RegionalKey
    {
        public string EU { get; set; }

        public string US { get; set; }

        public string AU { get; set; }

        public string CN { get; set; }
    }
}
