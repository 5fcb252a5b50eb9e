/*
 * Builds an IndicationReceivedEvent from JSON for Json.NET and supports reading only. The device
 * id goes to the constructor, while the payload and the two BLE identifiers are set afterwards
 * through an object initializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	public class IndicationReceivedEventConverter : JsonConverter
	{
		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(IndicationReceivedEvent);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			try
			{
				var jsonObject = JObject.Load(reader);

				var deviceId = new Guid((string)jsonObject["DeviceId"]);
				// A JSON string here is decoded as Base64, so "AQI=" gives the bytes 1 and 2; text
				// that is not valid Base64 throws.
				var data = (byte[]) jsonObject["Data"];
				// Service and characteristic ids arrive as GUID strings and are wrapped in Uuid. A
				// missing property gives a null string, which the Guid constructor rejects.
				var serviceId = new Uuid(new Guid((string) jsonObject["ServiceId"]));
				var characteristicId = new Uuid(new Guid((string) jsonObject["CharacteristicId"]));

				var indicationCharacteristic = new IndicationReceivedEvent(deviceId)
				{
					Data = data,
					ServiceId = serviceId,
					CharacteristicId = characteristicId
				};

				return indicationCharacteristic;
			}
			catch (Exception ex)
			{
				throw new JsonDeserializationException("Cannot create IndicationReceivedEvent: " + objectType.Name + ". " + ex.Message + " . Inner exception: " + ex.InnerException?.Message, ex);
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
