using Prism.Events;

namespace CyveZo.Fuse2.AutoREM2.Common
{
    /// <summary>
    /// An event published when navigation state should be refreshed.
    /// </summary>
    public class RefreshNavigationStateEvent : PubSubEvent
    {
    }
}
