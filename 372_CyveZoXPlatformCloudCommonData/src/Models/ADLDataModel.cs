/*
 * Record of one ADL: ID, package string, fitting session ID, received time, description and the
 * HearingInstrumentDataModel list it covers.
 */
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
	public class ADLDataModel
	{
		public string ADLId { get; set; }
		public string ADLPackage { get; set; }
		public string FittingSessionID { get; set; }
		public DateTimeOffset ReceivedDate { get; set; }
		public string Description { get; set; }
		public List<HearingInstrumentDataModel> HearingInstruments { get; set; }	
	}
}
