/*
 * JSON converter for StringVersion. It writes the ToString text and reads through the string
 * constructor, so four-part versions round-trip unchanged.
 */
namespace CyveZo.XPlatform.Common
{
    using System;
    using Newtonsoft.Json;

    public class StringVersionConverterAttribute : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (objectType == null)
                return false;
            // Matches the exact type only; subclasses are not claimed.
            return objectType.Equals(typeof(StringVersion));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var c = value as StringVersion;
            writer?.WriteValue(c?.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            object valueObj = reader?.Value;
            // A missing token value is replaced by a fixed built-in name, so ReadJson never
            // returns null.
            if (valueObj == null)
                valueObj = "Fabrikam.Palpatine6.Wireless.6.2_Berlin80_WL-D_STDBW.PBTE.2.0";
            return new StringVersion(valueObj.ToString());
        }
    }
}
