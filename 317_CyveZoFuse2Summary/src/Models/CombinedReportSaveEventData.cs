/*
 * Payload for CombinedReportSaveEvent pairing a section id with a can-save flag. The constructor
 * takes the id first, the reverse of the property order.
 */
namespace CyveZo.Fuse2.Summary.Models
{
    public class CombinedReportSaveEventData
    {
        #region Properties

        public bool CanSave { get; set; }
        public CombinedReportSectionId ReportSectionId { get; set; }

        #endregion



        #region Constuctors

        public CombinedReportSaveEventData(CombinedReportSectionId sectionId, bool canSave)
        {
            CanSave = canSave;
            ReportSectionId = sectionId;
        }

        #endregion
    }
}
