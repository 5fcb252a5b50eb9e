/*
 * Describes factory defaults as an XML-serializable tree: a FactoryDefaults root holds
 * instrument-wide features and a list of FactorySetting entries, each keyed by hardware attributes
 * such as battery, form factor, platform and microphone setup, and each carrying its own features
 * and FactoryProgram list. Features are id/value string pairs. Every class keeps a public
 * parameterless constructor, which XmlSerializer needs to create instances while reading. The
 * Equals overrides compare scalar attributes only, so the nested lists never take part in
 * equality.
 */
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse3.DomainSupport
{
    [Serializable]
    public class FactoryProgram
    {
        [XmlAttribute(nameof(GainType))]
        public CyveZo.XPlatform.Common.FactoryGainTypes GainType { get; set; }

        [XmlAttribute(nameof(InputMode))]
        public CyveZo.Fuse3.Shared.Common.FactorySettingsInputMode InputMode { get; set; }

        [XmlAttribute(nameof(MPOOffset))]
        public short MPOOffset { get; set; }

        [XmlArray(nameof(Features))]
        [XmlArrayItem("Feature")]
        public List<FactoryFeature> Features { get; set; } = null;

        [XmlAttribute(nameof(CustomGainOffset))]
        public short CustomGainOffset { get; set; }

        /// <summary>
        /// GainType defaults to CustomGain2 here; InputMode, MPOOffset and CustomGainOffset keep
        /// their type defaults.
        /// </summary>
        public FactoryProgram()
        {
            GainType = CyveZo.XPlatform.Common.FactoryGainTypes.CustomGain2;
        }

        /// <summary>
        /// offset is stored as MPOOffset; both offsets default to 0 when omitted.
        /// </summary>
        public FactoryProgram(CyveZo.XPlatform.Common.FactoryGainTypes gaintype, CyveZo.Fuse3.Shared.Common.FactorySettingsInputMode inputMode, short offset = 0, short customGainOffset = 0)
        {
            GainType = gaintype;
            InputMode = inputMode;
            MPOOffset = offset;
            CustomGainOffset = customGainOffset;
        }

        /// <summary>
        /// Features is not compared, so programs with the same gain type, input mode and offsets
        /// are equal whatever features they hold.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FactoryProgram eObj &&
                    eObj.GainType == GainType &&
                    eObj.InputMode == InputMode &&
                    eObj.MPOOffset == MPOOffset &&
                    eObj.CustomGainOffset == CustomGainOffset;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(GainType, InputMode, MPOOffset, CustomGainOffset);
        }
    }

    [Serializable]
    public class FactoryFeature
    {
        [XmlAttribute(nameof(FeatureId))]
        public string FeatureId { get; set; }

        /// <summary>
        /// Written to XML under the attribute name FeatureValue, matching the featureValue
        /// constructor parameter, so renaming this property leaves the XML format unchanged.
        /// </summary>
        [XmlAttribute("FeatureValue")]
        public string RatatoskId { get; set; }

        public FactoryFeature() { }

        public FactoryFeature(string featureId, string featureValue)
        {
            this.FeatureId = featureId;
            this.RatatoskId = featureValue;
        }
        public override bool Equals(object obj)
        {
            return obj is FactoryFeature eObj &&
                    eObj.FeatureId == FeatureId &&
                    eObj.RatatoskId == RatatoskId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(FeatureId, RatatoskId);
        }
    }

    [Serializable]
    public class FactorySetting
    {
        [XmlAttribute(nameof(BatteryType))]
        public BatterySize BatteryType { get; set; }

        [XmlAttribute("FormFactor")]
        public FormFactor FormFactorType { get; set; }

        [XmlAttribute(nameof(IsWireless))]
        public bool IsWireless { get; set; }

        [XmlAttribute("HardWarePlatform")]
        public HardwarePlatform HwPlatform { get; set; }

        [XmlAttribute("Configuration")]
        public DeviceConfiguration DeviceConfiguration { get; set; }

        [XmlAttribute(nameof(MicConfiguration))]
        public MicrophoneConfiguration MicConfiguration { get; set; }

        [XmlArray(nameof(Features))]
        [XmlArrayItem("Feature")]
        public List<FactoryFeature> Features { get; set; }

        [XmlArray("Programs")]
        [XmlArrayItem("Program")]
        public List<FactoryProgram> FactoryPrograms { get; set; }

        /// <summary>
        /// MicConfiguration starts as Dual and both lists start empty rather than null, so callers
        /// can add to them straight away.
        /// </summary>
        public FactorySetting()
        {
            MicConfiguration = MicrophoneConfiguration.Dual;
            FactoryPrograms = new List<FactoryProgram>();
            Features = new List<FactoryFeature>();
        }

        /// <summary>
        /// Equality and the hash use the same six hardware attributes; Features and FactoryPrograms
        /// are ignored, so two settings for the same hardware compare equal even with different
        /// programs.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FactorySetting eObj &&
                    eObj.BatteryType == BatteryType &&
                    eObj.FormFactorType == FormFactorType &&
                    eObj.IsWireless == IsWireless &&
                    eObj.HwPlatform == HwPlatform &&
                    eObj.DeviceConfiguration == DeviceConfiguration &&
                    eObj.MicConfiguration == MicConfiguration;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(BatteryType, FormFactorType, IsWireless, HwPlatform, DeviceConfiguration, MicConfiguration);
        }
    }

    [Serializable]
    public class FactoryDefaults
    {
        [XmlArray(nameof(InstrumentFeatures))]
        [XmlArrayItem("Feature")]
        public List<FactoryFeature> InstrumentFeatures { get; set; } = null;

        [XmlArray(nameof(FactorySettings))]
        [XmlArrayItem(nameof(FactorySetting))]
        public List<FactorySetting> FactorySettings { get; set; }

        public FactoryDefaults()
        {
            // These assignments run after the field initializer, so InstrumentFeatures ends up as
            // an empty list, not null.
            FactorySettings = new List<FactorySetting>();
            InstrumentFeatures = new List<FactoryFeature>();
        }
    }
}
