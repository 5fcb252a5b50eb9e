/*
 * Plain data holders: each security entry pairs key strings, an index and a type with one hearing
 * instrument, and a collection groups such entries under a patient ID and a last-fitted ID.
 */
using CyveZo.XPlatform.CloudCommonData;
using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudAgentDesktop.Models
{
    public class HearingInstrumentSecurityDataModel
    {
        public string BaseKeyVersion { get; set; }
        public string Index { get; set; }
        public string Type { get; set; }
        public string TokenBaseKey { get; set; }
        public string SessionKey { get; set; }
        public HearingInstrumentDataModel HearingInstrument { get; set; }
    }

    public class HearingInstrumentSecurityDataModelCollection
    {
        public string PatientID { get; set; }
        public string LastFittedID { get; set; }
        /// <summary>
        /// Null until assigned, since nothing here creates the list.
        /// </summary>
        public List<HearingInstrumentSecurityDataModel> RFTSessions { get; set; }
    }
}
