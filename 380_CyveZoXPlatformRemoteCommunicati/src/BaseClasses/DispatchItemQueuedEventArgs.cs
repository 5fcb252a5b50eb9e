/*
 * Event data that pairs a DispatchItem with the name of its destination queue, both fixed at
 * construction.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    class DispatchItemQueuedEventArgs : EventArgs
    {
        public DispatchItem DispatchItem { get; }
        public string DestinationQueue { get; }

        public DispatchItemQueuedEventArgs(DispatchItem dispatchItem, string destinationQueue)
        {
            DispatchItem = dispatchItem;
            DestinationQueue = destinationQueue;
        }
    }
}
