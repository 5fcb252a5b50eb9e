using Newtonsoft.Json;
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    public class VersionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (objectType == null) return false;
            return objectType.Equals(typeof(Version));
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            Version version = value as Version;
            // A null or non-Version value writes ".", because both interpolated parts are empty.
            string formattedVersion = $"{version?.Major}.{version?.Minor}";
            writer?.WriteValue(formattedVersion);
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string[]? version = reader?.Value?.ToString().Split(".");
            // Only two-part text converts: "1.2.3" or a null token returns null.
            if (version == null || version.Length != 2) return null;

            // int.Parse throws on non-numeric parts, for example "a.b".
            return new Version(int.Parse(version[0]), int.Parse(version[1]));
        }
    }
}
