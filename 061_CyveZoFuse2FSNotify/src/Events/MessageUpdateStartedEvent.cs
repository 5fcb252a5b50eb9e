/*
 * Prism pub-sub event that delivers an UpdateMessageLoad payload to subscribers.
 */
using CyveZo.Fuse2.MessageService.Models;

namespace CyveZo.Fuse2.FSNotify.Events;

public class MessageUpdateStartedEvent : Prism.Events.PubSubEvent<UpdateMessageLoad>
{
}
