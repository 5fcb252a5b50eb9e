/*
 * Holds one measured curve as repeated Pair elements. Ear side, transducer, a flag for using the
 * measured data and a creation date are stored as attributes.
 */
using DRANOZA.Patients.Interfaces.Data.Serialization.Product;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{
    [XmlRoot(ElementName = "RECDREUG")]
    public class RECDREUG
    {
        [XmlElement("Pair")]
        public List<Pair> MeasuredCurve { get; set; }

        [XmlAttribute("EarSide")]
        public EarSide EarSide { get; set; }

        [XmlAttribute("Transducer")]
        public string Transducer { get; set; }

        [XmlAttribute("UsingMeasured")]
        public bool UsingMeasured { get; set; }

        /// <summary>
        /// Kept as a string, so the serializer applies no date format or check.
        /// </summary>
        [XmlAttribute("CreationDate")]
        public string CreationDate { get; set; }

    }
}
