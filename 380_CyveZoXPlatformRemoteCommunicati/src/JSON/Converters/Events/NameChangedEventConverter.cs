/*
 * Converts JSON with DeviceId and DeviceName into a NameChangedEvent and supports only reading.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	public class NameChangedEventConverter : JsonConverter
	{
		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(NameChangedEvent);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			try
			{
				var jsonObject = JObject.Load(reader);

				var deviceId = new Guid((string) jsonObject["DeviceId"]);
				// Unlike the id, the name is passed on without any check. A missing or null
				// DeviceName reaches the constructor as null rather than raising an error, and a
				// numeric value becomes its text.
				var deviceName = (string)jsonObject["DeviceName"];

				var nameChangedEvent = new NameChangedEvent(deviceId, deviceName);

				return nameChangedEvent;
			}
			catch (Exception ex)
			{
				throw new JsonDeserializationException("Cannot create NameChangedEvent: " + objectType.Name + ". " + ex.Message + " . Inner exception: " + ex.InnerException?.Message, ex);
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
