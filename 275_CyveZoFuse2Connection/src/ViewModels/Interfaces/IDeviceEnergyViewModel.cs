using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// View Model definition for the DeviceEnergy view displayed within the DevicesView
/// </summary>
public interface IDeviceEnergyViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    bool IsRechargeable { get; set; }
    bool IsConnected { get; set; }

    /// <summary>
    /// The callback receives a signal strength and its side. It matches
    /// IInstrumentStatusViewModel.UpdateSignalStrength, so that method can be passed directly.
    /// </summary>
    void Initialize(EarSide side, Action<int, EarSide> signalStrengthChanged);
    void UpdateBatteryLevel(EarSide side);
}
