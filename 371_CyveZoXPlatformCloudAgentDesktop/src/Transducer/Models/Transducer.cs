/*
 * Pairs a hearing instrument with payload data and a payload status string; the collection wraps
 * such entries in Transducers, the shape TransducerAgent reads back from its per-HI lookup.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.HardwareExtensions;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentDesktop.Transducer.Models
{
    public class TransducerDataModel
    {
        public HearingInstrumentDataModel HearingInstrument { get; set; }
        public string PayloadData { get; set; }
        public string PayloadStatus { get; set; }
    }

    public class TransducerDataModelCollection
    {
        public List<TransducerDataModel> Transducers { get; set; }
    }
}
