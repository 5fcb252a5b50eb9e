/*
 * Prism pub/sub event that carries no payload.
 */
using Prism.Events;


namespace CyveZo.Fuse2.Patient.Support
{
    public class EnableServicesChanged : PubSubEvent
    {
    }
}
