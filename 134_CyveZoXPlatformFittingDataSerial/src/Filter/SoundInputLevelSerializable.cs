/*
 * Extends the filter class of the Filter namespace with an InputLevel attribute and a text value,
 * so one element carries all the filter attributes, the level and the value as its content.
 */
using System;
using System.Xml.Serialization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.Filter.Interfaces;

namespace CyveZo.XPlatform.FittingDataSerializable.Filter
{
    [Serializable]
    public class SoundInputLevelSerializable : FilterSerializable, ISoundInputLevelSerializable
    {
        [XmlAttribute("InputLevel")]
        public InputLevelDecibels SoundLevel { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
