using CyveZo.Fuse3.Presentation.Interfaces;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// [Transition View-Model] interface for transition which requests communication device before weblink initialization
/// </summary>
public interface IVerifyCommunicationDeviceViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
{
    /// <summary>
    /// Nullable, unlike the missing-device view model's property, so it can hold no device type at
    /// all.
    /// </summary>
    CommunicationDeviceType? CommunicationDeviceTypeToVerify { get; set; }
}
