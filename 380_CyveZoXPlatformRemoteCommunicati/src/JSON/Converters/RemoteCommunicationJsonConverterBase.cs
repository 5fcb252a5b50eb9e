/*
 * Base for read-only converters of one exact type T: the input is loaded as a JObject and handed
 * to the subclass's ReadJson(JObject). Because CanWrite is false, writing is left to Json.NET's
 * default handling.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters
{
    public abstract class RemoteCommunicationJsonConverterBase<T> : JsonConverter
    {
        protected abstract object ReadJson(JObject jsonObject);

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(T));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            try
            {
                var jsonObject = JObject.Load(reader);
                return ReadJson(jsonObject);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as JsonDeserializationException, with T, the requested
                // type and the inner message in the text. This includes a non-object token that
                // JObject.Load rejects.
                throw new JsonDeserializationException(
                    "Cannot create " + typeof(T).Name + ": " + objectType.Name + ". " + ex.Message +
                    " . Inner exception: " + ex.InnerException?.Message, ex);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
