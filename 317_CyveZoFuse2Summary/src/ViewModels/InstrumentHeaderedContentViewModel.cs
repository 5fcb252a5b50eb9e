/*
 * Extends the headered section with a CROS flag and a fixed label; the ear label and content
 * handling come unchanged from HeaderedContentViewModel.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class InstrumentHeaderedContentViewModel : HeaderedContentViewModel
    {
        private bool _showCrosIcon;

        public InstrumentHeaderedContentViewModel(IStringServiceManager stringService,
                                        ICyveZoDialogService cyvezoDialogService,
                                        SummaryReportType sectionReportType,
                                        EarSide earSide,
                                        bool showCrosIcon) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            // The flag is set after the base constructor has registered strings and chosen the ear
            // label.
            ShowCrosIcon = showCrosIcon;
        }
        public bool ShowCrosIcon
        {
            get => _showCrosIcon;
            set
            {
                // A change notification is raised only when the value actually differs.
                if (value != _showCrosIcon)
                {
                    SetProperty(ref _showCrosIcon, value);
                }
            }
        }

        /// <summary>
        /// Fixed text, not resolved through the string service.
        /// </summary>
        public string CrosDisplayName => "CROS";
    }
}
