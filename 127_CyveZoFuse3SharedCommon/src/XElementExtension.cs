using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Extension methods for xml object
    /// </summary>
    public static class XElementExtension
    {
        /// <summary>
        /// ToXElement extension method for converting xml object to XElement.
        /// </summary>
        public static XElement ToXElement<T>(this object obj)
        {
            //To convert the current object to XElement
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (TextWriter streamWriter = new StreamWriter(memoryStream))
                {
                    var xmlserializer = new XmlSerializer(typeof(T));
                    xmlserializer.Serialize(streamWriter, obj);
                    // The writer is not flushed before the stream is read, so buffered output may
                    // still be missing from the bytes that get parsed.
                    return XElement.Parse(Encoding.UTF8.GetString(memoryStream.ToArray(), 0, memoryStream.ToArray().Length));
                }
            }
        }

        /// <summary>
        /// ToXElement extension method for converting xml object to XElement with root element not being elementNameOverride.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="elementNameOverride">Root element name tag to override</param>
        public static XElement ToXElement<T>(this object obj, string elementNameOverride)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (TextWriter streamWriter = new StreamWriter(memoryStream))
                {
                    var xRoot = new XmlRootAttribute();
                    xRoot.ElementName = elementNameOverride;
                    // An empty namespace and an overridden root name let the element be embedded
                    // under a caller-chosen tag.
                    xRoot.Namespace = string.Empty;
                    xRoot.IsNullable = true;

                    var xmlserializer = new XmlSerializer(typeof(T), xRoot);
                    xmlserializer.Serialize(streamWriter, obj);
                    return XElement.Parse(Encoding.UTF8.GetString(memoryStream.ToArray(), 0, memoryStream.ToArray().Length));
                }
            }
        }

        /// <summary>
        /// ToXElement extension method for converting xml object to XElement, serialized as its own type.
        /// </summary>
        public static XElement ToXElement(this object obj)
        {
            return obj.ToXElement(new XmlSerializer(obj.GetType()));
        }

        /// <summary>
        /// ToXElement extension method for converting xml object to XElement named elementNameOverride,
        /// serialized as its own type.
        /// </summary>
        public static XElement ToXElement(this object obj, string elementNameOverride)
        {
            var xRoot = new XmlRootAttribute { ElementName = elementNameOverride, Namespace = string.Empty, IsNullable = true };
            return obj.ToXElement(new XmlSerializer(obj.GetType(), xRoot));
        }

        private static XElement ToXElement(this object obj, XmlSerializer xmlserializer)
        {
            var document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                xmlserializer.Serialize(writer, obj);
            }

            return document.Root;
        }

        /// <summary>
        /// FromXElement extension method for converting XElement to xml object.
        /// </summary>
        public static T FromXElement<T>(this XElement xElement)
        {
            if (xElement == null)
                return default(T);
            // Uses the default root name for T, so an element written with a name override may
            // fail to deserialize here.
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xElement.ToString())))
            {
                var xmlserializer = new XmlSerializer(typeof(T));
                return (T)xmlserializer.Deserialize(memoryStream);
            }
        }

        /// <summary>
        /// Remove all empty elements without attribute from XML string
        /// </summary>
        public static string SanitizedXMLString(this string xml)
        {
            var sanitizedXMLString = string.Empty;
            if (!string.IsNullOrWhiteSpace(xml))
            {
                var element = XDocument.Parse(xml);
                if (element != null)
                {
                    var allElements = element.Descendants();
                    if (allElements != null)
                    {
                        // Only self-closing, attribute-free elements are removed; an element left
                        // empty because its children were removed stays.
                        var emptyElements = allElements.Where(x => x.IsEmpty && !x.Attributes().Any());
                        if (emptyElements != null)
                        {
                            emptyElements.Remove();
                        }
                    }
                }

                // A null or whitespace input returns an empty string; malformed XML throws from
                // Parse.
                sanitizedXMLString = (element != null) ? element.ToString() : string.Empty;
            }

            return sanitizedXMLString;
        }
    }
}
