/*
 * Prism event with no payload, so subscribers receive only the notification itself.
 */
using Prism.Events;

namespace CyveZo.Fuse2.FittingInfrastructure
{
    public class SatisfyDisposeRequestedEvent : PubSubEvent
    {
    }
}
