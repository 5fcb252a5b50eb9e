/*
 * Carries a patient's cloud identifiers, two permission flags and per-side product info strings as
 * attributes of one element.
 */
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{
    [XmlRoot(ElementName = "CloudPatientData")]
    public class CloudPatientData
    {
        /// <summary>
        /// Several property names differ from their attribute names; renaming a property is
        /// harmless, but changing an attribute name stops stored XML from being read.
        /// </summary>
        [XmlAttribute("CloudPatientID")]
        public string PatientID { get; set; }

        [XmlAttribute("HICode")]
        public string PassCode { get; set; }

        [XmlAttribute("AllowROS")]
        public bool ROSEnabled { get; set; }

        [XmlAttribute("AllowRFU")]
        public bool RFUEnabled { get; set; }

        [XmlAttribute("CloudProductInfoRight")]
        public string CloudProductInfoRight { get; set; }

        [XmlAttribute("CloudProductInfoLeft")]
        public string CloudProductInfoLeft { get; set; }
    }
}
