/*
 * Turns a JSON object into a ConnectionParameterUpdateEvent for Json.NET and only reads. Because
 * CanWrite is false, Json.NET serializes the type by its default rules and does not call
 * WriteJson. ReadJson loads the whole object and converts each named property to the constructor's
 * type. It rethrows any failure as a JsonDeserializationException that names the requested type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	public class ConnectionParameterUpdateEventConverter : JsonConverter
	{
		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ConnectionParameterUpdateEvent);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			try
			{
				var jsonObject = JObject.Load(reader);

				var deviceId = new Guid((string)jsonObject["DeviceId"]);
				// Each value must fit a ushort, 0 to 65535. A Latency of 70000 or -1 makes the
				// conversion throw, and so does a missing property; both end in the catch below.
				var latency = (ushort) jsonObject["Latency"];
				var maxConnectionIntervalMs = (ushort) jsonObject["MaxConnectionIntervalMs"];
				var minConnectionIntervalMs = (ushort) jsonObject["MinConnectionIntervalMs"];
				var supervisionTimeoutMs = (ushort) jsonObject["SupervisionTimeoutMs"];

				var connectionParameterUpdateEvent =
					new ConnectionParameterUpdateEvent(deviceId, latency, maxConnectionIntervalMs, minConnectionIntervalMs, supervisionTimeoutMs);

				return connectionParameterUpdateEvent;
			}
			catch (Exception ex)
			{
				throw new JsonDeserializationException("Cannot create ConnectionParameterUpdateEvent: " + objectType.Name + ". " + ex.Message + " . Inner exception: " + ex.InnerException?.Message, ex);
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
