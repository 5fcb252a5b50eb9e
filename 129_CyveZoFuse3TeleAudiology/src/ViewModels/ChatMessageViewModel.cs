/*
 * Wraps one chat message's text view as an item of the chat list.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public class ChatMessageViewModel : BindableContentControlViewModel<ITextViewModel>
    {
    }
}
