/*
 * Defines one selectable value of a feature and two specialisations, vent and tube, as XML-mapped
 * data without behaviour. The base class holds identity, restriction and visibility attributes
 * plus a wrapped Offsets list of SoundInputLevelSerializable items, each carrying filter
 * attributes and a text value. VentFeatureValueSerializable adds dome, earpiece, hook and tube
 * fitting attributes and a list of dome sizes, while TubeFeatureValueSerializable adds an ear
 * side.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue.Interfaces;
using CyveZo.XPlatform.FittingDataSerializable.Filter;

namespace CyveZo.XPlatform.FittingDataSerializable.FeatureValue
{
    [Serializable]
    public class FeatureValueSerializable : IFeatureValueSerializable
    {
        [XmlAttribute("FeatureValueId")]
        public string FeatureValueId { get; set; }

        [XmlAttribute("RatatoskID")]
        public string RatatoskID { get; set; }

        [XmlAttribute("PicturePath")]
        public string PicturePath { get; set; }

        /// <summary>
        /// The four Needs flags use DefaultValue(false), so a false flag is not written, a missing
        /// one reads as false, and only true flags appear in the XML.
        /// </summary>
        [XmlAttribute("NeedsBinaural")]
        [DefaultValue(false)]
        public bool NeedsBinaural { get; set; }

        [XmlAttribute("NeedsMonaural")]
        [DefaultValue(false)]
        public bool NeedsMonaural { get; set; }  

        [XmlAttribute("NeedsMaRIE")]
        [DefaultValue(false)]
        public bool NeedsMaRIE { get; set; }

        [XmlAttribute("NeedsGNRec")]
        [DefaultValue(false)]
        public bool NeedsGNRec { get; set; }

        [XmlAttribute("StringId")]
        public string FeatureValueStringId { get; set; }

        /// <summary>
        /// Has no DefaultValue, so it is always written, and it reads as 0 when absent.
        /// </summary>
        [XmlAttribute("AlgoValue")]
        public int AlgoValue { get; set; }

        [XmlAttribute("FeatureValueRestriction")]
        public FeatureRestrictionType FeatureValueRestriction { get; set; }

        [XmlAttribute("MinimumMajorVersion")]
        public int MinimumMajorVersion { get; set; }

        /// <summary>
        /// Unlike the Needs flags, it reads as true when absent and is always written.
        /// </summary>
        [XmlAttribute("IsVisible")]
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Stored as an Offsets wrapper with SoundInputLevel items; it stays null when the wrapper
        /// is missing on read.
        /// </summary>
        [XmlArray("Offsets")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevelSerializable> GainOffsets { get; set; }
    }

    [Serializable]
    public class VentFeatureValueSerializable : FeatureValueSerializable, IVentFeatureValueSerializable
    {
        [XmlAttribute("IsDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Starts as an empty list, so it is not null after construction; on read, XmlSerializer
        /// adds the DomeSize items to this list, and an empty list is written as an empty wrapper
        /// element.
        /// </summary>
        [XmlArray("SupportedDomeSizes")]
        [XmlArrayItem("DomeSize")]
        public List<DomeSize> SupportedDomeSizes { get; set; } = new List<DomeSize>();

        [XmlAttribute("DomeType")]
        public string DomeType { get; set; }

        [XmlAttribute("EarpieceType")]
        public EarpieceTypes EarpieceType { get; set; }

        [XmlAttribute("SupportTubes")]
        public bool CanSupportTubeSizes { get; set; }

        [XmlAttribute("SupportDomes")]
        public bool CanSupportDomes { get; set; }

        [XmlAttribute("HookAttachment")]
        public HookAttachments HookAttachment { get; set; }

        [XmlAttribute("TubeAttachment")]
        public TubeAttachments TubeAttachment { get; set; }

        [XmlAttribute("VentSupportType")]
        public VentTypes VentSupportType { get; set; }

        [XmlAttribute("DomeDescriptionId")]
        public string InsituDomeDescriptionId { get; set; }

        [XmlAttribute("NameId")]
        public string InsituDomeNameId { get; set; }

        [XmlAttribute("AffectTargets")]
        public bool CanAffectTargets { get; set; }

        /// <summary>
        /// A byte, so the attribute text must be a number from 0 to 255; any other text makes
        /// deserialization fail.
        /// </summary>
        [XmlAttribute("RatatoskInfoSpaceValue")]
        public byte RatatoskInfoSpaceValue { get; set; }
    }

    [Serializable]
    public class TubeFeatureValueSerializable : FeatureValueSerializable, ITubeFeatureValueSerializable
    {
        [XmlAttribute("Side")]
        public EarSide Side { get; set; }
    }
}
