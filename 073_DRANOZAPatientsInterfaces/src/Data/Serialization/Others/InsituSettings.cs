/*
 * Stores, per ear side, the UsingInSituAC flag; both values are attributes of one InsituSettings
 * element.
 */
using CyveZo.XPlatform.Common;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{    
    [XmlRoot(ElementName = "InsituSettings")]
    public class InsituSettings
    {
        [XmlAttribute("EarSide")]
        public EarSide EarSide { get; set; }

        [XmlAttribute("UsingInSituAC")]
        public bool UsingInSituAC { get; set; }
    }
}
