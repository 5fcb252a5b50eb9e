/*
 * Prism pub-sub event whose payload describes an action on a report section.
 */
using CyveZo.Fuse2.Summary.Models;
using Prism.Events;

namespace CyveZo.Fuse2.Summary.Events
{
    public class CombinedReportSectionEvent : PubSubEvent<CombinedReportSectionEventData>
    {
    }
}
