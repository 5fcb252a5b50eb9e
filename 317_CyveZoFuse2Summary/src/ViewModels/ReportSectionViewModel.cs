/*
 * Extends HeaderedContentViewModel with the state a report section needs for editing and layout:
 * flags for editing, dragging, deleting and selection, plus its section type, combined section id
 * and report generation type. Every setter goes through SetProperty rather than assigning its
 * field directly, so change handling rests with the base class. The constructor adds nothing and
 * passes its arguments straight to the base.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;


namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class ReportSectionViewModel: HeaderedContentViewModel
    {
        /// <summary>
        /// Backing fields keep their default values, false or the enum's default, until a setter is
        /// called.
        /// </summary>
        private bool _IsSectionEditable;
        private bool _IsDraggable;
        private bool _IsSectionDeletable;
        private bool _IsSelected;
        private SectionType _SectionType;
        private CombinedReportSectionId _SectionID;
        private ReportGenerationType _ReportGenerationType;


        public bool IsSectionEditable
        {
            get { return _IsSectionEditable; }
            set { SetProperty(ref _IsSectionEditable, value); }
        }

        public bool IsDraggable
        {
            get { return _IsDraggable; }
            set { SetProperty(ref _IsDraggable, value); }
        }

        public bool IsSectionDeletable
        {
            get { return _IsSectionDeletable; }
            set { SetProperty(ref _IsSectionDeletable, value); }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }

        public SectionType SectionType
        {
            get { return _SectionType; }
            set { SetProperty(ref _SectionType, value); }
        }

        public CombinedReportSectionId SectionID
        {
            get { return _SectionID; }
            set { SetProperty(ref _SectionID, value); }
        }

        public ReportGenerationType ReportGenerationType
        {
            get { return _ReportGenerationType; }
            set { SetProperty(ref _ReportGenerationType, value); }
        }

        public ReportSectionViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, EarSide earSide) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
        }
    }
}
