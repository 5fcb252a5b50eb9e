/*
 * Defines the SPDProductProperties XML root, which carries algo package, model name and version
 * data plus a list of ProductProperty items. It also defines two item types that pair a property
 * id or a ProductSupport enum with a DefaultValue list. The root constructor creates the list and
 * the version, so neither is null afterwards. The item types leave DefaultValues null until it is
 * assigned or deserialized, so readers must check for null.
 */
using System.Xml.Serialization;
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Collections.Generic;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.DataAccessLayer.SPDDataModels
{
    [Serializable]
    [XmlRoot("SPDProductProperties")]
    public class SPDProductProperties
    {
        [XmlAttribute("AlgoPackageName")]
        public string AlgoPackageName { get; set; }
        
        [XmlAttribute("AlgoPackage")]
        public AlgoPackage AlgoPackage { get; set; }

        [XmlAttribute("ModelName")]
        public string ModelName { get; set; }

        [XmlElement("Version")]
        public SPDDataVersion DataVersion { get; set; }

        [XmlArray("ProductProperties")]
        [XmlArrayItem("ProductProperty")]
        public List<ProductProperty> ProductProperties { get; set; }

        public SPDProductProperties()
        {
            this.ProductProperties = new List<ProductProperty>();
            this.DataVersion = new SPDDataVersion();
        }
    }

    [Serializable]
    public class SPDProductProperty
    {
        [XmlAttribute("Property")]
        public ProductPropertyId Property { get; set; }

        [XmlArray("DefaultValues")]
        [XmlArrayItem("DefaultValue")]
        public List<DefaultValue> DefaultValues { get; set; }

        public SPDProductProperty()
        {
        }

        /// <summary>
        /// Prints the enum member name, or the plain number when the value has no named member.
        /// </summary>
        public override string ToString()
        {
            return this.Property.ToString();
        }
    }

    [Serializable]
    public class SPDProductSupportedProperty
    {
        [XmlAttribute("Property")]
        public ProductSupport Property { get; set; }

        [XmlArray("DefaultValues")]
        [XmlArrayItem("DefaultValue")]
        public List<DefaultValue> DefaultValues { get; set; }


        public SPDProductSupportedProperty()
        {
        }

        /// <summary>
        /// Uses the ProductSupport enum name, following the same rule as SPDProductProperty.
        /// </summary>
        public override string ToString()
        {
            return this.Property.ToString();
        }
    }
}
