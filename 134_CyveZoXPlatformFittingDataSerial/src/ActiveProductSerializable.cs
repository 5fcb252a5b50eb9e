/*
 * Defines a data contract for one product, with its programs, features and calibration data,
 * shaped for both XmlSerializer and Newtonsoft.Json. It has no logic: each property is a get/set
 * slot, and its attributes fix its XML form (attribute, child element or wrapped array) and, for
 * the scalar ones, its JSON name. The nested program, feature, feature-value and calibration types
 * carry their own mappings, so the XML tree below the ActiveProduct root follows them. Several
 * properties are stored under names that differ from their C# names, so changing a name string
 * stops existing data from reading back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.Feature;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue;
using CyveZo.XPlatform.FittingDataSerializable.Interfaces;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.FittingDataSerializable
{
    /// <summary>
    /// XmlRoot sets the document element to ActiveProduct when this type is the root given to
    /// XmlSerializer; without it the element would take the class name.
    /// </summary>
    [XmlRoot("ActiveProduct")]
    [Serializable]
    public class ActiveProductSerializable : IActiveProductSerializable
    {
        #region Hardware Properties
        [XmlAttribute("EarSide")]
        [JsonProperty("EarSide")]
        public EarSide EarSide { get; set; }


        [XmlAttribute("MajorVersion")]
        [JsonProperty("MajorVersion")]
        public double MajorVersion { get; set; }

        [XmlAttribute("MinorVersion")]
        [JsonProperty("MinorVersion")]
        public double MinorVersion { get; set; }

        [XmlAttribute("ID")]
        [JsonProperty("ID")]
        public string ID { get; set; }

        /// <summary>
        /// Stored as CustomerCode in both XML and JSON although the property is PrivateLabel, so
        /// readers of stored data must look for the stored name.
        /// </summary>
        [XmlAttribute("CustomerCode")]
        [JsonProperty("CustomerCode")]
        public int PrivateLabel { get; set; }

        [XmlAttribute("Name")]
        [JsonProperty("Name")]
        public string Name { get; set; }

        [XmlAttribute("CurrentConfig")]
        [JsonProperty("CurrentConfig")]
        public DeviceConfiguration CurrentConfig { get; set; }

        [XmlAttribute("Driver")]
        [JsonProperty("Driver")]
        public string Driver { get; set; }

        [XmlAttribute("SerialNumber")]
        [JsonProperty("SerialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// XmlSerializer writes a DateTime attribute in xs:dateTime form; if the attribute is
        /// absent on read, the value stays DateTime.MinValue.
        /// </summary>
        [XmlAttribute("WarrantyEndDate")]
        [JsonProperty("WarrantyEndDate")]	
        public DateTime WarrantyEndDate { get; set; }

        [XmlAttribute("NetworkAddress")]  
        [JsonProperty("NetworkAddress")]
        public string NetworkAddress { get; set; }

        [XmlAttribute("OtherNetworkAddress")]
        [JsonProperty("OtherNetworkAddress")]
        public string OtherNetworkAddress { get; set; }

        /// <summary>
        /// As an XML attribute a byte array is written as base64 text, and Newtonsoft also writes
        /// byte arrays as base64 strings, so both formats hold the same text.
        /// </summary>
        [XmlAttribute("BleDeviceIdentity")]
        [JsonProperty("BleDeviceIdentity")]
        public byte[] BleDeviceIdentity { get; set; }

        [XmlAttribute("RawDFSData")]
        [JsonProperty("RawDFSData")]
        public string RawDFSData { get; set; }

        [XmlAttribute("MaximumPrograms")]
        [JsonProperty("MaximumPrograms")]
        public int MaximumPrograms { get; set; }

        #endregion

        #region Properties
        private List<ProgramSerializable> _availablePrograms;
        /// <summary>
        /// Wrapped in a Programs element with one Program child per item. This list and the others
        /// below have no JsonProperty, so JSON uses the C# name AvailablePrograms. If the Programs
        /// element is missing on read, the list stays null, so callers must check it before
        /// iterating.
        /// </summary>
        [XmlArray("Programs")]
        [XmlArrayItem("Program")]
        public List<ProgramSerializable> AvailablePrograms
        {
            get { return _availablePrograms; }
            set { _availablePrograms = value; }
        }

        private List<ProgramSerializable> _accessoryPrograms;
        /// <summary>
        /// Uses the same Program item name as AvailablePrograms; only the AccessoryPrograms wrapper
        /// keeps the two lists apart on read.
        /// </summary>
        [XmlArray("AccessoryPrograms")]
        [XmlArrayItem("Program")]
        public List<ProgramSerializable> AccessoryPrograms
        {
            get { return _accessoryPrograms; }
            set { _accessoryPrograms = value; }
        }
        
        /// <summary>
        /// Stored under HIFeatures; items whose runtime type is one of the subclasses named in
        /// FeatureSerializable's XmlInclude are written with an xsi:type and read back as that
        /// subclass.
        /// </summary>
        [XmlArray("HIFeatures")]
        [XmlArrayItem("Feature")]
        public List<FeatureSerializable> Features { get; set; }

        [XmlArray("LedFeatures")]
        [XmlArrayItem("Feature")]
        public List<LedFeatureSerializable> LedFeatures { get; set; }

        /// <summary>
        /// Each item becomes a Data element whose Index attribute and text content come from
        /// CalibrationDataSerializable.
        /// </summary>
        [XmlArray("CalibrationData")]
        [XmlArrayItem("Data")]
        public List<CalibrationDataSerializable> UICalibrationData { get; set; }
        #endregion

        #region Parsed Properties

        /// <summary>
        /// The initializer gives false when the attribute is absent on read; without a DefaultValue
        /// the attribute is always written.
        /// </summary>
        [XmlAttribute("VCEnabled")]
        [JsonProperty("VCEnabled")]
        public bool VCEnabled { get; set; } = false;

        [XmlAttribute("PBEnabled")]
        [JsonProperty("PBEnabled")]
        public bool PBEnabled { get; set; } = false;

        [XmlAttribute("FittingSessionKey")]
        [JsonProperty("FittingSessionKey")]
        public string FittingSessionKey { get; set; }

        /// <summary>
        /// The C# name is DeviceIDWithVersion, but it is stored as DeviceId in both formats.
        /// </summary>
        [XmlAttribute("DeviceId")]
        [JsonProperty("DeviceId")]
        public string DeviceIDWithVersion { get; set; }

        [XmlAttribute("ConnectionAuthenticationToken")]
        [JsonProperty("ConnectionAuthenticationToken")]
        public string ConnectionAuthenticationToken { get; set; }

        [XmlAttribute("SatisfyPerDay")]
        [JsonProperty("SatisfyPerDay")]
        public short SatisfyPerDay { get; set; }

        [XmlAttribute("SatisfyGainPercentage")]
        [JsonProperty("SatisfyGainPercentage")]
        public short SatisfyGainPercentage { get; set; }

        /// <summary>
        /// XML writes an enum attribute as the member name, while default Newtonsoft settings write
        /// the numeric value, so the two formats differ for every enum property here.
        /// </summary>
        [XmlAttribute("SatisfyDirection")]
        [JsonProperty("SatisfyDirection")]
        public SatisfyDirection SatisfyDirection { get; set; }

        [XmlAttribute("SatisfyDurationPeriod")]
        [JsonProperty("SatisfyDurationPeriod")]
        public short SatisfyDurationPeriod { get; set; }


        /// <summary>
        /// Object values are child elements holding their own attributes and nested lists; a null
        /// value leaves the element out.
        /// </summary>
        [XmlElement("CurrentVentFeatureValue")]
        [JsonProperty("CurrentVentFeatureValue")]
        public VentFeatureValueSerializable VentFeatureValue { get; set; }

        [XmlElement("CurrentDomeFeatureValue")]
        [JsonProperty("CurrentDomeFeatureValue")]
        public FeatureValueSerializable DomeValue { get; set; }

        [XmlElement("CurrentTubeFeatureValue")]
        [JsonProperty("CurrentTubeFeatureValue")]
        public TubeFeatureValueSerializable TubeFeatureValue { get; set; }

        /// <summary>
        /// Stored as GattLeaOtherID, and the next property as GattLeaOWNID, so neither matches its
        /// C# name.
        /// </summary>
        [XmlAttribute("GattLeaOtherID")]
        [JsonProperty("GattLeaOtherID")]
        public string CallanoPairingInfo { get; set; }

        [XmlAttribute("GattLeaOWNID")]
        [JsonProperty("GattLeaOWNID")]
        public string CallanoModifiedOwnId { get; set; }

        [XmlElement("CurrentCDI")]
        [JsonProperty("CurrentCDI")]
        public string CurrentCDIName { get; set; }

        [XmlElement("FirmwareVersion")]
        [JsonProperty("FirmwareVersion")]
        public string FirmwareVersion { get; set; }

        [XmlAttribute("LEDLightPattern")]
        [JsonProperty("LEDLightPattern")]
        public LedLightPattern LEDLightPattern { get; set; }

        [XmlAttribute("AccelerometerOptions")]
        [JsonProperty("AccelerometerOptions")]
        public AccelerometerOptions AccelerometerOptions { get; set; }

        [XmlAttribute("HandsFreeEnabled")]
        [JsonProperty("HandsFreeEnabled")]
        public bool HandsFreeEnabled { get; set; } = false;

        [XmlAttribute("BleAudioEnabled")]
        [JsonProperty("BleAudioEnabled")]
        public bool BleAudioEnabled { get; set; } = false;

        /// <summary>
        /// A nullable bool, stored as an element for the reason given on IsFlexDevice below; null
        /// stays distinct from false.
        /// </summary>
        [XmlElement("BimodalPairingEnabled")]
        [JsonProperty("BimodalPairingEnabled")]
        public bool? BimodalPairingEnabled { get; set; }

        /// <summary>
        /// An element, because a nullable bool marked XmlAttribute makes XmlSerializer throw when
        /// it builds the serializer for this type.
        /// </summary>
        [XmlElement("IsFlexDevice")]
        [JsonProperty("IsFlexDevice")]
        public bool? IsFlexDevice { get; set; } = null;

        /// <summary>
        /// These three values are kept as strings, so their text is stored as written and any
        /// parsing is left to the reader.
        /// </summary>
        [XmlElement("CurrentBandsQuantityValue")]
        [JsonProperty("CurrentBandsQuantityValue")]
        public string BandsQuantityValue { get; set; }
        [XmlElement("CurrentMaxGainValue")]
        [JsonProperty("CurrentMaxGainValue")]
        public string MaxGainValue { get; set; }
        [XmlElement("CurrentMaxOutputValue")]
        [JsonProperty("CurrentMaxOutputValue")]
        public string MaxOutputValue { get; set; }

        [XmlAttribute("Options")]
        [JsonProperty("Options")]
        public int Options { get; set; }

        #endregion
    }
}
