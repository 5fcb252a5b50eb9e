using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Class used to deserialize the Values from the DataValues.
    /// </summary>
    [Serializable]
    public class DefaultValue : FilterSerializable
    {
        /// <summary>
        /// The property Values
        /// </summary>
        [XmlAttribute("Value")]
        public string Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultValue"/> class.
        /// </summary>
        public DefaultValue()
        {
        }

        /// <summary>
        /// This method will parse the default value and determine if it is a boolean default value and return its true or false value.
        /// </summary>
        /// <returns>
        /// The value of the boolean default value.
        /// </returns>
        public bool IsBooleanTypeAndTrue()
        {
            // Any value that is not "true" or "false", including null, gives false.
            bool result;
            bool.TryParse(Value, out result);
            return result;
        }
    }
}
