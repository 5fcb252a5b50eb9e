using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Defines extended physical property for product family
    /// </summary>
    public class ExtendedPhysicalProperty
    {
        /// <summary>
        /// Gets or sets the list of band qty for product family
        /// </summary>
        [XmlArray("BandQtys")]
        [XmlArrayItem("BandQty")]
        public List<PropertyValue> BandQtyList { get; set; }

        /// <summary>
        /// Gets or sets the list of max gain
        /// </summary>
        [XmlArray("MaxGains")]
        [XmlArrayItem("MaxGain")]
        public List<PropertyValue> MaxGainList { get; set; }

        /// <summary>
        /// Gets or sets the list of max output
        /// </summary>
        [XmlArray("MaxOutputs")]
        [XmlArrayItem("MaxOuput")]
        public List<PropertyValue> MaxOutputList { get; set; }

        /// <summary>
        /// Gets or sets the band qty default value
        /// </summary>
        [XmlAttribute("BandQtyDefaultValue")]
        public string BandQtyDefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the max gain default value
        /// </summary>
        [XmlAttribute("MaxGainDefaultValue")]
        public string MaxGainDefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the max output default value
        /// </summary>
        [XmlAttribute("MaxOutputDefaultValue")]
        public string MaxOutputDefaultValue { get; set; }
    }
}
