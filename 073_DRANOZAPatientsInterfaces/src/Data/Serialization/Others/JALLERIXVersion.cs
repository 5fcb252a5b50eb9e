/*
 * Keeps a version as major and minor numbers, stored as double attributes, alongside a full
 * version string; nothing here keeps the three consistent.
 */
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{
    [XmlRoot(ElementName = "JALLERIXVersion")]
    public class JALLERIXVersion
    {
        [XmlAttribute("MajorVersion")]
        public double MajorVersion { get; set; }

        [XmlAttribute("MinorVersion")]
        public double MinorVersion { get; set; }

        [XmlAttribute("Full")]
        public string Full { get; set; }
    }
}
