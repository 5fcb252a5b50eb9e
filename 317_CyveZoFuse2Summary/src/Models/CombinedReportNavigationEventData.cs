/*
 * Payload for CombinedReportNavigationEvent. The constructor stores the given SectionType as
 * NavigationSectionType, which stays publicly settable afterwards.
 */
namespace CyveZo.Fuse2.Summary.Models
{
    public class CombinedReportNavigationEventData
    {
        #region Properties

        public SectionType NavigationSectionType { get; set; }

        #endregion



        #region Constuctors

        public CombinedReportNavigationEventData(SectionType sectionType)
        {
            NavigationSectionType = sectionType;
        }

        #endregion
    }
}
