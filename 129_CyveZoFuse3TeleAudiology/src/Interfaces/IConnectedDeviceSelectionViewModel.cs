/*
 * Declares audio and video device pickers as radio-button lists, with placeholder texts for when
 * no device exists, a video cycle button and a loading bar. It adds queries for multiple or
 * missing devices, a get and an async set for the selected OpenTokDevice, a refresh and a
 * preference save. It takes the wrapper through InitializeOpenTokJSWrapperViewModel rather than a
 * method named InitializeWrapper.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface IConnectedDeviceSelectionViewModel : IBaseViewModel
{
    #region Properties

    #region ViewModels

    IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> AudioDevices { get; }

    IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> VideoDevices { get; }

    ITextViewModel NoAudioDevices { get; }

    ITextViewModel NoVideoDevices { get; }

    IBindableSimpleButtonViewModel<ObjectName> CycleVideo { get; }

    IBindableProgressBarViewModel Loading { get; }

    #endregion ViewModels

    #endregion Properties

    #region Methods

    void InitializeOpenTokJSWrapperViewModel(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel);

    OpenTokDevice GetSelectedAudioDevice();

    OpenTokDevice GetSelectedVideoDevice();

    /// <summary>
    /// The setters return Task while the getters are synchronous, so a caller should await the set
    /// before relying on the device it just chose.
    /// </summary>
    Task SetSelectedAudioDeviceAsync(OpenTokDevice device);

    Task SetSelectedVideoDeviceAsync(OpenTokDevice device);

    bool HasMultipleVideoDevices();

    bool HasMultipleAudioDevices();

    /// <summary>
    /// The combined checks sit beside the per-kind checks for audio and video.
    /// </summary>
    bool HasMultipleDevices();

    bool HasNoVideoDevices();

    bool HasNoAudioDevices();

    bool HasNoDevices();

    void RefreshDevices();

    void SaveDevicesToPreference();

    #endregion Methods
}
