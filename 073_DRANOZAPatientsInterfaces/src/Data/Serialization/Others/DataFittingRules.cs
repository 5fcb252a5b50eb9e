/*
 * Describes per-side fitting rules. Each DataFittingRule has a side, an ID, a base rule type and a
 * list of SoundInputLevel offsets, and DataFittingRules collects the rules as repeated sibling
 * elements.
 */
using DRANOZA.Patients.Interfaces.Data.Serialization.Product;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Others
{
    [XmlRoot(ElementName = "FittingRuleData")]
    public class DataFittingRule
    {
        [XmlAttribute("Side")]
        public EarSide Side { get; set; }

        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("BaseTypeId")]
        public FittingRuleTypes BaseTypeId { get; set; }

        /// <summary>
        /// XmlArray wraps the items in one Offsets element and writes each entry as a
        /// SoundInputLevel child.
        /// </summary>
        [XmlArray("Offsets")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevel> Offsets { get; set; }
    }
    [XmlRoot(ElementName = "FittingRules")]
    public class DataFittingRules
    {
        [XmlElement(ElementName = "FittingRuleData ")]
        public List<DataFittingRule> FittingRuleData { get; set; }
    }
}
