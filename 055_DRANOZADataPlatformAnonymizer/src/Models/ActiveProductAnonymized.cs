/*
 * Describes one hearing instrument with its configuration, programs and features, mapped to both
 * XML and JSON names, and hides five device identifiers behind salted hashes. Those five
 * properties store the lowercased raw value in a private field and hash it on every read, so any
 * serializer that reads the getters writes digests. Their setters, which XmlSerializer and
 * Json.NET call on deserialization, receive raw text. All other properties are passed through as
 * set.
 */
using Newtonsoft.Json;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable;
using CyveZo.XPlatform.FittingDataSerializable.Feature;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue;
using CyveZo.XPlatform.FittingDataSerializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRANOZA.DataPlatform.Anonymizer.Models {
    [Serializable()]
    [XmlRoot("ActiveProduct")]
    public class ActiveProductAnonymized : IActiveProductSerializable {
        /// <summary>
        /// These fields start as empty strings rather than null, so reading a hashed property that
        /// was never set returns an empty string, which GetSha256Hash passes through unchanged.
        /// </summary>
        private string _serialNumber = "";
        private string _networkAddress = "";
        private string _otherNetworkAddress = "";
        private string _gattLeaOtherID = "";
        private string _gattLeaOWNID = "";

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
        /// The customer code.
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

        /// <summary>
        /// Lowercased on set, so "AB12" and "ab12" give the same digest; a null assignment is
        /// ignored and leaves the previous value. Setting an already hashed value stores its
        /// lowercase form, and the next read hashes that again.
        /// </summary>
        [XmlAttribute("SerialNumber")]
        [JsonProperty("SerialNumber")]
        public string SerialNumber {
            get {
                return HashUtil.GetSha256Hash(_serialNumber, Constants.SerialNumberSalt);
            }
            set {
                if (value != null) {
                    _serialNumber = value.ToLowerInvariant();
                }
            }
        }

        [XmlAttribute("WarrantyEndDate")]
        [JsonProperty("WarrantyEndDate")]
        public DateTime WarrantyEndDate { get; set; }

        /// <summary>
        /// Same rule as SerialNumber but with NetworkAddressSalt. OtherNetworkAddress below uses
        /// its own salt, so one address stored in both gives two different digests.
        /// </summary>
        [XmlAttribute("NetworkAddress")]
        [JsonProperty("NetworkAddress")]
        public string NetworkAddress {
            get {
                return HashUtil.GetSha256Hash(_networkAddress, Constants.NetworkAddressSalt);
            }
            set {
                if (value != null) {
                    _networkAddress = value.ToLowerInvariant();
                }
            }
        }

        [XmlAttribute("OtherNetworkAddress")]
        [JsonProperty("OtherNetworkAddress")]
        public string OtherNetworkAddress {
            get {
                return HashUtil.GetSha256Hash(_otherNetworkAddress, Constants.OtherNetworkAddressSalt);
            }
            set {
                if (value != null) {
                    _otherNetworkAddress = value.ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// Raw bytes, not hashed; as an XML attribute, XmlSerializer writes a byte array as base64
        /// text.
        /// </summary>
        [XmlAttribute("BleDeviceIdentity")]
        [JsonProperty("BleDeviceIdentity")]
        public byte[] BleDeviceIdentity { get; set; }

        [XmlAttribute("RawDFSData")]
        [JsonProperty("RawDFSData")]
        public string RawDFSData { get; set; }

        /// <summary>
        /// The maximum number of programs that can be stored 
        /// in the device.
        /// </summary>
        [XmlAttribute("MaximumPrograms")]
        [JsonProperty("MaximumPrograms")]
        public int MaximumPrograms { get; set; }

        /// <summary>
        /// These list properties carry no JsonProperty, so Json.NET names them by their C# names
        /// (AvailablePrograms, UICalibrationData) while XML uses Programs and CalibrationData.
        /// Renaming a property here therefore changes the JSON field.
        /// </summary>
        [XmlArray("Programs")]
        [XmlArrayItem("Program")]
        public List<ProgramSerializable> AvailablePrograms { get; set; }
        
        [XmlArray("AccessoryPrograms")]
        [XmlArrayItem("Program")]
        public List<ProgramSerializable> AccessoryPrograms { get; set; }

        [XmlArray("HIFeatures")]
        [XmlArrayItem("Feature")]
        public List<FeatureSerializable> Features { get; set; }

        [XmlArray("LedFeatures")]
        [XmlArrayItem("Feature")]
        public List<LedFeatureSerializable> LedFeatures { get; set; }

        [XmlArray("CalibrationData")]
        [XmlArrayItem("Data")]
        public List<CalibrationDataSerializable> UICalibrationData { get; set; }

        /// <summary>
        /// VCEnabled and PBEnabled are not nullable, so they read false when the attribute is
        /// absent.
        /// </summary>
        [XmlAttribute("VCEnabled")]
        [JsonProperty("VCEnabled")]
        public bool VCEnabled { get; set; }

        [XmlAttribute("PBEnabled")]
        [JsonProperty("PBEnabled")]
        public bool PBEnabled { get; set; }

        /// <summary>
        /// FittingSessionKey, DeviceIDWithVersion and ConnectionAuthenticationToken are plain
        /// auto-properties and are written out as set, unlike the hashed identifiers.
        /// </summary>
        [XmlAttribute("FittingSessionKey")]
        [JsonProperty("FittingSessionKey")]
        public string FittingSessionKey { get; set; }
        
        /// <summary>
        /// The C# name differs from the serialized name DeviceId. Changing the attribute arguments,
        /// not the property name, is what changes the XML and JSON.
        /// </summary>
        [XmlAttribute("DeviceId")]
        [JsonProperty("DeviceId")]
        public string DeviceIDWithVersion { get; set; }

        [XmlAttribute("ConnectionAuthenticationToken")]
        [JsonProperty("ConnectionAuthenticationToken")]
        public string ConnectionAuthenticationToken { get; set; }

        /// <summary>
        /// Short values: deserialization fails if an attribute holds a number outside the short
        /// range.
        /// </summary>
        [XmlAttribute("SatisfyPerDay")]
        [JsonProperty("SatisfyPerDay")]
        public short SatisfyPerDay { get; set; }

        [XmlAttribute("SatisfyGainPercentage")]
        [JsonProperty("SatisfyGainPercentage")]
        public short SatisfyGainPercentage { get; set; }

        [XmlAttribute("SatisfyDirection")]
        [JsonProperty("SatisfyDirection")]
        public SatisfyDirection SatisfyDirection { get; set; }

        [XmlAttribute("SatisfyDurationPeriod")]
        [JsonProperty("SatisfyDurationPeriod")]
        public short SatisfyDurationPeriod { get; set; }

        /// <summary>
        /// These three map to XML child elements rather than attributes, so they can hold complex
        /// feature-value objects.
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
        /// Serialized as GattLeaOtherID even though the C# name differs; it follows the
        /// SerialNumber rule with GattLeaOtherIdSalt.
        /// </summary>
        [XmlAttribute("GattLeaOtherID")]
        [JsonProperty("GattLeaOtherID")]
        public string CallanoPairingInfo {
            get {
                return HashUtil.GetSha256Hash(_gattLeaOtherID, Constants.GattLeaOtherIdSalt);
            }
            set {
                if (value != null) {
                    _gattLeaOtherID = value.ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// Same get/set rule as CallanoPairingInfo, with its own salt.
        /// </summary>
        [XmlAttribute("GattLeaOWNID")]
        [JsonProperty("GattLeaOWNID")]
        public string CallanoModifiedOwnId {
            get {
                return HashUtil.GetSha256Hash(_gattLeaOWNID, Constants.GattLeaOWNIdSalt);
            }
            set {
                if (value != null) {
                    _gattLeaOWNID = value.ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// CurrentCDIName, FirmwareVersion and the three Current...Value strings below are XML
        /// elements, so their text sits in a child element rather than an attribute.
        /// </summary>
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
        public bool HandsFreeEnabled { get; set; }

        [XmlAttribute("BleAudioEnabled")]
        [JsonProperty("BleAudioEnabled")]
        public bool BleAudioEnabled { get; set; }
        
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

        /// <summary>
        /// Nullable, so an absent element deserializes to null rather than false.
        /// </summary>
        [XmlElement("BimodalPairingEnabled")]
        [JsonProperty("BimodalPairingEnabled")]
        public bool? BimodalPairingEnabled { get; set; }

        [XmlAttribute("IsFlexDevice")]
        [JsonProperty("IsFlexDevice")]
        public bool? IsFlexDevice { get; set; }
    }
}
