/*
 * Prism pub-sub event whose payload pairs an action type with a section type.
 */
using CyveZo.Fuse2.Summary.Models;
using Prism.Events;

namespace CyveZo.Fuse2.Summary.Events
{
    public class CombinedReportRefreshEvent : PubSubEvent<CombinedReportRefreshEventData>
    {
    }
}
