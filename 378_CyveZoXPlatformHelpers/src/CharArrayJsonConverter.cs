/*
 * Maps a char array to a single JSON string and back, keeping the characters in order.
 */
using Newtonsoft.Json;
using System;

namespace CyveZo.XPlatform.Helpers
{
    public class CharArrayJsonConverter : JsonConverter<char[]>
    {
        public override char[] ReadJson(JsonReader reader, Type objectType, char[] existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A token that is not a string, such as null, reads back as null.
            string value = reader.Value as string;
            return value?.ToCharArray();
        }

        public override void WriteJson(JsonWriter writer, char[] value, JsonSerializer serializer)
        {
            writer.WriteValue(new string(value));
        }
    }
}
