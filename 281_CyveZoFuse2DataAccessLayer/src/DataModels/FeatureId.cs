/*
 * Wraps a single feature identifier string, serialized as the Value attribute.
 */
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.DataAccessLayer.DataModels
{
    [Serializable]
    public class FeatureId
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }

    }
}
