/*
 * Prism pub-sub event whose payload says whether clinician sections exist.
 */
using Prism.Events;
using CyveZo.Fuse2.Summary.Models;

namespace CyveZo.Fuse2.Summary.Events
{
    public class CombinedReportHasClinicianSectionsEvent : PubSubEvent<CombinedReportHasClinicianSectionsEventData>
    {
    }
}
