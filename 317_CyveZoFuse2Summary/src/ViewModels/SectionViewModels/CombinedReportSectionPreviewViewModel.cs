/*
 * Backs the OK and Cancel buttons of a combined report section preview dialog. Each button
 * publishes a CombinedReportSaveEvent with the section ID taken from the dialog context and a flag
 * saying whether saving may proceed. It then asks the dialog to close with the matching button
 * result. Section view models that subscribe to that event, such as the next-appointment section,
 * use the flag to keep or roll back their edits.
 */
using System.Threading.Tasks;
using System;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using Prism.Services.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Commands;
using CyveZo.Fuse2.Summary.Models;
using Prism.Events;
using CyveZo.Fuse2.Summary.Events;

namespace CyveZo.Fuse2.Summary.ViewModels.SectionViewModels
{
    public class CombinedReportSectionPreviewViewModel : BaseViewModel
    {
        #region Private Variables

        /// <summary>
        /// May be null, in which case the buttons only close the dialog without publishing
        /// anything.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stringServiceManager">String service</param>
        /// <param name="cyvezoDialogService">Dialog service</param>
        /// <param name="eventAggregator">Event aggregator</param>
        public CombinedReportSectionPreviewViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator) 
            : base(stringServiceManager, cyvezoDialogService)
        {
            _EventAggregator = eventAggregator;
            // The commands are built in the constructor, so they exist before Initialize runs.
            OKCommand = new DelegateCommand(() => OnOK());
            CancelCommand = new DelegateCommand(() => OnCancel());
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Cancel command
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// OK command
        /// </summary>
        public DelegateCommand OKCommand { get; private set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            // Strings are registered before base initialization and removed only after base
            // disposal, so they are available for the base lifetime.
            AddStrings(typeof(RunTimeStringIDs));
            base.Initialize();
        }

        /// <summary>
        /// InitializeAsync
        /// </summary>
        /// <returns>Task</returns>
        public override Task InitializeAsync()
        {
            return base.InitializeAsync();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            RemoveStrings(typeof(RunTimeStringIDs));
        }

        #endregion

        #region Private Methods
        private Task OnOK()
        {            
            // The event is published only when the dialog context is a ReportSectionViewModel; any
            // other context just closes with OK. The true flag tells subscribers to keep their
            // edits.
            if (DialogContext is ReportSectionViewModel sectionViewModel)
            {
                _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Publish(new CombinedReportSaveEventData(sectionViewModel.SectionID, true));
            }

            return RaiseRequestClose(new DialogResult(ButtonResult.OK), null);
        }

        private Task OnCancel()
        {
            if (DialogContext is ReportSectionViewModel sectionViewModel)
            {
                // The false flag tells subscribers such as the next-appointment section to restore
                // their previous values.
                _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Publish(new CombinedReportSaveEventData(sectionViewModel.SectionID, false));
            }

            return RaiseRequestClose(new DialogResult(ButtonResult.Cancel), null);
        }

        #endregion

        /// <summary>
        /// IDs for the OK and Cancel labels, registered in Initialize.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string OK = "2197";
            public const string CANCEL = "2190";
        }
    }
}
