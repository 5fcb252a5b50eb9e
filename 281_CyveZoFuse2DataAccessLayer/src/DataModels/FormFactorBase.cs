/*
 * Pairs a form factor enum with an integer value, both serialized as attributes of one element.
 */
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.DataAccessLayer.DataModels
{
    [Serializable]
    public class FormFactorBase
    {
        [XmlAttribute("Type")]
        public FormFactor Type { get; set; }

        [XmlAttribute("Value")]
        public int Value { get; set; }
    }
}
