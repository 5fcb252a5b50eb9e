/*
 * Holds the global and brand standard file names and offers static readers that take the same two
 * attributes straight from an XElement without deserializing. Both readers go through
 * GetGlobalFileName, which returns null when either the element or the attribute is missing.
 */
using System.Xml.Linq;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.DataAccessLayer.SPDDataModels
{
    [System.Serializable]
    public class SPDStandardProduct
    {
        public static string GetStandardGlobalFileName(XElement sourceElement)
        {
            return GetGlobalFileName(sourceElement, _XML_GlobalStandard);
        }

        public static string GetStandardBrandFileName(XElement sourceElement)
        {
            return GetGlobalFileName(sourceElement, _XML_BrandStandard);
        }

        private static string GetGlobalFileName(XElement sourceElement, string attributeName)
        {
            string returnValue = null;
            if (sourceElement != null)
            {
                returnValue = sourceElement?.Attribute(attributeName)?.Value;
            }

            return returnValue;
        }

        [XmlAttribute("GlobalFileName")]
        public string GlobalFileName { get; set; }

        [XmlAttribute("BrandFileName")]
        public string BrandFileName { get; set; }

        /// <summary>
        /// These names must equal the XmlAttribute names above, or the static readers and the
        /// serializer will read different attributes.
        /// </summary>
        private static string _XML_GlobalStandard = "GlobalFileName";
        private static string _XML_BrandStandard = "BrandFileName";
    }
}
