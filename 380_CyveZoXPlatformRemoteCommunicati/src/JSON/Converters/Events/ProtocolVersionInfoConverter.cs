using System;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON.Converters.Events
{
	/// <summary>
	/// Reads a supported protocol version range from its wire object; the struct is read-only and checks the range in its constructor.
	/// </summary>
	public class ProtocolVersionInfoConverter : RemoteCommunicationJsonConverterBase<ProtocolVersionInfo>
	{
		protected override object ReadJson(JObject jsonObject)
		{
			return new ProtocolVersionInfo((int)jsonObject["MinimumVersion"], (int)jsonObject["MaximumVersion"]);
		}
	}
}
