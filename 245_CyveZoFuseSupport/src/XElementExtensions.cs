using System.Xml.Linq;
using System.Xml.Serialization;

namespace CyveZo.Fuse.Support
{
    /// <summary>
    /// An object as an XML element and back (the saved fitting's parts, the market files).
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
