/*
 * A filter entry tagged with a UI category enum, serialized as the Category attribute alongside
 * what FilterSerializable serializes.
 */
using System.Xml.Serialization;
using CyveZo.XPlatform.Common;
using System;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.DataAccessLayer.SPDDataModels
{
    [Serializable]
    public class SPDUICategory : FilterSerializable
    {
        [XmlAttribute("Category")]
        public UICategories  Category { get; set; }
    }
}
