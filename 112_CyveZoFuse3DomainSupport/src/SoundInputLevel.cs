using CyveZo.XPlatform.Common;
using System;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Every Sound input level has (String ID separated by commas of features affected and the sound input level)
    /// </summary>
    /// <seealso cref="FilterSerializable" />
    [Serializable]
    public class SoundInputLevel : FilterSerializable
    {
        /// <summary>
        /// Sound input level.
        /// </summary>
        [XmlAttribute(AttributeName = "InputLevel")]
        public InputLevelDecibels SoundLevel { get; set; }

        /// <summary>
        /// Represents the StringId separated by the commas
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }
}
