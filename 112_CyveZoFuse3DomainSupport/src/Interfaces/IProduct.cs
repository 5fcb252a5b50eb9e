using System;
using System.Collections.Generic;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IProduct : ISimpleProduct
    {
        DeviceConfiguration CurrentDeviceConfig { get; set; }

        ProductSelectionDisplayMode DisplayMode { get; set; }

        string AlgoPackageName { get; set; }

        AlgoPackage AlgoPackage { get; set; }

        bool IsExtendedBandwidthDefeatured { get; }

        bool HasFrequencySet(FrequencySet frequencySet);

        GainHandleOptions GainHandleMax { get; set; }

        GainHandleOptions GainHandleMid { get; set; }

        GainHandleOptions GainHandleMin { get; set; }

        bool IsTSGSupported { get; set; }

        bool IsTSGNatualSoundsSupported { get; set; }

        bool IsCrosBiCrosSupported { get; set; }

        bool IsCrosTxSupported { get; set; }

        bool IsPushToSelectSupported { get; }

        bool IsDetectableReceiverSupported { get; }

        bool IsMFISupported { get; set; }

        bool IsMixInStreamingSupported { get; set; }

        bool IsWireless { get; set; }

        List<FuseAccessory> SupportedAccessories { get; }

        StringVersion GetLatestCDI();

        bool IsBimodalDedicatedProduct();

        BatterySize BatterySize { get; set; }

        FormFactor AidType { get; set; }

        ObjectName FormFactorName { get; set; }

        ObjectName CableName { get; set; }

        ObjectName BatteryName { get; set; }

        bool HasDeviceOption(DeviceOptions options);

        bool IsOTCDevice();

        bool IsLegacy { get; }

        bool IsCustomDevice();

        bool IsDooku3SPBTEDevice();

        bool CanShowCompressionLimitModes();

        int AvailableOptions { get; set; }

        string BandQtyDefaultValue { get; set; }

        List<PropertyValue> BandQtyList { get; set; }

        ClassifierHandleTypes ClassifierHandles { get; set; }

        IDeviceCalibration CurrentDeviceCalibration { get; }

        FrequencySet FrequencySet { get; set; }

        IList<IButtonPositions> GetButtonPositions();

        IUIDeviceImagePaths GetDeviceImagePaths(EarSide earSide = EarSide.None);

        IUIDeviceImagePaths GetDeviceImagePaths(IDeviceCalibration deviceCalibration, DeviceConfiguration? configuration,
            EarSide earSide = EarSide.None, bool setTubeAttachment = false);

        StringVersion GetLatestCDIForMajorVersion(int majorVersion);

        Version GetLatestCDIVersion();

        StringVersion GetLowestMajorVersionCDI();

        Tubes GetTubeType(DeviceConfiguration? configuration);

        HookAttachments HookAttachments { get; set; }

        bool IsAccelerometerSupported { get; set; }

        bool IsAutoPhoneSupported { get; set; }

        bool IsStreamerSupported { get; }

        bool IsBimodalPairingSupported { get; set; }

        bool IsBleAudioSupported { get; set; }

        bool IsDAIAutoJumpDisabled { get; set; }

        bool IsDNRSupported { get; set; }

        bool IsDualMicroPhoneDevices { get; set; }

        bool IsE2ESupported { get; set; }

        bool IsEVFTSupported { get; set; }

        bool IsHandsFreeSupported { get; set; }

        bool IsInSituSupported { get; set; }

        bool IsLEDLightPatternSupported { get; set; }

        bool IsLedSupported { get; set; }

        bool IsLongPushSupported { get; set; }

        bool IsMaRIEReceiverSupported { get; set; }

        bool IsMultiButtonDevice { get; set; }

        bool IsMultipleCommunicationsSupported { get; set; }

        bool IsRFTSupported { get; set; }

        bool IsRFUSupported { get; set; }

        bool IsRechargeable { get; set; }

        bool IsSatisfySupported { get; set; }

        bool IsVCPBAsMultiButtonDevice { get; set; }

        string MaxGainDefaultValue { get; set; }

        List<PropertyValue> MaxGainList { get; set; }

        string MaxOutputDefaultValue { get; set; }

        List<PropertyValue> MaxOutputList { get; set; }

        short MaxProgramCount { get; set; }

        int OptionsOnDevice { get; set; }

        DeviceConfiguration RecommendedDeviceConfig { get; set; }

        DeviceConfiguration RecommendedReceiverConfig { get; set; }

        DeviceConfiguration ReconfigureDeviceConfig { get; set; }

        TubeAttachments TubeAttachments { get; set; }
    }
}
