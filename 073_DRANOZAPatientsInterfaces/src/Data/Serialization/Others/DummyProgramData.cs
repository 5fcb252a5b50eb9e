/*
 * Holds one program's features and gains, plus its ear side, position and environment id, for XML
 * storage.
 */
using DRANOZA.Patients.Interfaces.Data.Serialization.Product;
using CyveZo.XPlatform.Common;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{
    [XmlRoot(ElementName = "DummyProgramData")]
    public class DummyProgramData
    {
        [XmlElement("Features")]
        public Features Features { get; set; }

        /// <summary>
        /// Property names differ from the XML names: Responses maps to the Gains element and
        /// ProgramIndex to the Location attribute.
        /// </summary>
        [XmlElement("Gains")]
        public Gains Responses { get; set; }

        [XmlAttribute("EarSide")]
        public EarSide Side { get; set; }

        [XmlAttribute("Location")]
        public int ProgramIndex { get; set; }

        [XmlAttribute("EnvironmentId")]
        public short EnvironmentId { get; set; }
    }
}
