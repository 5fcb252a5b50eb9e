/*
 * Describes one program for one ear as XML-mapped data: its features, saved gain and satisfy-gain
 * lists, an MPO value and optional logging data. Features is typed as the base feature class, so
 * subclasses listed in its XmlInclude are written with an xsi:type. Several attributes are stored
 * under other names, such as Location for ProgramIndex and AutoRelate for IsAutorelated, while
 * JSON output without JsonProperty keeps the C# names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.Feature;
using CyveZo.XPlatform.FittingDataSerializable.Filter;
using CyveZo.XPlatform.FittingDataSerializable.Interfaces;

namespace CyveZo.XPlatform.FittingDataSerializable
{
    [Serializable]
    public class ProgramSerializable : IProgramSerializable
    {
        [XmlAttribute("EarSide")]
        public EarSide Side { get; set; }

        [XmlArray("Features")]
        [XmlArrayItem("Feature")]
        public List<FeatureSerializable> Features { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("AutoRelate")]
        public bool IsAutorelated { get; set; }

        [XmlAttribute("Location")]
        public int ProgramIndex { get; set; }

        [XmlAttribute("EnvironmentId")]
        public short EnvironmentId { get; set; }

        /// <summary>
        /// Gains and SatisfyInitialGains both use SoundInputLevel items, so only the wrapper name
        /// decides which list an item is read into.
        /// </summary>
        [XmlArray("Gains")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevelSerializable> SavedGains { get; set; }

        [XmlArray("SatisfyInitialGains")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevelSerializable> SavedSatisfyGains { get; set; }

        /// <summary>
        /// A single SoundInputLevel-shaped element named MPO; it is left out when null.
        /// </summary>
        [XmlElement("MPO")]
        public SoundInputLevelSerializable SavedMPO { get; set; }

        [XmlElement("DetectableReceiverLoggingData")]
        public DetectableReceiverLoggingDataSerializable DetectableReceiverLoggingData { get; set; }

        [XmlAttribute("IsTargetFittedToGain")]
        public bool IsTargetFittedToGain { get; set; }
    }
}
