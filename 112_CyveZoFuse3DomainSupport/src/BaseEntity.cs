/*
 * Base for entities, giving each an untyped Id, an IsDefault flag and a ReferenceKeys dictionary
 * that starts empty. None of these are serialized to XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    public abstract class BaseEntity
    {
        [XmlIgnore]
        public object Id { get; set; }

        [XmlIgnore]
        public bool IsDefault { get; set; }

        [XmlIgnore]
        public Dictionary<string, object> ReferenceKeys { get; set; }

        protected BaseEntity()
        {
            this.ReferenceKeys = new Dictionary<string, object>();
        }

        public override string ToString()
        {
            // A null Id formats as an empty string.
            return $"{this.Id}";
        }
    }
}
