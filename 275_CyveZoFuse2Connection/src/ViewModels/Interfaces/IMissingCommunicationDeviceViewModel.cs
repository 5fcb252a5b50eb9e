using CyveZo.Fuse3.Presentation.Interfaces;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// View Model definition for the MissingCommunicationDevice view displayed within the DevicesView
/// </summary>
public interface IMissingCommunicationDeviceViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    /// <summary>
    /// Selects which device the view reports as missing: PreWeblinkDevice or CurrentDevice.
    /// </summary>
    CommunicationDeviceType MissingCommunicationDevice { get; set; }
}
