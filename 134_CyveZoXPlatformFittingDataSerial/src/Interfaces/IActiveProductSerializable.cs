using System;
using System.Collections.Generic;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.Feature;
using CyveZo.XPlatform.FittingDataSerializable.Feature.Interfaces;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue.Interfaces;

namespace CyveZo.XPlatform.FittingDataSerializable.Interfaces
{
    /// <summary>
    /// A class that contains all the information pertaining to a product for connectivity purposes.
    /// </summary>
    public interface IActiveProductSerializable
    {
        /// <summary>
        /// A collection of programs that are restricted to fitting via accessories
        /// such as the remote microphone.
        /// </summary>
        public List<ProgramSerializable> AccessoryPrograms { get; set; }

        /// <summary>
        /// A collection of programs that can be fitted from the Drive UI.
        /// </summary>
        public List<ProgramSerializable> AvailablePrograms { get; set; }

        /// <summary>
        /// A string indicating the number of bands.
        /// Could be to indicate multiple aspects of the UI such as treble, bass, etc.
        /// </summary>
        public string BandsQuantityValue { get; set; }

        /// <summary>
        /// The BLE Device Identity as rendered by the Xamarin BLE plugin.
        /// </summary>
        public byte[] BleDeviceIdentity { get; set; }

        /// <summary>
        /// Used to deal with the Callano specific firmware fields for PB, VC, and audio levels.
        /// </summary>
        public string CallanoModifiedOwnId { get; set; }

        /// <summary>
        /// Callano pairing information held as a string, beside the other Callano specific
        /// firmware fields.
        /// </summary>
        public string CallanoPairingInfo { get; set; }

        /// <summary>
        /// Token used to authenticate the connection to the hearing device.
        /// </summary>
        public string ConnectionAuthenticationToken { get; set; }

        /// <summary>
        /// Name of the CDI currently in use for this product.
        /// </summary>
        public string CurrentCDIName { get; set; }

        /// <summary>
        /// All the configuration options that are passed through to the Connectivity SDK.
        /// </summary>
        public DeviceConfiguration CurrentConfig { get; set; }

        /// <summary>
        /// Device ID combined with a version, kept apart from the ID of the serialized product
        /// configuration.
        /// </summary>
        public string DeviceIDWithVersion { get; set; }

        /// <summary>
        /// The dome selected for this product, held as a general feature value rather than a vent
        /// or tube value.
        /// </summary>
        public FeatureValueSerializable DomeValue { get; set; }

        /// <summary>
        /// The name of the corresponding Connectivity SDK driver.
        /// </summary>
        public string Driver { get; set; }

        /// <summary>
        /// The side, left or right.
        /// </summary>
        public EarSide EarSide { get; set; }

        /// <summary>
        /// Features that indicate a setting for a feature within a firmware-bound fitting tool.
        /// </summary>
        public List<FeatureSerializable> Features { get; set; }

        /// <summary>
        /// Firmware version as a string, kept alongside the numeric MajorVersion and MinorVersion.
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Key for the current fitting session.
        /// </summary>
        public string FittingSessionKey { get; set; }

        /// <summary>
        /// The unique identifier of the serialized product configuration.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Feature values relevant for LED indication displays.
        /// </summary>
        public List<LedFeatureSerializable> LedFeatures { get; set; }

        /// <summary>
        /// A class holding the different light colors and patterns.
        /// Allows for sending messages to the device.
        /// </summary>
        public LedLightPattern LEDLightPattern { get; set; }

        /// <summary>
        /// Was the accelerometer option captured?
        /// </summary>
        public AccelerometerOptions AccelerometerOptions { get; set; }

        /// <summary>
        /// The handsfree option has been selected.
        /// </summary>
        public bool HandsFreeEnabled { get; set; }

        /// <summary>
        /// The BleAudio option has been selected.
        /// </summary>
        public bool BleAudioEnabled { get; set; }

        /// <summary>
        /// Is this is a flex device?
        /// </summary>
        public bool? IsFlexDevice { get; set; }

        /// <summary>
        /// The bimodal flex pairing option has been selected.
        /// </summary>
        public bool? BimodalPairingEnabled { get; set; }

        /// <summary>
        /// The version fo the firmware.
        /// </summary>
        public double MajorVersion { get; set; }

        /// <summary>
        /// The maximum gain for the device.
        /// </summary>
        public string MaxGainValue { get; set; }

        /// <summary>
        /// The maximum number of programs that can be activated on the device.
        /// </summary>
        public int MaximumPrograms { get; set; }

        /// <summary>
        /// The maximum number of output for the device.
        /// </summary>
        public string MaxOutputValue { get; set; }

        /// <summary>
        /// The revision of the firmware.
        /// </summary>
        public double MinorVersion { get; set; }

        /// <summary>
        /// The name of the hearing device.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Network address of this hearing device.
        /// </summary>
        public string NetworkAddress { get; set; }

        /// <summary>
        /// A generic options field to support various device unique options such as options for receiver-in-ear devices.
        /// </summary>
        public int Options { get; set; }

        /// <summary>
        /// Network address of the device at the other ear, for fittings that involve both sides.
        /// </summary>
        public string OtherNetworkAddress { get; set; }

        /// <summary>
        /// A field to indicate whether Push-Button Mode is allowed.
        /// </summary>
        public bool PBEnabled { get; set; }

        /// <summary>
        /// Private label setting as an integer.
        /// </summary>
        public int PrivateLabel { get; set; }

        /// <summary>
        /// DFS data kept raw as a string, unparsed by this contract.
        /// </summary>
        public string RawDFSData { get; set; }

        /// <summary>
        /// Direction for Satisfy adjustments; read together with the duration period, gain
        /// percentage and per-day count that follow.
        /// </summary>
        public SatisfyDirection SatisfyDirection { get; set; }

        /// <summary>
        /// Duration period for Satisfy adjustments.
        /// </summary>
        public short SatisfyDurationPeriod { get; set; }

        /// <summary>
        /// Gain percentage applied by Satisfy adjustments.
        /// </summary>
        public short SatisfyGainPercentage { get; set; }

        /// <summary>
        /// Number of Satisfy adjustments per day.
        /// </summary>
        public short SatisfyPerDay { get; set; }

        /// <summary>
        /// Serial number of the active product, which the UIC also uses with UICalibrationData to
        /// work out the calibration offset.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// The tube option chosen for this product, carrying its own ear side.
        /// </summary>
        public TubeFeatureValueSerializable TubeFeatureValue { get; set; }

        /// <summary>
        /// List of calibration data values for the UIC.
        /// These values (and the active product serial number) are sufficient for the UIC
        /// to calculate and display the offset from the nominal microphone calibration ratio.
        /// </summary>
        public List<CalibrationDataSerializable> UICalibrationData { get; set; }

        /// <summary>
        /// Indicates if Voice Capture is enabled for the current hearing device.
        /// </summary>
        public bool VCEnabled { get; set; }

        /// <summary>
        /// The vent option chosen for this product; its IsDefault flag marks the value used when no
        /// other vent value is allowed.
        /// </summary>
        public VentFeatureValueSerializable VentFeatureValue { get; set; }

        /// <summary>
        /// The date the warranty expires.
        /// </summary>
        public DateTime WarrantyEndDate { get; set; }
    }
}
