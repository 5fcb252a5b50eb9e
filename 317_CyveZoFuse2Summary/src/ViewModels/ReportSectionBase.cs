/*
 * Base view model for report sections: it stores the ear side and summary report type given at
 * construction, both still settable later, and passes the string and dialog services on to
 * BaseViewModel.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class ReportSectionBase: CyveZo.Fuse2.UICommon.BaseViewModel
    {
        public EarSide EarSide { get; set; }
        public SummaryReportType SectionReportType { get; set; }

        public ReportSectionBase(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, EarSide earSide): base(stringService,cyvezoDialogService) 
        {
            SectionReportType = sectionReportType;
            EarSide = earSide;
        }
    }
}
