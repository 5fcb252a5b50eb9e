/*
 * Prism pub-sub event that delivers one string payload to subscribers.
 */
namespace CyveZo.Fuse2.FSNotify.Events;

public class NewMessageNumberUpdated : Prism.Events.PubSubEvent<string>
{
}
