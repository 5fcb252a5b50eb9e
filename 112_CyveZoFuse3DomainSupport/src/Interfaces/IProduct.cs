using System.Collections.Generic;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IProduct : ISimpleProduct
    {
        DeviceConfiguration CurrentDeviceConfig { get; set; }

        string AlgoPackageName { get; set; }

        AlgoPackage AlgoPackage { get; set; }

        bool IsExtendedBandwidthDefeatured { get; }

        bool HasFrequencySet(FrequencySet frequencySet);

        GainHandleOptions GainHandleMid { get; set; }

        bool IsCrosBiCrosSupported { get; set; }

        bool IsCrosTxSupported { get; set; }

        bool IsDetectableReceiverSupported { get; }

        bool IsMFISupported { get; set; }

        bool IsMixInStreamingSupported { get; set; }

        bool IsWireless { get; set; }

        List<FuseAccessory> SupportedAccessories { get; }

        StringVersion GetLatestCDI();

        bool IsBimodalDedicatedProduct();
    }
}
