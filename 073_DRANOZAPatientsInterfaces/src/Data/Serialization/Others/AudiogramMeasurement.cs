/*
 * Records how an audiogram was obtained: measurement method, measured-in value, transducer and
 * client fitting mode. All four are free-text attributes, so XmlSerializer accepts any value
 * without enum checking.
 */
using CyveZo.XPlatform.Common;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{
    [XmlRoot(ElementName = "AudiogramMeasurement")]
    public class AudiogramMeasurement
    {
        [XmlAttribute("MeasurementMethod")]
        public string MeasurementMethod { get; set; }

        [XmlAttribute("MeasuredIn")]
        public string MeasuredIn { get; set; }

        [XmlAttribute("Transducer")]
        public string Transducer { get; set; }

        [XmlAttribute("ClientFittingMode")]
        public string ClientFittingMode { get; set; }
    }
}
