/*
 * Maps the XLIFF "file" element and its contents onto classes that XmlSerializer reads and writes.
 * A file holds its attributes and a body, the body holds a flat list of trans-units, and each
 * trans-unit holds a source text and a target text with their own attributes. The constructors
 * fill in defaults, so a missing body, source or target comes back as an empty object rather than
 * null, and any attribute that is absent keeps its default value.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.StringService.Serialization
{
    [Serializable]
    public class XlfBody
    {
        /// <summary>
        /// Because XmlElement is put on a collection, each trans-unit element sits directly under
        /// body with no wrapper element around the list.
        /// </summary>
        [XmlElement(ElementName = XlfTag.TRANS_UNIT)]
        public ObservableCollection<XlfTransUnit> TransUnits { get; set; }

        public XlfBody()
        {
            this.TransUnits = new ObservableCollection<XlfTransUnit>();
        }
    }

    [Serializable]
    [XmlRootAttribute(ElementName = XlfTag.FILE)]
    public class XlfFileData
    {
        [XmlAttribute(AttributeName = "language-version")]
        public string LangVersion { get; set; }

        [XmlAttribute(AttributeName = "category")]
        public string Category { get; set; }
        [XmlAttribute(AttributeName = "datatype")]
        public string DataType { get; set; }

        [XmlAttribute(AttributeName = XlfTag.TARGET_LANGUAGE)]
        public string LanguageTarget { get; set; }

        [XmlAttribute(AttributeName = "culture-id")]
        public string CultureId { get; set; }

        [XmlAttribute(AttributeName = "source-language")]
        public string LanguageSource { get; set; }

        [XmlAttribute(AttributeName = "original")]
        public string OrignialFile { get; set; }

        [XmlElement(ElementName = "body")]
        public XlfBody BodyElement { get; set; }

        public XlfFileData()
        {
            this.BodyElement = new XlfBody();
        }


    }

    [Serializable]
    public class TransUnitSource
    {
        [XmlAttribute(AttributeName = "xml:lang")]
        public string Lang { get; set; }

        /// <summary>
        /// This is written as xml:space in the reserved XML namespace, and the value "preserve"
        /// keeps the whitespace in the text as it is.
        /// </summary>
        [XmlAttribute(AttributeName = "space", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string Space { get; set; }

        [XmlAttribute(AttributeName = "LastModifiedDate")]
        public string LastModifiedDate { get; set; }

        /// <summary>
        /// Holds the element's text content, so &lt;source&gt;Save&lt;/source&gt; gives a Value of
        /// "Save".
        /// </summary>
        [XmlText()]
        public string Value { get; set; }
        
        public TransUnitSource()
        {
            Space = "preserve";
            Lang = "en-US";
            Value = string.Empty;
        }
    }

    [Serializable]
    public class TransUnitTarget
    {
        [XmlAttribute(AttributeName = "xml:lang")]
        public string Lang { get; set; }

        [XmlAttribute(AttributeName = "state")]
        public string State { get; set; }

        [XmlAttribute(AttributeName = "LastModifiedDate")]
        public string LastModifiedDate { get; set; }

        [XmlText()]
        public string Value { get; set; }

        /// <summary>
        /// A new target starts in the needs-translation state, so ExtractString falls back to the
        /// source text until the state changes.
        /// </summary>
        public TransUnitTarget()
        {
            Lang = "en-US";
            Value = string.Empty;
            State = "needs-translation";
        }
    }

    [Serializable]
    public class XlfTransUnit
    {
        [XmlAttribute(AttributeName = "approved")]
        public string Approved { get; set; }

        /// <summary>
        /// Read as a 64-bit integer to match the Int64 keys that lookups compare against, so a
        /// non-numeric id makes deserialization fail.
        /// </summary>
        [XmlAttribute(AttributeName = XlfTag.ID)]
        public Int64 ID { get; set; }

        [XmlAttribute(AttributeName = "space", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string Space { get; set; }

        [XmlElement(ElementName = "source")]
        public TransUnitSource Source { get; set; }

        [XmlElement(ElementName = "target")]
        public TransUnitTarget Target { get; set; }

        public XlfTransUnit()
        {
            Space = "preserve";
            Source = new TransUnitSource();
            Target = new TransUnitTarget();
        }
    }
}
