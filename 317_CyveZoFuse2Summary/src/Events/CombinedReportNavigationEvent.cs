/*
 * Prism pub-sub event whose payload names a section type to navigate to.
 */
using Prism.Events;
using CyveZo.Fuse2.Summary.Models;

namespace CyveZo.Fuse2.Summary.Events
{
    public class CombinedReportNavigationEvent : PubSubEvent<CombinedReportNavigationEventData>
    {
    }
}
