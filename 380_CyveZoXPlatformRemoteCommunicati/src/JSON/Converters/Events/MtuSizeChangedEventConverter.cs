/*
 * Reads an MtuSizeChangedEvent from a JSON object holding DeviceId, MtuSize and OldMtuSize;
 * serialization goes through Json.NET's default path.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	public class MtuSizeChangedEventConverter : JsonConverter
	{
		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(MtuSizeChangedEvent);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			try
			{
				var jsonObject = JObject.Load(reader);

				var deviceId = new Guid((string)jsonObject["DeviceId"]);
				// Both sizes are read as int, so any whole number in int range passes through
				// unchanged.
				var mtuSize = (int) jsonObject["MtuSize"];
				var oldMtuSize = (int)jsonObject["OldMtuSize"];

				// The constructor takes the old size before the new one, the reverse of the order
				// the properties are read above. Swapping the arguments would silently exchange
				// the two sizes.
				var mtuSizeChangedEvent = new MtuSizeChangedEvent(deviceId, oldMtuSize, mtuSize);

				return mtuSizeChangedEvent;
			}
			catch (Exception ex)
			{
				throw new JsonDeserializationException("Cannot create MtuSizeChangedEvent: " + objectType.Name + ". " + ex.Message + " . Inner exception: " + ex.InnerException?.Message, ex);
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
