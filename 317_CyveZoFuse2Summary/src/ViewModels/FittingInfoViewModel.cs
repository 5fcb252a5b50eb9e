/*
 * Fills a two-item list once, at construction: the patient's CreatedBy value and today's date in
 * the current culture's short date format. Nothing refreshes it, so the date is the day the view
 * model was created.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels;

public class FittingInfoViewModel : SectionContentListViewModel
{
    public FittingInfoViewModel(IStringServiceManager stringService,
                                    ICyveZoDialogService cyvezoDialogService,
                                    SummaryReportType sectionReportType,
                                    EarSide earSide,
                                    IFittingAPISessionPropertiesHandler sessionProperties) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
    {
        ListViewModel timingList = new ListViewModel();
        // If sessionProperties or its Patient is null, a null item is added in this slot.
        timingList.Add(sessionProperties?.Patient?.CreatedBy);
        // Uses the local clock and the current culture, so the text depends on machine settings.
        timingList.Add(System.DateTime.Now.ToShortDateString());
        ItemsList = timingList;
    }
}
