using System;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	/// <summary>
	/// Reads a packet length update from its wire object; the event has no default constructor.
	/// </summary>
	public class PacketLengthUpdateEventConverter : RemoteCommunicationJsonConverterBase<PacketLengthUpdateEvent>
	{
		protected override object ReadJson(JObject jsonObject)
		{
			var deviceId = new Guid((string)jsonObject["DeviceId"]);
			return new PacketLengthUpdateEvent(deviceId, (int)jsonObject["MaxRxOctets"], (int)jsonObject["MaxTxOctets"]);
		}
	}
}
