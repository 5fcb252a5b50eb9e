/*
 * Groups an audiogram measurement with RECD and REUG lists. Both lists use RECDREUG and differ
 * only by element name, each entry being a repeated sibling element with no wrapper.
 */
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{
    [XmlRoot(ElementName = "MeasurementData")]
    public class MeasurementData
    {
        [XmlElement("AudiogramMeasurement")]
        public AudiogramMeasurement AudiogramMeasurement { get; set; }
        
        [XmlElement("RECD")]
        public List<RECDREUG> RECDs { get; set; }

        [XmlElement("REUG")]
        public List<RECDREUG> REUGs { get; set; }

    }
}
