/*
 * Abstract base for events whose only state is an EventName, set by derived constructors and
 * returned alone by ToString.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    using Names;

    public abstract class EventBase
    {
        /// <summary>
        /// Describes the event.
        /// </summary>
        public EventName EventType { get; protected set; }

        protected EventBase(EventName eventName)
        {
            EventType = eventName;
        }

        public override string ToString() => EventType.ToString();
    }
}
