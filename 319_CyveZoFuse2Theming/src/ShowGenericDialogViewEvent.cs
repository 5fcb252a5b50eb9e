/*
 * A Prism pub/sub event that passes a GenericDialogViewModel to its subscribers.
 */
using Prism.Events;
using CyveZo.Fuse2.Theming.ViewModels;

namespace CyveZo.Fuse2.Theming
{
    public class ShowGenericDialogViewEvent : PubSubEvent<GenericDialogViewModel>
    {
        public ShowGenericDialogViewEvent() { }
    }
}
