/*
 * Payload for CombinedReportRefreshEvent. It holds an action type and a section type, both set by
 * the only constructor and writable afterwards.
 */
namespace CyveZo.Fuse2.Summary.Models
{
    public class CombinedReportRefreshEventData
    {
			#region Properties

			public CombinedReportActionType ActionType { get; set; }
			public SectionType SectionType { get; set; }

			#endregion



			#region Constuctors

			public CombinedReportRefreshEventData( CombinedReportActionType actionType, SectionType sectionType)
			{
				ActionType = actionType;
				SectionType = sectionType;
			}

			#endregion
		}
}
