using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// View Model definition for the Connect button displayed on the ConnectButton view
/// </summary>
public interface IConnectButtonViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    /// <summary>
    /// The explicit public modifier changes nothing, because interface members are public either
    /// way.
    /// </summary>
    public bool CanConnect { get; }
    IBindableButtonViewModel<ILayoutViewModel> ConnectAction { get; }
    /// <summary>
    /// The automation id is applied after construction instead of being fixed per type.
    /// </summary>
    void SetAutomationId(string id);
}
