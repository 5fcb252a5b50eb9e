/*
 * Maps the ActiveProduct root element, the current layout of a stored left or right fitting:
 * programs, accessory programs, HIFeatures, calibration data and device attributes. FittingItem
 * tries this type first for both fitting kinds, and the ear side comes from the EarSide attribute
 * rather than from the item. CalibrationData and CalibrationDataItem hold the calibration entries
 * as indexed text.
 */
using CyveZo.XPlatform.Common;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Product
{
    [XmlRoot(ElementName = "ActiveProduct")]
    public class FittedProductData : FittingData
    {
        [XmlIgnore]
        public override DataType DataType => Side == null || (EarSide)Enum.Parse(typeof(EarSide), Side) != EarSide.Left ? DataType.RightFitting : DataType.LeftFitting;

        [XmlElement(ElementName = "Programs")]
        public Programs Programs { get; set; }
        /// <summary>
        /// Same Programs type as Programs, read from the AccessoryPrograms element instead.
        /// </summary>
        [XmlElement(ElementName = "AccessoryPrograms")]
        public Programs AccessoryPrograms { get; set; }
        [XmlAttribute(AttributeName = "EarSide")]
        public string Side { get; set; }
        [XmlAttribute(AttributeName = "MajorVersion")]
        public int MajorVersion { get; set; }
        [XmlAttribute(AttributeName = "MinorVersion")]
        public int MinorVersion { get; set; }
        [XmlAttribute(AttributeName = "CustomerCode")]
        public int CustomerCode { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "CurrentConfig")]
        public string CurrentConfig { get; set; }
        /// <summary>
        /// Kept as text here, whereas LegacyFittedProduct parses its WarrantyEndDate as DateTime.
        /// </summary>
        [XmlAttribute(AttributeName = "WarrantyEndDate")]
        public string WarrantyEndDate { get; set; }
        /// <summary>
        /// Int here but string in LegacyFittedProduct; non-integer text makes Deserialize throw,
        /// which the legacy fallback in FittingItem does not catch.
        /// </summary>
        [XmlAttribute(AttributeName = "NetworkAddress")]
        public int NetworkAddress { get; set; }
        [XmlAttribute(AttributeName = "OtherNetworkAddress")]
        public int OtherNetworkAddress { get; set; }
        [XmlAttribute(AttributeName = "BleDeviceIdentity")]
        public string BleDeviceIdentity { get; set; }
        [XmlAttribute(AttributeName = "RawDFSData")]
        public string RawDFSData { get; set; }
        [XmlAttribute(AttributeName = "MaximumPrograms")]
        public int MaximumPrograms { get; set; }
        [XmlAttribute(AttributeName = "VCEnabled")]
        public bool VCEnabled { get; set; }
        [XmlAttribute(AttributeName = "PBEnabled")]
        public bool PBEnabled { get; set; }
        [XmlElement(ElementName = "HIFeatures")]
        public HIFeatures HIFeatures { get; set; }
        [XmlAttribute(AttributeName = "FittingSessionKey")]
        public string FittingSessionKey { get; set; }
        [XmlAttribute(AttributeName = "DeviceId")]
        public string DeviceId { get; set; }
        [XmlAttribute(AttributeName = "ConnectionAuthenticationToken")]
        public string ConnectionAuthenticationToken { get; set; }
        [XmlElement(ElementName = "CalibrationData")]
        public CalibrationData CalibrationData { get; set; }
        [XmlAttribute(AttributeName = "SatisfyPerDay")]
        public int SatisfyPerDay { get; set; }
        [XmlAttribute(AttributeName = "SatisfyGainPercentage")]
        public int SatisfyGainPercentage { get; set; }
        [XmlAttribute(AttributeName = "SatisfyDirection")]
        public string SatisfyDirection { get; set; }
        [XmlAttribute(AttributeName = "SatisfyDurationPeriod")]
        public int SatisfyDurationPeriod { get; set; }
        [XmlElement(ElementName = "CurrentVentFeatureValue")]
        public VentFeatureValueData CurrentVentFeatureValue { get; set; }
        /// <summary>
        /// CurrentCDI and FirmwareVersion are child elements read as plain text.
        /// </summary>
        [XmlElement(ElementName = "CurrentCDI")]
        public string CurrentCDI { get; set; }
        [XmlAttribute(AttributeName = "LEDLightPattern")]
        public string LEDLightPattern { get; set; }
        [XmlAttribute(AttributeName = "AccelerometerOptions")]
        public string AccelerometerOptions { get; set; }
        [XmlElement(ElementName = "FirmwareVersion")]
        public string FirmwareVersion { get; set; }
        [XmlAttribute(AttributeName = "StreamerNames")]
        public string StreamerNames { get; set; }
        [XmlAttribute(AttributeName = "HandsFreeEnabled")]
        public bool HandsFreeEnabled { get; set; }
        [XmlAttribute(AttributeName = "Options")]
        public int Options { get; set; }
    }
    [XmlRoot(ElementName = "CalibrationData")]
    public class CalibrationData
    {
        /// <summary>
        /// Repeated Data elements directly under CalibrationData, one entry each.
        /// </summary>
        [XmlElement(ElementName = "Data")]
        public List<CalibrationDataItem> Data { get; set; }
    }

    [XmlRoot(ElementName = "Data")]
    public class CalibrationDataItem
    {
        /// <summary>
        /// Index is an int attribute; a non-integer value makes deserialization throw.
        /// </summary>
        [XmlAttribute(AttributeName = "Index")]
        public int Index { get; set; }
        /// <summary>
        /// With no attribute, XmlSerializer maps Text to a child element named Text, not to the
        /// inner text of the Data element.
        /// </summary>
        public string Text { get; set; }
    }
}
