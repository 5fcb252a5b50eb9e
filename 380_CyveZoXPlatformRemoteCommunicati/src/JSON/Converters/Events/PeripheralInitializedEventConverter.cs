using System;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	/// <summary>
	/// Reads the peripheral's start-up event from its wire object; its name is fixed by the event itself.
	/// </summary>
	public class PeripheralInitializedEventConverter : RemoteCommunicationJsonConverterBase<PeripheralInitializedEvent>
	{
		protected override object ReadJson(JObject jsonObject)
		{
			return new PeripheralInitializedEvent { Identification = (string)jsonObject["Identification"] };
		}
	}
}
