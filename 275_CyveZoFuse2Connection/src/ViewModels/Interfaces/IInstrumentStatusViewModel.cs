using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// Inferface for the InstrumentStatus View Model which handles the Signal Strength and/or Connection Status for each hearing instrument.
/// </summary>
public interface IInstrumentStatusViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    void Initialize(EarSide side);

    void UpdateInstrumentStatus(InstrumentState status);
    /// <summary>
    /// Takes a side even though Initialize already received one, so its signature fits the
    /// Action&lt;int, EarSide&gt; callback of IDeviceEnergyViewModel.
    /// </summary>
    void UpdateSignalStrength(int signalStrength,EarSide side);

    /// <summary>
    /// Initialize the signal strength charateristic on wireless instruments
    /// </summary>
    public void InitializeSignalStrength();
}
