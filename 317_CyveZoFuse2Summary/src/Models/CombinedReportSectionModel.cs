/*
 * Plain settable state for one report section: its name and type, and whether it is selected and
 * can be reordered.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.Models
{
    public class CombinedReportSectionModel
    {
        #region Properties

        public bool CanBeReordered { get; set; }
        public bool IsSelected { get; set; }
        public ObjectName SectionName { get; set; }
        public SectionType SectionType { get; set; }

        #endregion
    }
}
