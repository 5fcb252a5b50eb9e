/*
 * Reads a DisconnectedEvent from a JSON object carrying DeviceId and Reason; writing is left to
 * Json.NET's default handling.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	public class DisconnectedEventConverter : JsonConverter
	{
		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DisconnectedEvent);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			try
			{
				var jsonObject = JObject.Load(reader);

				var deviceId = new Guid((string)jsonObject["DeviceId"]);
				// Reason must be an integer from 0 to 255. A value of 300 overflows the byte
				// conversion and a non-numeric string fails to parse; both end in the catch.
				var reason = (byte) jsonObject["Reason"];

				var disconnectedEvent = new DisconnectedEvent(deviceId, reason);

				return disconnectedEvent;
			}
			catch (Exception ex)
			{
				// Concatenating a null inner message gives an empty string, so an error with no
				// inner exception ends with "Inner exception: ".
				throw new JsonDeserializationException("Cannot create DisconnectedEvent: " + objectType.Name + ". " + ex.Message + " . Inner exception: " + ex.InnerException?.Message, ex);
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
