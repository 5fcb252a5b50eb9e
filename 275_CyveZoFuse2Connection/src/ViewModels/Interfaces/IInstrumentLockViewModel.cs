using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// View Model definition for the InstrumentLock view displayed on the InstrumentInfo view
/// </summary>
public interface IInstrumentLockViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    /// <summary>
    /// Segmented control holding the lock and unlock choices. Because it is getter-only, the
    /// control instance cannot be replaced.
    /// </summary>
    IObjectSegmentedControlViewModel LockUnlockStates { get; }
}
