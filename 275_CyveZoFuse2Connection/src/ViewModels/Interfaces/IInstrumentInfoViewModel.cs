using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// View Model definition for the InstrumentInfo view
/// </summary>
public interface IInstrumentInfoViewModel : IDisposable
{
    void Initialize(EarSide side);
    /// <summary>
    /// CROS overlay visibility is set separately from Initialize, so it can change after setup.
    /// </summary>
    void SetCrosOverlay(bool isVisible);
    void InitializeDedicatedBiModal();
}
