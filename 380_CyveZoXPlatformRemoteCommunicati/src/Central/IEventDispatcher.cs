using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Central
{
    using Domain.BaseClasses;

    /// <summary>
    /// The dispatcher the router feeds: it also delivers events and holds the system listeners.
    /// </summary>
    public interface IEventDispatcher : IDispatcher
    {
        Task DispatchEvent(EventBase eventObject);

        void RegisterSystemEventListener<T>(EventListener<T> callback) where T : EventBase;

        void UnregisterSystemEventListener<T>() where T : EventBase;
    }
}
