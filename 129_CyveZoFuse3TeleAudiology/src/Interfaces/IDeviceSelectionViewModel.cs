/*
 * Declares device selection as a full browser view model, so it inherits the wrapper property and
 * factories. It adds a DevicesLoaded event, a footer and the GetDevicesAutomatically flag. Its
 * device members match the other device interfaces: radio-button lists, placeholders, cycle,
 * loading, the multiple and missing checks, selection get and async set, refresh and preference
 * save.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface IDeviceSelectionViewModel : ICefSharpBaseExViewModel
{
    /// <summary>
    /// DevicesLoaded uses plain EventHandler, so handlers receive no device data and must read
    /// AudioDevices or VideoDevices themselves.
    /// </summary>
    event EventHandler DevicesLoaded;

    #region ViewModels

    IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> AudioDevices { get; }

    IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> VideoDevices { get; }

    ITextViewModel NoAudioDevices { get; }

    ITextViewModel NoVideoDevices { get; }

    IBindableSimpleButtonViewModel<ObjectName> CycleVideo { get; }

    IBindableProgressBarViewModel Loading { get; }

    IFooterViewModel Footer { get; }

    #endregion ViewModels

    #region Properties

    /// <summary>
    /// The flag is both readable and writable, so callers can switch automatic device retrieval on
    /// or off.
    /// </summary>
    bool GetDevicesAutomatically { get; set; }

    #endregion Properties

    #region Methods

    void RefreshDevices();

    bool HasMultipleVideoDevices();

    bool HasMultipleAudioDevices();

    bool HasMultipleDevices();

    bool HasNoVideoDevices();

    bool HasNoAudioDevices();

    bool HasNoDevices();

    OpenTokDevice GetSelectedAudioDevice();

    OpenTokDevice GetSelectedVideoDevice();

    Task SetSelectedAudioDeviceAsync(OpenTokDevice device);

    Task SetSelectedVideoDeviceAsync(OpenTokDevice device);

    void SaveDevicesToPreference();

    #endregion Methods
}
