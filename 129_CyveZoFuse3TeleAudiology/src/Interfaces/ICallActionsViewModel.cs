/*
 * Declares the call toolbar view model. It has IconTypes buttons for chat, new message, mic,
 * camera, volume and ending the call, a hosted volume view model, and connection flags. It is
 * lazily initialized and disposable. InitializeWrapper hands it the OpenTok JavaScript wrapper,
 * and the set methods change the connecting flag and the mic and camera toggles.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface ICallActionsViewModel : IBaseViewModel, ILazyInitializable, IDisposable
{
    IBindableSimpleToggleButtonViewModel<IconTypes> ChatAction { get; }

    IBindableSimpleButtonViewModel<IconTypes> NewMessageAction { get; }

    IBindableSimpleToggleButtonViewModel<IconTypes> MicAction { get; }

    IBindableSimpleToggleButtonViewModel<IconTypes> CameraAction { get; }

    IBindableSimpleToggleButtonViewModel<IconTypes> VolumeAction { get; }

    IBindableSimpleButtonViewModel<IconTypes> EndCallAction { get; }

    IBindableContentControlViewModel<ICallVolumeViewModel> CallVolumeViewModel { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is publisher connected.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is publisher connected; otherwise, <c>false</c>.
    /// </value>
    bool IsPublisherConnecting { get; }

    /// <summary>
    /// The connection flags are read-only here. Only IsPublisherConnecting has a setter method in
    /// this interface.
    /// </summary>
    bool IsPublisherConnected { get; }

    bool IsSubscriberConnected { get; }

    /// <summary>
    /// CanEndCall is the only publicly settable flag.
    /// </summary>
    bool CanEndCall { get; set; }

    bool HasNewMessaged { get; }

    /// <summary>
    /// This callback is nullable and settable, so code that invokes it must allow for it being
    /// unset.
    /// </summary>
    Func<Task>? EndCallCompletedAction { get; set; }

    void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel);

    void SetIsPublisherConnecting(bool isPublisherConnecting);

    /// <summary>
    /// The argument is nullable and defaults to null, so the method can be called without a value.
    /// </summary>
    void SetMicState(bool? isChecked = null);

    void SetCameraState(bool? isChecked = null);
}
