/*
 * Declares the chat view model: a message text box, a scrollable list of ChatMessageViewModel
 * items and a send button. It is lazily initialized, disposable and receives the wrapper through
 * InitializeWrapper.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.ViewModels;
using CyveZo.XPlatform.OpenTok.Signals;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface IChatViewModel : IBaseViewModel, ILazyInitializable, IDisposable
{
    IBindableTextBoxViewModel CurrentChatMessage { get; }

    IBindableScrollViewerViewModel<IItemsViewModel<ChatMessageViewModel>> ChatMessages { get; }

    IBindableSimpleButtonViewModel<IconTypes> SendChatMessageAction { get; }

    void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel);
    /// <summary>
    /// The handshake info is nullable, so reading it must handle the case where it is not set.
    /// </summary>
    public HandShakeInfo? AppHandShakeInfo { get; set; }
}
