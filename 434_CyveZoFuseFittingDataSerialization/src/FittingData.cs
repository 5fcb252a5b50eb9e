using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FittingDataSerialization
{
    /// <summary>
    /// A saved fitting as the host keeps it: the fitted product of each ear, the patient's
    /// answers and the rest of the session (accessories, rule parameters, measurements).
    /// </summary>
    [Serializable]
    [XmlRoot("FittingData")]
    public class FittingData
    {
        public FittingData()
        {
            ActiveProducts = new ObservableCollection<ActiveProductElement>();
            Questions = new Questions();
            Others = new Others();
        }

        [XmlElement("Product")]
        public ObservableCollection<ActiveProductElement> ActiveProducts { get; set; }

        [XmlElement("Questions")]
        public Questions Questions { get; set; }

        [XmlElement("Others")]
        public Others Others { get; set; }
    }

    /// <summary>
    /// The XML form of the fitting data's parts.
    /// </summary>
    public static class XElementExtensions
    {
        public static XElement ToXElement(this object obj)
        {
            return ToXElement(obj, null);
        }

        /// <summary>
        /// The object as an element, named elementName where one is given.
        /// </summary>
        public static XElement ToXElement(this object obj, string elementName)
        {
            XmlSerializer serializer = elementName == null
                ? new XmlSerializer(obj.GetType())
                : new XmlSerializer(obj.GetType(), new XmlRootAttribute(elementName));
            XDocument document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                serializer.Serialize(writer, obj, namespaces);
            }
            return document.Root;
        }

        public static T FromXElement<T>(this XElement element)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(element.Name.LocalName));
            using (var reader = element.CreateReader())
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
