/*
 * Carries a peripheral's answer to the supported-versions query. The parameterless constructor
 * passes a null error code and message to the base, and the other passes an error. Both start
 * Versions at default, which is (0, 0).
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion
{
	/// <summary>
	/// Response to the GetSupportedProtocolVersions request
	/// </summary>
	public class GetSupportedProtocolVersionsResponse : ResponseBase
	{
		public ProtocolVersionInfo Versions { get; set; }

		public GetSupportedProtocolVersionsResponse() :
			base(GetSupportedProtocolVersionsResponseName.GetSupportedProtocolVersions, null, null)
		{
			Versions = default;
		}

		public GetSupportedProtocolVersionsResponse(ResponseErrors errorCode, string errorMessage) :
			base(GetSupportedProtocolVersionsResponseName.GetSupportedProtocolVersions, errorCode, errorMessage)
		{
			Versions = default;
		}
	}
}
