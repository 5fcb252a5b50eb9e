/*
 * Event subscription, unsubscription and inline refresh, shared by the span, hyperlink and text
 * block contracts.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableSubscription
    {
        void SubscribeToEvents();
        void UnsubscribeToEvents();
        void RefreshInlines();
    }
}
