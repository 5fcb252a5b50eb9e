/*
 * A report section view model that exposes a single item list as a bindable property and tears
 * that list down when the section is disposed.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class SectionContentListViewModel : ReportSectionBase
    {
        private ListViewModel _ItemsList;
        public ListViewModel ItemsList
        {
            get { return _ItemsList; }
            // The setter goes through the base SetProperty under the name ItemsList, so bindings
            // see replacement.
            set { this.SetProperty(ref _ItemsList, value, nameof(ItemsList)); }
        }

        public SectionContentListViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            SummaryReportType sectionReportType,
            EarSide earSide) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
        }

        public override void Dispose()
        {
            // The list is emptied through its own DisposeList and Clear, then dropped via the
            // setter, before the base class disposes.
            if (ItemsList != null)
            {
                ItemsList.DisposeList();
                ItemsList.Clear();
                ItemsList = null;
            }
            base.Dispose();
        }

    }
}
