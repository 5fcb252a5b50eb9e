/*
 * Prism pub-sub event that uses a ReportPrintSettings object directly as its payload.
 */
using Prism.Events;
using CyveZo.Fuse2.Summary.Models;

namespace CyveZo.Fuse2.Summary.Events
{
    public class CombinedReportSettingsEvent : PubSubEvent<ReportPrintSettings>
    {
    }
}
