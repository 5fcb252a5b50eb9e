using System;
using CyveZo.Fuse3.Shared.Common;

using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse2.RemoteFineTuning.Models
{
    /// <summary>
    /// Remote Fine-Tuning hearing instrument model
    /// </summary>
    public class RemoteFineTuningHIModel : FittingSessionToken
    {
        /// <summary>
        /// This is hearing instrument IP address
        /// </summary>
        public string? NetworkAddress { get; set; }

        /// <summary>
        /// This is other HI IP address
        /// </summary>
        public string? OtherNetwworkAddress { get; set; }

        /// <summary>
        /// Checks if HI is RFT enabled
        /// </summary>
        public bool IsRFTEnabled { get; set; }

        /// <summary>
        /// Checks if HI is RFU enabled
        /// </summary>
        public bool IsRFUEnabled { get; set; }

        /// <summary>
        /// Checks if HI is First-Fit
        /// </summary>
        public bool IsFirstFit { get; set; }

        /// <summary>
        /// Checks if HI is Pre-Fit
        /// </summary>
        public bool IsPreFitted { get; set; }

        /// <summary>
        /// HI serial number
        /// </summary>
        public string? SerialNumber { get; set; }

        /// <summary>
        /// Device name
        /// </summary>
        public string? DeviceName { get; set; }

        /// <summary>
        /// Blob for Fit Settings
        /// </summary>
        public string? FitSettings { get; set; }
		public DeviceConfiguration? PowerLevel { get; set; }
        /// <summary>
        /// Firmware version
        /// </summary>
        public string? FirmwareVersion { get; set; }

        /// <summary>
        /// CDI version
        /// </summary>
        public string? CDIVersion { get; set; }

        /// <summary>
        /// FDI version
        /// </summary>
        public string? FDIVersion { get; set; }

        /// <summary>
        /// Firmware Update Data
        /// </summary>
        public FirmwareUpdateData? FirmwareUpdateData { get; set; }

        /// <summary>
        /// Telekey Receiver Serial number. Applicable only for Telekey.
        /// </summary>
        public string? ReceiverSerialNumber { get; set; }

		/// <summary>
		/// Defaults to Undefined so that an instance built without receiver details has a defined value.
		/// </summary>
		public ReceiverType ReceiverType { get; set; } = ReceiverType.Undefined;

        public DeviceFittingMode DeviceFittingMode { get; set; }

        public RemoteFineTuningHIModel() { }

        /// <summary>
        /// This copies only the token fields listed below. Every other property keeps its default.
        /// </summary>
        public RemoteFineTuningHIModel(FittingSessionToken? token) : this()
        {
            // A null token is rejected here rather than producing a half-populated model.
            if (token == null)
                throw new ArgumentNullException(nameof(token), $"{nameof(RemoteFineTuningHIModel)} constructor: FittingSessionToken parameter is null");

            HIUniqueID = token.HIUniqueID;
            BlueToothAddress = token.BlueToothAddress;
            TokenBaseKey = token.TokenBaseKey;
            AesBaseKeyVersion = token.AesBaseKeyVersion;
            FittingIndex = token.FittingIndex;
            FittingType = token.FittingType;
            SharedIndex = token.SharedIndex;
            Side = token.Side;
        }
    }
}
