/*
 * Payload for CombinedReportHasPatientSectionsEvent. It holds one flag, set by the constructor and
 * writable afterwards.
 */
namespace CyveZo.Fuse2.Summary.Models
{
    public class CombinedReportHasPatientSectionsEventData
    {
        #region Properties

        public bool HasData { get; set; }

        #endregion



        #region Constuctors

        public CombinedReportHasPatientSectionsEventData(bool hasData)
        {
            HasData = hasData;
        }

        #endregion
    }
}
