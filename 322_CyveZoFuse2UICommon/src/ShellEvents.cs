using Prism.Events;
using System;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Published when the program shuts down or restarts; the payload tells which.
    /// </summary>
    public class ShuttingDownEvent : PubSubEvent<ShutDownRequest> { }

    /// <summary>
    /// Published with the path of a downloaded market file that replaces the current one when the
    /// program shuts down.
    /// </summary>
    public class CompletingMarketUpdateEvent : PubSubEvent<string> { }

    /// <summary>
    /// Published when the patient host has loaded.
    /// </summary>
    public class HostLoadCompletedEvent : PubSubEvent<EventArgs> { }

    /// <summary>
    /// Published with the name of the property of a menu item that changed.
    /// </summary>
    public class CyveZoMenuItemChangedEvent : PubSubEvent<string> { }
}
