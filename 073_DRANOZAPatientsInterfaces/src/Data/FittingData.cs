/*
 * Base for deserialized fitting records: each subclass names its root element with XmlRoot and
 * reports its kind via DataType, and FromXml cuts that element out of a larger XML string before
 * deserializing it.
 */
using DRANOZA.Patients.Interfaces.Data.Serialization.Product;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data
{
    public abstract class FittingData
    {
        [XmlAttribute(AttributeName = "SerialNumber")]
        public string SerialNumber { get; set; }
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
        [XmlElement(ElementName = "IsFlexDevice")]
        public bool IsFlexDevice { get; set; }

        public abstract DataType DataType { get; }

        public static T FromXml<T>(string xml) where T : FittingData
        {
            T rst = null;

            //there is something wrong in the xml and the Deserialize overload having XmlRoot parameters couldn't parse probably
            //restruct xml and use a simple overload to parse

            var rootAttribute = typeof(T).GetCustomAttributes(typeof(XmlRootAttribute), false);
            // T must itself carry XmlRoot; inherited attributes are not searched.
            var rootName = ((XmlRootAttribute)rootAttribute[0]).ElementName;
            // Text lacking the root name yields null.
            if (xml.Contains(rootName))
            {
                var rootStartIndex = xml.IndexOf("<" + rootName, StringComparison.OrdinalIgnoreCase);
                // A length, not an index: Journal opening at 5 and closing at 30 gives 30 - 5 + 10
                // = 35 characters, ending after the closing tag.
                var rootEndIndex = xml.IndexOf("</" + rootName + ">", StringComparison.OrdinalIgnoreCase) - rootStartIndex + ("</" + rootName + ">").Length;

                var restructureXml = xml.Substring(rootStartIndex, rootEndIndex).Replace("xsi:type", "type").Replace("−", "-");
                var sr = new XmlSerializer(typeof(T));
                rst = sr.Deserialize(new StringReader(restructureXml)) as T;
            }
            return rst;
        }
    }
}
