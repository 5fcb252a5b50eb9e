/*
 * Wraps a HearingInstrumentDataModel list; the property starts null until assigned.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class HearingInstrumentDataModelCollection
    {
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
