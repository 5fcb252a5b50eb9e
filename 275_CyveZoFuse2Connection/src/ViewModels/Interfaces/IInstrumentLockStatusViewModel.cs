using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// View Model definition for the InstrumentLockStatus view displayed on the InstrumentInfo view
/// </summary>
public interface IInstrumentLockStatusViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    /// <summary>
    /// Has a getter only, so callers cannot force the lock or unlock display on or off.
    /// </summary>
    bool IsLockUnlockDisplayed { get; }

    void Initialize(EarSide side);
}
