using Newtonsoft.Json;



namespace CyveZo.Fuse2.Domain
{
    /// <summary>
    /// Generic type converter for serializing/deserializing interfaces as an instance of a concrete type
    /// </summary>
    /// <typeparam name="TConcrete">Type of the concrete class</typeparam>
    public class ConcreteTypeConverter<TConcrete> : JsonConverter
    {
        /// <summary>
        /// This returns true for every type, so it must be attached to specific properties and not
        /// registered globally.
        /// </summary>
        public override bool CanConvert(System.Type objectType)
        {
            // assume we can convert to anything for now
            return true;
        }

        /// <summary>
        /// The requested objectType is ignored, and TConcrete is always built from the reader.
        /// </summary>
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // explicitly specify the concrete type we want to create
            return serializer.Deserialize<TConcrete>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
