/*
 * Prism pub-sub event whose payload pairs a section id with a can-save flag.
 */
using Prism.Events;
using CyveZo.Fuse2.Summary.Models;

namespace CyveZo.Fuse2.Summary.Events
{
    public class CombinedReportSaveEvent : PubSubEvent<CombinedReportSaveEventData>
    {
    }
}
