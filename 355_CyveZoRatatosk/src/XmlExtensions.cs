using System;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
    internal static class XmlExtensions
    {
        /// <summary>
        /// Gets an attribute of an element. If the attribute does not exist InvalidOperationException i thrown
        /// </summary>
        /// <param name="element">The element</param>
        /// <param name="attributeName">The name of the attribute</param>
        /// <returns>The attribute</returns>
        public static XAttribute GetAttributeWithCheck(this XElement element, string attributeName)
        {
            var attribute = element.Attribute(attributeName);

            if (attribute == null)
            {
                // Throws instead of returning null so a missing attribute fails with a message
                // that names it.
                throw new InvalidOperationException("Missing attribute '" + attributeName + "'");
            }

            return attribute;
        }

        /// <summary>
        /// Gets an element of an element. If the element does not exist InvalidOperationException i thrown
        /// </summary>
        /// <param name="element">The element</param>
        /// <param name="elementName">The name of the attribute</param>
        /// <returns>The element</returns>
        public static XElement GetElementWithCheck(this XElement element, string elementName)
        {
            var childElement = element.Element(elementName);

            if (childElement == null)
            {
                // Only a direct child is looked up; deeper descendants are not found.
                throw new InvalidOperationException("Missing element '" + elementName + "'");
            }

            return childElement;
        }
    }
}
