/*
 * Declares a Prism pub-sub event whose payload is an untyped object.
 */
using Prism.Events;

namespace CyveZo.Fuse2.FittingInfrastructure
{
    public class AutoRelateSaveRequestEvent : PubSubEvent<object>
    {
    }
}
