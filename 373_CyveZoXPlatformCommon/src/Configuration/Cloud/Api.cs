/*
 * Mutable string settings for one cloud API, held per IxdetorCloudEnvironment in
 * SubscriptionKeys.Api; each property stays null until it is set.
 */
namespace CyveZo.XPlatform.Common.Configuration.Cloud
{
    public class Api
    {
        public string BaseUri { get; set; }

        public string ApiVersion { get; set; }

        public string DataAnonymizationApiVersion { get; set; }

        public string Environment { get; set; }

        public string ClientId { get; set; }

        public string LoginUrl { get; set; }

        public string Profile { get; set; }

        public string RedirectUri { get; set; }

        public string Scopes { get; set; }

        public string Tenant { get; set; }
    }
}
