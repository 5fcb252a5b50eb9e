using Newtonsoft.Json;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// JSON (de)serialization shared by the cloud packages. The text it writes is what the package
    /// hashes are computed over, so the settings stay fixed.
    /// </summary>
    public static class Serializer
    {
        public static string Serialize<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
