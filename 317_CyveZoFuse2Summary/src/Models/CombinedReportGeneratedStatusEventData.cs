/*
 * Payload for CombinedReportGeneratedStatusEvent. It holds one ReportStatus, which the constructor
 * sets and the public setter can still change afterwards.
 */
using CyveZo.Fuse2.Summary.Support;

namespace CyveZo.Fuse2.Summary.Models
{
    public class CombinedReportGeneratedStatusEventData
    {
        #region Properties

        public ReportStatus Status { get; set; }

        #endregion



        #region Constuctors

        public CombinedReportGeneratedStatusEventData( ReportStatus status)
        {
            Status = status;
        }

        #endregion
    }
}
