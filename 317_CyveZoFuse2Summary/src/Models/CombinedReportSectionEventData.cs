/*
 * Payload for CombinedReportSectionEvent describing an action on a report section. It is built
 * either from a section view model, which also supplies the section type, or from a bare section
 * type.
 */
using System.Collections.Generic;
using CyveZo.Fuse2.Summary.ViewModels;

namespace CyveZo.Fuse2.Summary.Models
{
    public class CombinedReportSectionEventData
    {
			#region Properties

			public CombinedReportActionType ActionType { get; set; }
			public ReportSectionViewModel Section { get; set; }

			public SectionType SectionType { get; set; }

            public IList<ReportSectionViewModel> NewSectionList { get; set; }
        #endregion



        #region Constuctors

        public CombinedReportSectionEventData(CombinedReportActionType actionType, ReportSectionViewModel sectionViewModel)
			{
				ActionType = actionType;
				// With a null view model, Section stays null and SectionType keeps its default.
				// Neither constructor sets NewSectionList, so it is null unless assigned after
				// construction.
				if( sectionViewModel != null)
				{
					Section = sectionViewModel;
					SectionType = sectionViewModel.SectionType;
				}
			}

			public CombinedReportSectionEventData(CombinedReportActionType actionType, SectionType sectionType)
			{
				ActionType = actionType;
				SectionType = sectionType;
			}
			#endregion
		}
}
