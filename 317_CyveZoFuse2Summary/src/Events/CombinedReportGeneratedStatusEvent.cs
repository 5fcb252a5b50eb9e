/*
 * Prism pub-sub event whose payload carries a report status.
 */
using CyveZo.Fuse2.Summary.Models;
using Prism.Events;

namespace CyveZo.Fuse2.Summary.Events
{
    public class CombinedReportGeneratedStatusEvent : PubSubEvent<CombinedReportGeneratedStatusEventData>
    {
    }
}
