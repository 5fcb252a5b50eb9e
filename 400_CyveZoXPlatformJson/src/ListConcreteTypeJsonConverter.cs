using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveZo.XPlatform.Json
{
    /// <summary>
    /// Reads and writes a list of <typeparamref name="TInterface"/> items as <typeparamref name="TConcrete"/> objects,
    /// so that a list typed by an interface can be read back.
    /// </summary>
    /// <typeparam name="TInterface">Item type the list holds</typeparam>
    /// <typeparam name="TConcrete">Type each item is read as</typeparam>
    public class ListConcreteTypeJsonConverter<TInterface, TConcrete> : JsonConverter
        where TConcrete : TInterface
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(List<TInterface>).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var result = new List<TInterface>();
            foreach (var item in JArray.Load(reader))
            {
                result.Add(item.Type == JTokenType.Null ? default(TInterface) : item.ToObject<TConcrete>(serializer));
            }

            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (var item in (IEnumerable<TInterface>)value)
            {
                serializer.Serialize(writer, item, typeof(TConcrete));
            }

            writer.WriteEndArray();
        }
    }
}
