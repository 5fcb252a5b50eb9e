/*
 * Holds the firmware versions before and after an update and the update date, all as strings
 * serialized as XML elements.
 */
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.Shared.Common
{
	[Serializable]
	public class FirmwareUpdateData
	{
		[XmlElement("OriginalFirmwareVersion")]
		public string OriginalFirmwareVersion { get; set; }

		[XmlElement("TargetFirmwareVersion")]
		public string TargetFirmwareVersion { get; set; }

		[XmlElement("FirmwareUpdateDate")]
		public string FirmwareUpdateDate { get; set; }

		public FirmwareUpdateData()
		{ }
	}
}
