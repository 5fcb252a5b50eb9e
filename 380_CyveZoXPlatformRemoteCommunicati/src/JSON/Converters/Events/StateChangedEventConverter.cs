using System;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	/// <summary>
	/// Reads a device state change from its wire object; the event has no default constructor.
	/// </summary>
	public class StateChangedEventConverter : RemoteCommunicationJsonConverterBase<StateChangedEvent>
	{
		protected override object ReadJson(JObject jsonObject)
		{
			var deviceId = new Guid((string)jsonObject["DeviceId"]);
			var oldState = jsonObject["OldState"].ToObject<DeviceState>();
			var newState = jsonObject["NewState"].ToObject<DeviceState>();
			return new StateChangedEvent(deviceId, oldState, newState);
		}
	}
}
