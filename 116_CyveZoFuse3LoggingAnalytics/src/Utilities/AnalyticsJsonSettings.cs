/*
 * Builds a new serializer settings object on each call, with camelCase property names and ISO 8601
 * dates.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CyveZo.Fuse3.Logging.Analytics.Utilities
{
    public static class AnalyticsJsonSettings
    {
        public static JsonSerializerSettings InitializeJsonSerializerSettings() => new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            },
            DateFormatHandling = DateFormatHandling.IsoDateFormat
        };
    }
}
