using System.Xml.Serialization;

namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// A dome size a vent supports, named by the feature value id of the dome.
    /// </summary>
    public class DomeSize
    {
        [XmlAttribute("FeatureValueId")]
        public string FeatureValueId { get; set; }
    }
}
