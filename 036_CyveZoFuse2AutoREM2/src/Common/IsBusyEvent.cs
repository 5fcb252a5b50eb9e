using Prism.Events;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.AutoREM2.Common
{
    /// <summary>
    /// An event published when the fitting is performing a busy operation.
    /// </summary>
    public class IsBusyEvent : PubSubEvent<EventArgs<bool>>
    {
    }
}
