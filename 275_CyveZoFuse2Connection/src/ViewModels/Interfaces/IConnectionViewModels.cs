using CyveZo.Fuse3.Presentation.Interfaces;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// The connection flow's view models as their views and states take them (no file of this version holds these
/// interfaces; each names only what its callers use).
/// </summary>
public interface IMainConnectionViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}

public interface IInitializeFittingFromSessionViewModel : IBaseViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
}
