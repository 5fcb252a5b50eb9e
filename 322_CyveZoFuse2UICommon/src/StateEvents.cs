using Prism.Events;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Published when the system's initialization state has completed.
    /// </summary>
    public class SystemInitializationStateCompletedEvent : PubSubEvent { }

    /// <summary>
    /// Published when a shutdown of the fitting software has been requested.
    /// </summary>
    public class ShutDownRequestedEvent : PubSubEvent { }

    /// <summary>
    /// Published with the market whose remote firmware updates are to be fetched.
    /// </summary>
    public class RfuCheck : PubSubEvent<string> { }
}
