/*
 * Maps the root Others element of a stored record: session-wide settings such as accessories,
 * fitting rules, in-situ and measurement data, receiver data and per-side lock and speech flags.
 * Members map to child elements or to attributes of the root, as each one's attribute marks;
 * absent ones keep CLR defaults (null, false, 0, or the enum's zero value). FittingData.FromXml
 * produces it when a FittingItem's kind is Other.
 */
using DRANOZA.Patients.Interfaces.Data.Serialization.ADL;
using DRANOZA.Patients.Interfaces.Data.Serialization.Common;
using DRANOZA.Patients.Interfaces.Data.Serialization.Others;
using DRANOZA.Patients.Interfaces.Data.Serialization.Product;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data
{
    [XmlRoot(ElementName = "Others")]
    public class OtherData : FittingData
    {
        [XmlElement(ElementName = "Accessories")]
        public Accessories Accessories { get; set; }
        [XmlElement(ElementName = "LeftDummyProgramData")]
        public DummyProgramData LeftDummyProgramData { get; set; }
        [XmlElement(ElementName = "RightDummyProgramData")]
        public DummyProgramData RightDummyProgramData { get; set; }
        [XmlElement(ElementName = "JALLERIXVersion")]
        public JALLERIXVersion JALLERIXVersion { get; set; }
        /// <summary>
        /// The XML element is FittingRule; the qualified name picks the Product serialization
        /// class. Not to be confused with the FittingRules element below, which is a different
        /// type.
        /// </summary>
        [XmlElement(ElementName = "FittingRule")]
        public Serialization.Product.FittingRules FittingRules { get; set; }
        /// <summary>
        /// XmlElement on a list means repeated InSituSettings elements directly under Others, with
        /// no wrapper; the same holds for ADLs.
        /// </summary>
        [XmlElement(ElementName = "InSituSettings")]
        public List<InsituSettings> InSituSettings { get; set; }
        [XmlElement(ElementName = "MeasurementData")]
        public MeasurementData MeasurementData { get; set; }
        [XmlElement(ElementName = "ADLs")]
        public List<ADLs> ADLs { get; set; }
        [XmlElement(ElementName = "CloudPatientData")]
        public CloudPatientData CloudData { get; set; }
        /// <summary>
        /// Nullable, so a missing element leaves null rather than DateTime.MinValue.
        /// </summary>
        [XmlElement(ElementName = "NextVisitDate")]
        public DateTime? NextVisitDate { get; set; }
        [XmlElement(ElementName = "FittingType")]
        public FittingTypes FittingType { get; set; }
        [XmlElement(ElementName = "RightCrosBiCrosMode")]
        public CrosBiCrosModes RightCrosBiCrosMode { get; set; }
        [XmlElement(ElementName = "LeftCrosBiCrosMode")]
        public CrosBiCrosModes LeftCrosBiCrosMode { get; set; }
        [XmlElement(ElementName = "RightIsSpeechInNoiseEnabled")]
        public bool RightIsSpeechInNoiseEnabled { get; set; }
        [XmlElement(ElementName = "LeftIsSpeechInNoiseEnabled")]
        public bool LeftIsSpeechInNoiseEnabled { get; set; }
        /// <summary>
        /// Enum-typed attributes such as this, StimulusType1 and CommunicationDeviceType must hold
        /// one of the enum's XML names, or deserialization throws.
        /// </summary>
        [XmlAttribute("CouplerConfig")]
        public CouplerTypes CouplerType { get; set; }
        [XmlElement("FittingRules")]
        public DataFittingRules FittingRulesData { get; set; }
        [XmlAttribute("StimulusType1")]
        public StimulusTypes StimulusType { get; set; }
        /// <summary>
        /// Audiograms are kept as unparsed element text.
        /// </summary>
        [XmlElement("AudiogramLeft")]
        public string AudiogramLeft { get; set; }
        [XmlElement("AudiogramRight")]
        public string AudiogramRight { get; set; }
        /// <summary>
        /// Signed byte: text outside -128 to 127 fails to parse.
        /// </summary>
        [XmlElement("LockCountRight")]
        public sbyte LockCountRight { get; set; }
        /// <summary>
        /// Unsigned: negative text fails to parse.
        /// </summary>
        [XmlElement("PinCodeTrialSavedDateRight")]
        public uint PinCodeTrialSavedDateRight { get; set; }

        [XmlElement("LockCountLeft")]
        public sbyte LockCountLeft { get; set; }
        [XmlElement("PinCodeTrialSavedDateLeft")]
        public uint PinCodeTrialSavedDateLeft { get; set; }

        [XmlElement(ElementName = "LeftReceiverData")]
        public DetectableReceiverData LeftReceiverData { get; set; }
        [XmlElement(ElementName = "RightReceiverData")]
        public DetectableReceiverData RightReceiverData { get; set; }

        [XmlAttribute("CommunicationDeviceType")]
        public CommunicationDeviceTypes CommunicationDeviceType { get; set; }

        /// <summary>
        /// Kept as raw text, unlike the bool flags around it, so any value passes through unparsed.
        /// </summary>
        [XmlAttribute("UseGainClamping")]
        public string UseGainClamping { get; set; }
        /// <summary>
        /// Short attribute: text must be an integer in -32768 to 32767.
        /// </summary>
        [XmlAttribute("BinauralCorrection")]
        public short BinauralCorrection { get; set; }

        [XmlAttribute("SessionNotes")]
        public string SessionNotes { get; set; }
        [XmlAttribute("SessionNotesSubject")]
        public string SessionNotesSubject { get; set; }

        /// <summary>
        /// Gets or sets the target percentage.
        /// </summary>
        [XmlAttribute("TargetPercentage")]
        public TargetPercentage TargetPercentageValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not UCL is used.
        /// </summary>
        /// <remarks>
        /// For fitting formulas that uses UCL this indicates whether it is used
        /// or not.
        /// </remarks>
        /// <value><c>true</c> if [use UCL]; otherwise, <c>false</c>.</value>
        [XmlAttribute("UseUCL")]
        public bool UseUCL { get; set; }

        /// <summary>
        /// Bool attributes accept true, false, 1 or 0.
        /// </summary>
        [XmlAttribute("UseBoneConduction")]
        public bool UseBoneConduction { get; set; }
        /// <summary>
        /// Gets or sets the client major version.
        /// </summary>
        [XmlAttribute("MajorVersion")]
        public double MajorVersion { get; set; }

        /// <summary>
        /// Gets or sets the client minor version.
        /// </summary>
        [XmlAttribute("MinorVersion")]
        public double MinorVersion { get; set; }

        [XmlAttribute("DoNotShowRECDSnackbar")]
        public bool DoNotShowRECDSnackbar { get; set; }
        /// <summary>
        /// Get-only, so XmlSerializer skips it even without XmlIgnore; it always reports Other.
        /// </summary>
        public override DataType DataType => DataType.Other;
    }
}
