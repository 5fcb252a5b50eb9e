using System;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	/// <summary>
	/// Reads a signal strength change from its wire object; the event has no default constructor.
	/// </summary>
	public class SignalStrengthChangedEventConverter : RemoteCommunicationJsonConverterBase<SignalStrengthChangedEvent>
	{
		protected override object ReadJson(JObject jsonObject)
		{
			var deviceId = new Guid((string)jsonObject["DeviceId"]);
			var signalStrength = jsonObject["SignalStrength"].ToObject<SignalStrength>();
			return new SignalStrengthChangedEvent(deviceId, signalStrength);
		}
	}
}
