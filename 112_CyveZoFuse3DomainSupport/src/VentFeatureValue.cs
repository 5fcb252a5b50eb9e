/*
 * Adds vent, dome, tube and hook settings to the shared feature value, read and written by
 * XmlSerializer mostly as attributes, with supported dome sizes as a nested list. The picture path
 * and the supported domes list are skipped during serialization. A copy constructor duplicates
 * another instance field by field.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport;

[System.Serializable]
public class VentFeatureValue : FeatureValue, IVentFeatureValue
{
    /// <summary>
    /// Hides the base property only to give it an XML attribute; get and set go straight to
    /// base.IsDefault, so both views always hold the same value.
    /// </summary>
    [XmlAttribute("IsDefault")]
    public new bool IsDefault
    {
        get { return base.IsDefault; }
        set { base.IsDefault = value; }
    }

    [XmlAttribute("DomeType")]
    public string DomeType { get; set; }

    [XmlAttribute("EarpieceType")]
    public EarpieceTypes EarpieceType { get; set; }

    /// <summary>
    /// Here and below, some XML names differ from the property names (SupportTubes,
    /// DomeDescriptionId, NameId); the files use the attribute names.
    /// </summary>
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
    /// Set to 255 by the parameterless constructor, which XmlSerializer calls, so it stays 255 when
    /// the attribute is absent.
    /// </summary>
    [XmlAttribute("RatatoskInfoSpaceValue")]
    public byte RatatoskInfoSpaceValue { get; set; }

    [XmlIgnore]
    public string DomePicturePath { get; set; }

    [XmlArray("SupportedDomeSizes")]
    [XmlArrayItem("DomeSize")]
    public List<DomeSize> SupportedDomeSizes { get; set; } = new();

    /// <summary>
    /// Starts empty and is not copied by the copy constructor.
    /// </summary>
    [XmlIgnore]
    public List<IFeatureValue> SupportedDomes { get; set; } = new();

    public VentFeatureValue() : base()
    {
        this.RatatoskInfoSpaceValue = 255;
    }

    /// <summary>
    /// A null value skips all copying and never runs the parameterless constructor, so
    /// RatatoskInfoSpaceValue stays 0 rather than 255.
    /// </summary>
    public VentFeatureValue(VentFeatureValue value):base(value)
    {
        if (value != null)
        {
            this.DomeType = value.DomeType;
            this.EarpieceType = value.EarpieceType;
            this.CanSupportTubeSizes = value.CanSupportTubeSizes;
            this.CanSupportDomes = value.CanSupportDomes;
            this.HookAttachment = value.HookAttachment;
            this.TubeAttachment = value.TubeAttachment;
            this.VentSupportType = value.VentSupportType;
            this.InsituDomeDescriptionId = value.InsituDomeDescriptionId;
            this.InsituDomeNameId = value.InsituDomeNameId;
            this.CanAffectTargets = value.CanAffectTargets;
            this.DomePicturePath = value.DomePicturePath;
            this.RatatoskInfoSpaceValue = value.RatatoskInfoSpaceValue;
            // Shares the same list instance, so changing the sizes through either object changes
            // both.
            this.SupportedDomeSizes = value.SupportedDomeSizes;
        }
    }
}
