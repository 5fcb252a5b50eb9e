/*
 * Defines the XML model of product feature data: a data version, features and feature values with
 * strings, UI categories and defaults, melody, button, range and EVFT variants, product properties
 * and per-program feature groups. XmlSerializer maps each property to an attribute or to a wrapped
 * list element, and XmlIgnore properties take no part in the XML. Derived feature classes override
 * list properties only to tell the serializer which concrete item type to create. Most
 * constructors pre-create lists, so objects read from XML get empty lists where an element is
 * omitted.
 */
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.DataAccessLayer.SPDDataModels
{
    /// <summary>
    /// The constructor defaults are kept when XML omits an attribute, so an element with no
    /// attributes reads as version 1.0, data version 1.
    /// </summary>
    [Serializable]
    public class SPDDataVersion
    {
        [XmlAttribute("MajorVersion")]
        public int MajorVersion { get; set; }

        [XmlAttribute("MinorVersion")]
        public int MinorVersion { get; set; }

        [XmlAttribute("DataVersion")]
        public int DataVersion { get; set; }

        public SPDDataVersion()
        {
            MajorVersion = 1;
            MinorVersion = 0;
            DataVersion = 1;
        }
    }

    /// <summary>
    /// The image name is stored in an attribute also called ImageResource. DefaultValues stays null
    /// unless the XML has a DefaultValues element or a caller sets it.
    /// </summary>
    [Serializable]
    public class ImageResource : FilterSerializable
    {
        [XmlAttribute("ImageResource")]
        public string Resource { get; set; }

        [XmlArray("DefaultValues")]
        [XmlArrayItem("DefaultValue")]
        public List<DefaultValue> DefaultValues { get; set; }
    }

    /// <summary>
    /// Overrides FeatureValues only to change the item type, so each FeatureValue element is read
    /// as a ProductEVFTFeatureValue and its ArrayIndex is kept. The list is still typed with the
    /// base class, so readers must cast.
    /// </summary>
    [Serializable]
    public class ProductEVFTFeature : ProductFeature
    {
        [XmlArray("FeatureValues")]
        [XmlArrayItem("FeatureValue", Type = typeof(ProductEVFTFeatureValue))]
        public override List<ProductFeatureValue> FeatureValues { get; set; }

        #region =============================== Constructor ===========================

        public ProductEVFTFeature()
        {
            FeatureValues = new List<ProductFeatureValue>();
            Strings = new List<StringId>();
            UICategories = new List<SPDUICategory>();
        }

        #endregion Constructor
    }

    [Serializable]
    public class ProductEVFTFeatureValue : ProductFeatureValue
    {
        /// <summary>
        /// Reads as 0 when the attribute is absent.
        /// </summary>
        [XmlAttribute("ArrayIndex")]
        public int ArrayIndex { get; set; }
    }

    /// <summary>
    /// General feature description: identity, data type, restriction and minimum major version as
    /// attributes, and strings, UI categories, values and defaults as wrapped lists. FeatureValues
    /// and DefaultValues are virtual so that subclasses can override them with their own item
    /// types.
    /// </summary>
    [Serializable]
    public class ProductFeature : FilterSerializable
    {
        #region =============================== Public Properties ======================

        [XmlAttribute("FeatureID")]
        public string FeatureID { get; set; }

        [XmlAttribute("RatatoskID")]
        public string RatatoskID { get; set; }

        /// <summary>
        /// Enum attributes are written and read by member name, so a value that names no member
        /// makes deserialisation fail.
        /// </summary>
        [XmlAttribute("DataType")]
        public FeatureDataType DataType { get; set; }

        [XmlAttribute("FeatureRestriction")]
        public FeatureRestrictionType FeatureRestriction { get; set; }

        [XmlAttribute("MinimumMajorVersion")]
        public int MinimumMajorVersion { get; set; }

        [XmlAttribute("FeatureType")]
        public FeatureTypes FeatureType { get; set; }

        [XmlArray("UICategories")]
        [XmlArrayItem("UICategory")]
        public List<SPDUICategory> UICategories { get; set; }

        [XmlArray("Strings")]
        [XmlArrayItem("String")]
        public List<StringId> Strings { get; set; }

        [XmlArray("FeatureValues")]
        [XmlArrayItem("FeatureValue")]
        public virtual List<ProductFeatureValue> FeatureValues { get; set; }

        [XmlArray("DefaultValues")]
        [XmlArrayItem("DefaultValue")]
        public virtual List<DefaultValue> DefaultValues { get; set; }

        /// <summary>
        /// Boolean attributes accept "true", "false", "1" or "0", and an absent attribute reads as
        /// false.
        /// </summary>
        [XmlAttribute("SupportsSurround")]
        public bool SupportsSurround { get; set; }

        [XmlAttribute("NeedsBinaural")]
        public bool NeedsBinaural { get; set; }

        [XmlAttribute("OffValue")]
        public string OffValue { get; set; }

        [XmlAttribute("RftRestricted")]
        public bool IsRftRestricted { get; set; }

        [XmlAttribute("IsMixInFeature")]
        public bool IsMixInFeature { get; set; }

        [XmlAttribute("NeedsGNRec")]
        public bool NeedsGNRec { get; set; }

        /// <summary>
        /// This and the next two XmlIgnore properties are never read from or written to XML and are
        /// set only in code.
        /// </summary>
        [XmlIgnore]
        public string FeatureStringId { get; set; }

        [XmlIgnore]
        public string FeatureToolTipId { get; set; }

        [XmlIgnore]
        public UICategories UICategory { get; set; }

        #endregion Public Properties

        #region =============================== Constructor ===========================

        /// <summary>
        /// Creates empty FeatureValues, Strings and UICategories lists so they are non-null when
        /// the XML lacks those elements. DefaultValues is not created here.
        /// </summary>
        public ProductFeature()
        {
            FeatureValues = new List<ProductFeatureValue>();
            Strings = new List<StringId>();
            UICategories = new List<SPDUICategory>();
        }

        #endregion Constructor
    }

    /// <summary>
    /// Groups per-product data in seven wrapped lists: handle, supported and general properties,
    /// plus melody, satisfy, button-event and range features.
    /// </summary>
    [Serializable]
    public class ProductFeatures
    {
        #region =============================== Public Properties ======================

        [XmlArray("HandleProperties")]
        [XmlArrayItem("HandleProperty")]
        public List<SPDProductHandleProperty> ProductHandleProperties { get; set; }

        [XmlArray("ProductSupportedProperties")]
        [XmlArrayItem("ProductProperty")]
        public List<SPDProductSupportedProperty> ProductSupportedProperties { get; set; }

        [XmlArray("ProductProperties")]
        [XmlArrayItem("ProductProperty")]
        public List<SPDProductProperty> ProductProperties { get; set; }

        [XmlArray("MelodyFeatures")]
        [XmlArrayItem("MelodyFeature")]
        public List<ProductMelodyFeature> MelodyFeatures { get; set; }

        [XmlArray("SatisfyFeatures")]
        [XmlArrayItem("SatisfyFeature")]
        public List<ProductFeature> SatisfyFeatures { get; set; }

        [XmlArray("ButtonEventFeatures")]
        [XmlArrayItem("ButtonEventFeature")]
        public List<ProductMultiButtonFeature> ButtonEventFeatures { get; set; }

        [XmlArray("RangeFeatures")]
        [XmlArrayItem("RangeFeature")]
        public List<ProductRangeFeature> RangeFeatures { get; set; }

        #endregion Public Properties

        #region =============================== Constructor ===========================

        /// <summary>
        /// All seven lists start empty, so a missing element in the XML leaves an empty list rather
        /// than null.
        /// </summary>
        public ProductFeatures()
        {
            MelodyFeatures = new List<ProductMelodyFeature>();
            SatisfyFeatures = new List<ProductFeature>();
            ButtonEventFeatures = new List<ProductMultiButtonFeature>();
            RangeFeatures = new List<ProductRangeFeature>();
            ProductSupportedProperties = new List<SPDProductSupportedProperty>();
            ProductProperties = new List<SPDProductProperty>();
            ProductHandleProperties = new List<SPDProductHandleProperty>();
        }

        #endregion Constructor
    }

    /// <summary>
    /// One value of a feature, with its own ID, strings, defaults, restriction and gain offsets.
    /// The gain offsets are read from an Offsets element holding SoundInputLevel items.
    /// </summary>
    [Serializable]
    public class ProductFeatureValue : FilterSerializable
    {
        #region =============================== Public Properties ======================

        [XmlAttribute("FeatureValueId")]
        public string FeatureValueId { get; set; }

        [XmlAttribute("RatatoskID")]
        public string RatatoskID { get; set; }

        [XmlAttribute("PicturePath")]
        public string PicturePath { get; set; }

        [XmlAttribute("NeedsBinaural")]
        public bool NeedsBinaural { get; set; }

        [XmlAttribute("NeedsMonaural")]
        public bool NeedsMonaural { get; set; }

        [XmlAttribute("NeedsMaRIE")]
        public bool NeedsMaRIE { get; set; }

        [XmlAttribute("NeedsGNRec")]
        public bool NeedsGNRec { get; set; }

        [XmlArray("Strings")]
        [XmlArrayItem("String")]
        public List<StringId> Strings { get; set; }

        [XmlArray("DefaultValues")]
        [XmlArrayItem("DefaultValue")]
        public virtual List<DefaultValue> DefaultValues { get; set; }

        [XmlAttribute("AlgoValue")]
        public int AlgoValue { get; set; }

        [XmlArray("Offsets")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevel> GainOffsets { get; set; }

        [XmlAttribute("FeatureValueRestriction")]
        public FeatureRestrictionType FeatureValueRestriction { get; set; }

        [XmlAttribute("MinimumMajorVersion")]
        public int MinimumMajorVersion { get; set; }

        /// <summary>
        /// Not part of the XML, and separate from the DefaultValues list above.
        /// </summary>
        [XmlIgnore]
        public int DefaultValue { get; set; }

        [XmlIgnore]
        public string FeatureValueStringId { get; set; }

        #endregion Public Properties

        #region =============================== Constructor ===========================

        /// <summary>
        /// The restriction starts at None, so an absent FeatureValueRestriction attribute reads as
        /// None. GainOffsets is not created here.
        /// </summary>
        public ProductFeatureValue()
        {
            FeatureValueRestriction = FeatureRestrictionType.None;
            Strings = new List<StringId>();
            DefaultValues = new List<DefaultValue>();
        }

        #endregion Constructor
    }

    /// <summary>
    /// DefaultValues is overridden so that each DefaultValue item is read as MelodyDefaultValue.
    /// The string DefaultValue property below is a separate attribute named DefaultFeatureValue.
    /// </summary>
    [Serializable]
    public class ProductMelodyFeature : ProductFeature
    {
        [XmlArray("DefaultValues")]
        [XmlArrayItem("DefaultValue", Type = typeof(MelodyDefaultValue))]
        public override List<DefaultValue> DefaultValues { get; set; }

        [XmlAttribute("Command")]
        public string Command { get; set; }

        [XmlAttribute("DBMax")]
        public int DBMax { get; set; }

        [XmlAttribute("DBMin")]
        public int DBMin { get; set; }

        [XmlAttribute("MelodyFeatureCategory")]
        public MelodyFeatureCategory MelodyCategory { get; set; }

        [XmlAttribute("DefaultFeatureValue")]
        public string DefaultValue { get; set; }

        #region =============================== Constructor ===========================

        /// <summary>
        /// The base constructor runs first and creates the lists. FeatureType is then preset to
        /// Melody, and a FeatureType attribute in the XML overwrites it.
        /// </summary>
        public ProductMelodyFeature()
        {
            FeatureType = FeatureTypes.Melody;
        }

        #endregion Constructor
    }

    /// <summary>
    /// ImageResources is a wrapped list of ImageResource elements, while ImageResource is a single
    /// attribute. The list is not created in any constructor.
    /// </summary>
    [Serializable]
    public class ProductMultiButtonFeature : ProductFeature
    {
        [XmlArray("ImageResources")]
        [XmlArrayItem("ImageResource")]
        public List<ImageResource> ImageResources { get; set; }

        [XmlAttribute("ImageResource")]
        public string ImageResource { get; set; }
    }

    /// <summary>
    /// Per-product settings keyed by ProductID, with XML names that differ from the property names:
    /// DeviceOptions maps to DeviceOption and FormFactorName maps to FormFactorFull. Only
    /// DeviceCalibrations is created in the constructor, so CDINames and ReceiverDetailsPosition
    /// stay null when their elements are absent.
    /// </summary>
    [Serializable]
    public class ProductProperty
    {
        #region =============================== Public Properties ======================

        [XmlAttribute("ProductID")]
        public string ProductID { get; set; }

        [XmlAttribute("DeviceOptions")]
        public int DeviceOption { get; set; }

        [XmlAttribute("FormFactorName")]
        public string FormFactorFull { get; set; }

        [XmlArray("CDIs")]
        [XmlArrayItem("CDI")]
        public List<string> CDINames { get; set; }

        [XmlElement(ElementName = "ReceiverDetailsPosition")]
        public ReceiverDetailsPosition ReceiverDetailsPosition { get; set; }

        [XmlArray("DeviceCalibrations")]
        [XmlArrayItem("DeviceCalibration")]
        public List<DeviceCalibration> DeviceCalibrations { get; set; }

        #endregion Public Properties

        #region =============================== Constructor ===========================

        public ProductProperty()
        {
            DeviceCalibrations = new List<DeviceCalibration>();
        }

        #endregion Constructor
    }

    /// <summary>
    /// The MinValue and MaxValue attributes map to Min and Max. Absent ints read as 0, so an
    /// element without these attributes gives range 0 to 0 with step 0.
    /// </summary>
    [Serializable]
    public class ProductRangeFeature : ProductFeature
    {
        #region =============================== Public Properties ======================

        [XmlAttribute("MinValue")]
        public int Min { get; set; }

        [XmlAttribute("MaxValue")]
        public int Max { get; set; }

        [XmlAttribute("CrosMinValue")]
        public int CrosMinValue { get; set; }

        [XmlAttribute("CrosMaxValue")]
        public int CrosMaxValue { get; set; }

        [XmlAttribute("StepSize")]
        public int StepSize { get; set; }

        #endregion Public Properties
    }

    /// <summary>
    /// DeviceConfig is read from the DeviceCalibrationSetup attribute, and the level list starts
    /// empty.
    /// </summary>
    public class ProductTargetOffsets : FilterSerializable
    {
        #region =============================== Public Properties ======================

        [XmlArray("SoundInputLevels")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevel> SoundInputLevels { get; set; }

        [XmlAttribute("DeviceCalibrationSetup")]
        public DeviceConfiguration DeviceConfig { get; set; }

        #endregion Public Properties

        #region =============================== Constructor ===========================

        public ProductTargetOffsets()
        {
            SoundInputLevels = new List<SoundInputLevel>();
        }

        #endregion Constructor
    }

    /// <summary>
    /// Per-program feature groups, each a wrapped list whose items are all named Feature;
    /// EVFTFeatures items are read as ProductEVFTFeature. There is no constructor, so each list is
    /// null when its element is missing.
    /// </summary>
    [Serializable]
    public class ProgramFeatures
    {
        #region =============================== Public Properties ======================

        [XmlArray("DirectionalFeatures")]
        [XmlArrayItem("Feature")]
        public List<ProductFeature> DirectionalFeatures { get; set; }

        [XmlArray("AudiologicalFeatures")]
        [XmlArrayItem("Feature")]
        public List<ProductFeature> AudiologicalFeatures { get; set; }

        [XmlArray("TinnitusFeatures")]
        [XmlArrayItem("Feature")]
        public List<ProductFeature> TinnitusFeatures { get; set; }

        [XmlArray("BalanceFeatures")]
        [XmlArrayItem("Feature")]
        public List<ProductFeature> BalanceFeatures { get; set; }

        [XmlArray("EVFTFeatures")]
        [XmlArrayItem("Feature")]
        public List<ProductEVFTFeature> EVFTFeatures { get; set; }

        [XmlArray("SynchronizationFeatures")]
        [XmlArrayItem("Feature")]
        public List<ProductFeature> SynchronizationFeatures { get; set; }

        [XmlArray("JALLERIXFeatures")]
        [XmlArrayItem("Feature")]
        public List<ProductFeature> JALLERIXFeatures { get; set; }

        #endregion Public Properties
    }

    /// <summary>
    /// An absent IsSupported attribute reads as false.
    /// </summary>
    [Serializable]
    public class SPDAccessory
    {
        [XmlAttribute("AccessoryType")]
        public FuseAccessoryType AccessoryType { get; set; }

        [XmlAttribute("IsSupported")]
        public bool IsSupported { get; set; }
    }
}
