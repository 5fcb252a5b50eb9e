/*
 * Inline that holds a collection of child inlines and can subscribe to and unsubscribe from
 * events.
 */
using System.Collections.ObjectModel;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableSpanViewModel : IBindableInlineViewModel, IBindableSubscription
    {
        ObservableCollection<IBindableInlineViewModel> InlineCollection { get; set; }
    }
}
