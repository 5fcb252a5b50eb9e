/*
 * Maps a Questions root element whose answers are all plain string attributes; any attribute left
 * out reads as null.
 */
using DRANOZA.Patients.Interfaces.Data.Serialization.Others;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data
{
    [XmlRoot(ElementName = "Questions")]
    public class QuestionnaireData : FittingData
    {
        [XmlAttribute("Value")]
        public string Value { set; get; }
        [XmlAttribute("Culture")]
        public string Culture { set; get; }
        [XmlAttribute("Value1")]
        public string Value1 { set; get; }
        [XmlAttribute("Value2")]
        public string Value2 { set; get; }
        [XmlAttribute("Value3")]
        public string Value3 { set; get; }
        [XmlAttribute("Value4")]
        public string Value4 { set; get; }
        [XmlAttribute("Right")]
        public string Right { set; get; }
        [XmlAttribute("Left")]
        public string Left { set; get; }
        /// <summary>
        /// Excluded from XML; FittingItem picks this type when its kind is Questionaire, and this
        /// reports the same kind back.
        /// </summary>
        [XmlIgnore]
        public override DataType DataType => DataType.Questionaire;
    }
}
