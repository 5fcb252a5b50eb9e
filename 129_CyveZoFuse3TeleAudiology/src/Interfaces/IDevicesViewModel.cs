/*
 * Declares a lazily initialized device view model with the same pickers, placeholders, cycle
 * button and loading bar as the other device interfaces. It receives the wrapper through
 * InitializeWrapper and has a DevicesLoaded event. It offers only the multiple-device checks, with
 * no missing-device checks, plus selection get and async set, refresh and preference save.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface IDevicesViewModel : IBaseViewModel, ILazyInitializable
{
    /// <summary>
    /// The event carries EventArgs only, so handlers must query the device lists after it fires.
    /// </summary>
    event EventHandler DevicesLoaded;

    #region Properties

    #region ViewModels

    IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> AudioDevices { get; }

    IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> VideoDevices { get; }

    ITextViewModel NoAudioDevices { get; }

    ITextViewModel NoVideoDevices { get; }

    IBindableSimpleButtonViewModel<ObjectName> CycleVideo { get; }

    IBindableProgressBarViewModel Loading { get; }

    #endregion ViewModels

    bool GetDevicesAutomatically { get; set; }

    #endregion Properties

    #region Methods

    void RefreshDevices();

    bool HasMultipleVideoDevices();

    bool HasMultipleAudioDevices();

    bool HasMultipleDevices();

    void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel);

    OpenTokDevice GetSelectedAudioDevice();

    OpenTokDevice GetSelectedVideoDevice();

    /// <summary>
    /// The async setters return Task, so callers should await them before reading the selection
    /// back.
    /// </summary>
    Task SetSelectedAudioDeviceAsync(OpenTokDevice device);

    Task SetSelectedVideoDeviceAsync(OpenTokDevice device);

    void SaveDevicesToPreference();

    #endregion Methods
}
