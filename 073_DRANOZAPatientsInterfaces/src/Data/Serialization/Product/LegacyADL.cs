/*
 * Maps a legacy ADL element; its one member, ResetDate, stays unparsed text.
 */
namespace DRANOZA.Patients.Interfaces.Data.Serialization.Product
{
    using CyveZo.XPlatform.Common;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "ADL")]
    public class LegacyADL
    {
        [XmlAttribute(AttributeName = "ResetDate")]
        public string ResetDate { get; set; }
    }
}
