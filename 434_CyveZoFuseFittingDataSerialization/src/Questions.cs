using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace CyveZo.Fuse.FittingDataSerialization
{
    /// <summary>
    /// The patient's answers (experience, speech test results, lifestyle, frequent environments).
    /// </summary>
    [Serializable]
    [XmlRoot("Questions")]
    public class Questions
    {
        public Questions()
        {
            Question = new ObservableCollection<Question>();
        }

        [XmlElement("Question")]
        public ObservableCollection<Question> Question { get; set; }
    }

    /// <summary>
    /// One answer: a value, a value for each ear, or up to four values in order.
    /// </summary>
    [Serializable]
    public class Question
    {
        public Question()
        {
        }

        public Question(string id, string value)
        {
            ID = id;
            Value = value;
        }

        public Question(string id, string value, string culture) : this(id, value)
        {
            Culture = culture;
        }

        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("Value")]
        public string Value { get; set; }
        [XmlAttribute("Culture")]
        public string Culture { get; set; }
        [XmlAttribute("Right")]
        public string Right { get; set; }
        [XmlAttribute("Left")]
        public string Left { get; set; }
        [XmlAttribute("Value1")]
        public string Value1 { get; set; }
        [XmlAttribute("Value2")]
        public string Value2 { get; set; }
        [XmlAttribute("Value3")]
        public string Value3 { get; set; }
        [XmlAttribute("Value4")]
        public string Value4 { get; set; }
    }
}
