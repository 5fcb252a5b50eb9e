using System;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.Json
{
    /// <summary>
    /// Reads a value typed by <typeparamref name="TInterface"/> as a <typeparamref name="TConcrete"/> object,
    /// so that a property typed by an interface can be read back.
    /// </summary>
    /// <typeparam name="TInterface">Type the property holds</typeparam>
    /// <typeparam name="TConcrete">Type the value is read as</typeparam>
    public class ConcreteTypeJsonConverter<TInterface, TConcrete> : JsonConverter
        where TConcrete : TInterface
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(TInterface).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : serializer.Deserialize<TConcrete>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value, typeof(TConcrete));
        }
    }
}
