/*
 * Payload for CombinedReportHasClinicianSectionsEvent. It holds one flag, set by the constructor
 * and writable afterwards.
 */
namespace CyveZo.Fuse2.Summary.Models
{
    public class CombinedReportHasClinicianSectionsEventData
    {
        #region Properties

        public bool HasData { get; set; }

        #endregion



        #region Constuctors

        public CombinedReportHasClinicianSectionsEventData(bool hasData)
        {
            HasData = hasData;
        }

        #endregion
    }
}
