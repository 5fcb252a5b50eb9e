/*
 * Communication interface view model contract exposing a combo box over CommunicationDeviceTypes
 * values.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// View Model definition for the CommunicationInterface view
/// </summary>
public interface ICommunicationInterfaceViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    /// <summary>
    /// The property has only a getter, so callers work through this combo box model and cannot swap
    /// in another one.
    /// </summary>
    IBindableSimpleComboBoxViewModel<CommunicationDeviceTypes> CommunicationInterfaces { get; }
}
