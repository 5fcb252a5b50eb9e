/*
 * Reads a NotificationReceivedEvent from JSON the same way the indication converter does. The
 * device id goes to the constructor, and the Base64 payload and the service and characteristic
 * Uuids go into an object initializer. Because CanWrite is false, Json.NET writes the type by
 * default.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	public class NotificationReceivedEventConverter : JsonConverter
	{
		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(NotificationReceivedEvent);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			try
			{
				try
				{
					var jsonObject = JObject.Load(reader);

					var deviceId = new Guid((string) jsonObject["DeviceId"]);
					var data = (byte[]) jsonObject["Data"];
					var serviceId = new Uuid(new Guid((string) jsonObject["ServiceId"]));
					var characteristicId = new Uuid(new Guid((string) jsonObject["CharacteristicId"]));

					return new NotificationReceivedEvent(deviceId)
					{
						Data = data,
						ServiceId = serviceId,
						CharacteristicId = characteristicId
					};
				}
				catch (Exception ex)
				{
					// This first wrapper carries only the type name. The outer handler then
					// catches it, so every failure leaves this method wrapped twice.
					throw new JsonDeserializationException("Cannot create NotificationReceivedEvent: " + objectType.Name, ex);
				}
			}
			catch (Exception e)
			{
				// Here e is the inner wrapper, so the message repeats its text and ends with the
				// message of the exception handed to that wrapper.
				throw new JsonDeserializationException("Cannot create NotificationReceivedEvent: " + objectType.Name + ". " + e.Message + " . Inner exception: " + e.InnerException?.Message, e);
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
