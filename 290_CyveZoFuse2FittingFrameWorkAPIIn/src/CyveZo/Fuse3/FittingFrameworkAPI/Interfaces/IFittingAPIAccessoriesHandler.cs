using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

/// <summary>
/// Discovers, pairs and removes the accessories of the fitted instruments.
/// </summary>
public interface IFittingAPIAccessoriesHandler
{
    event AccessoryDiscoveredHandler AccessoryDiscovered;
    FuseAccessoriesCollection Accessories { get; set; }
    bool AreAccessoriesAvailable();
    bool AreConnectedBLEDevices();
    bool AreMFISupportedDevices();
    Task<CommunicationStatusMessage> PairAccessories(FuseAccessoryType type, int channelToBePaired, int timeOut);
    List<FuseAccessoryType> GetClearedAccessoriesList();
    Task<bool> RefreshAccessories();
    void RemoveAccessory(FuseAccessory accessory, int channel);
    void StopPairing();
    Task ResetAccessories(EarSide side, bool reset = false);
    Task ResetAccessories();
    Task WriteAccessories();
    Task Reset();
    IEnumerable<FuseAccessory> GetSideAccessory(EarSide side);
    void UpdateAutoStreamingForBleAccessory(FuseAccessory fAcc);
    bool IsBleTypeAccessory(FuseAccessory accessory);
    bool IsSpouseMicrophoneAccessory(FuseAccessoryType accessoryType);
    EarSide GetActiveSide();
}
