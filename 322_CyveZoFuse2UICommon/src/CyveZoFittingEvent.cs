using System.Collections.Generic;
using Prism.Events;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// The event of the fitting flow that carries a payload of type T.
    /// </summary>
    public class CyveZoFittingEvent<T> : PubSubEvent<T>
    {
        /// <summary>
        /// The subscriptions the event holds now.
        /// </summary>
        public IEnumerable<IEventSubscription> Subscribers => Subscriptions;
    }
}
