/*
 * Defines the broad session-level device handler: creating and clearing per-side instrument
 * sessions, fitting blocks, muting, serial, brand and date data, coupler and vent offset curves,
 * bimodal pairing, LED and accelerometer options, certificates, burning and flex price-point
 * checks. Most members take an EarSide; a few act on the whole session or convert audiograms
 * between XElement and string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    public interface IDeviceSession : IDeviceHandler
    {
        /// <summary>
        /// A settable function that maps device information to a name, so callers can replace how
        /// device names are produced.
        /// </summary>
        Func<IDeviceInformation, string> DeviceNameFunction { get; set; }
        /// <summary>
        /// Both the clear and the dispose flags default to true, so callers must pass false
        /// explicitly to opt out.
        /// </summary>
        Task CreateHearingInstrument(EarSide side, string deviceId, bool clearFittingSessionInstrument = true, bool disposeDeviceSessionInstrument = true);
        void CreateHearingInstrumentFromDetected(EarSide side, bool clearFittingSessionInstrument, bool disposeDeviceSessionInstrument = true);
        Task ClearHearingInstrument(EarSide side, bool clearDeviceInfo = false,  bool disposeDeviceSessionInstrument = true);
        /// <summary>
        /// createFittingBlock defaults to true and writeToFile to false, and the task yields the
        /// block as bytes.
        /// </summary>
        Task<byte[]> CreateFittingBlock(EarSide side, bool createFittingBlock = true, bool writeToFile = false);
        void SetFittingBlock(EarSide side, byte[] data);
        uint GetLastFittedId(EarSide side);
        void UpdateAnalogVCOsParams(EarSide side, bool enableAVC);
        void UpdateVCButtonThresoldOsParams(EarSide side);
        bool IsBLEDevice(EarSide side);
        void SetBLEDeviceBrandName(EarSide side, string brandName);
        bool GetMutedState(EarSide side);
        Task SetMutedStateAsync(EarSide side, bool mutedState, bool forceMute = false);
        string GetSerialNumber(EarSide side);
        string GetDeviceBrandCache(EarSide side);
        DateTimeOffset GetDateModified(EarSide side);
        /// <summary>
        /// throwOnZero defaults to true, so callers must opt out explicitly.
        /// </summary>
        void SetDateModified(EarSide side, DateTimeOffset date, bool throwOnZero = true);
        void ResetOtherNetworkAddress(EarSide side);
        void RemoveE2E();
        byte[] GetRawAdlData(EarSide side);
        Task ResetAdl(EarSide side, bool resetBassOnly);
        /// <summary>
        /// The optional brand defaults to null and the two short values default to 0, so only the
        /// side and device info are required.
        /// </summary>
        void UpdateMiniIdentificationDataOffline(EarSide side, IDeviceInformation deviceInfo, string brand = null, short options = 0, short privatelabel = 0);
        void UpdateDateModified(EarSide side, DateTimeOffset? timestampSave);
        DomainCurve GetVentOffsetCurve(EarSide side, string featureValueId);
        DomainCurve GetCouplerOffsetCurve(EarSide side, DeviceConfiguration configuration, CouplerTypes couplerType);
        DomainCurve GetCurrentConfigCouplerOffsetCurve(EarSide side, CouplerTypes couplerType);
        string SerializeAudiogram(XElement audiogram);
        XElement DeSerializeAudiogram(string audiogramString);
        Task<IEnumerable<Accessory>> GetAccessoryFromFittingBlock();
        Task RunSatisfyProgressCommand(EarSide side, bool reloadDataLogging, bool commitDataLogging);
        Task<object> RunSatisfyReloadCommandAsync(EarSide side);
        /// <summary>
        /// The firmware versions are exposed read-only and separately for the left and right
        /// devices.
        /// </summary>
        Version LeftDeviceVersion { get; }
        Version RightDeviceVersion { get; }
        DeviceConfigurationMap DeviceConfigurationMap { get; }
        Task SetDetectableReceiverData(EarSide side, ReceiverData receiverData);
        void SetMFI2SupportedOn(EarSide side, bool isHandsFreeSupported);
        void EnableBimodalPairing(EarSide side);
        void DisableBimodalPairing(EarSide side);
        void EnableBimodalPairingOnDevice(EarSide side);
        Boolean GetBimodalPairing(EarSide side);
        void SetLEDLightPatternOnDevice(EarSide side,Boolean ledPlayedEnabled, Boolean ledPlayedStatusEnabled);
        /// <summary>
        /// Results come back through the two out parameters rather than a return value, so both
        /// must be declared at the call site.
        /// </summary>
        void GetLEDLightPatternFromDevice(EarSide side, out Boolean ledPlayedEnabled, out Boolean ledPlayedStatusEnabled);
        void SetAccelerometerOptionsOnDevice(EarSide side, AccelerometerOptions accelerometerOptions);
        /// <summary>
        /// CallerMemberName makes caller default to the calling member's name when the argument is
        /// omitted, so callers normally pass only the side.
        /// </summary>
        void LogLastFittedID(EarSide side, [System.Runtime.CompilerServices.CallerMemberName] string caller = "");
        Task SetMutedStateAfterCalibrationAsync(EarSide side);
        void DisableE2EProperties(EarSide side);
        void EnableE2EMirrorServiceforCROS(EarSide side = EarSide.Both);
        /// <summary>
        /// The two Burn overloads differ only by the CancellationToken; both default to a full burn
        /// with zero options and customer code and no serial number.
        /// </summary>
        Task<bool> Burn(EarSide side, string deviceName, string serialNumber = null, short optionsForDevice = 0, short customerCode = 0, bool isFullBurn = true);
        Task<bool> Burn(EarSide side, string deviceName, System.Threading.CancellationToken token, string serialNumber = null, short optionsForDevice = 0, short customerCode = 0, bool isFullBurn = true);
        Task<bool> CheckRDCertificate(EarSide side);
        Task<bool> WriteRDCertificate(EarSide side, byte[] bytes);
        Boolean IsDooku1OrLater(EarSide side);
        Task UpdateSessionToCurrentMajorFWVersion(EarSide side,StringVersion desiredCDI);
        void DefeatureAutoPhone(EarSide side);
        void SetUseSpeechTargets(EarSide side, bool useSpeechTargets);
        double GetMinimumGainLimit(EarSide side);
        Task SetAcceptedDetectableReceiverData(EarSide side, ReceiverData receiverData);
        string[] GetStreamerDeviceNames(EarSide side) ;
        void WriteStreamerDeviceNames(EarSide side, string[] currenStreamerNames);
        bool IsFlexDevice(EarSide side);
        /// <summary>
        /// IsFlexDevice is overloaded to accept either a side or an IDeviceInformation value
        /// directly.
        /// </summary>
        bool IsFlexDevice(IDeviceInformation deviceInfo);
        bool IsAlternatePricePointFlexDevice(EarSide side);
        Task SetPricePointForFlexDevice(EarSide side, IDeviceInformation deviceInfo);
        bool IsPricePointMismatchForFlexDevice(EarSide side);
    }
}
