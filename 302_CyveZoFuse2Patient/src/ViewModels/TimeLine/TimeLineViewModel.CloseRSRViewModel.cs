/*
 * Backs a dialog that closes the RemoteServiceRequestViewModel found in the dialog context, then
 * marks that context's pending RemoteFineTuningViewModel items as DeletedByDispenser through
 * ITimelineCloudServices. The user fills Notes, picks a reason by index (mapped onto
 * CloseRSRReason) and may add OtherClosingReason, and SaveCommand copies these onto the request
 * before sending it. Mode switches to Processing while the save runs and back to Request
 * afterwards. The dialog is asked to close at the end whether the calls succeeded, failed or
 * threw. Dispose sets a flag that stops further fine-tuning updates in a save still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.Fuse2.Patient.ViewModels.TimeLine
{
    public class CloseRSRViewModel : BaseViewModel
    {
        #region Internal Classes

        internal static class RunTimeStringIDs
        {
            public const string Cancel = "2190";
            public const string Send = "9735";
            public const string ReasonForClosing = "9482";
            public const string OtherReasons = "9483";
            public const string NotesToPatient = "9484";
        }

        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Fixed English text used only in design mode, keyed by the same names as the runtime
            /// IDs.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> Send = new Tuple<string, ObjectName>("Send", new ObjectName(-1, "Send"));
            public static readonly Tuple<string, ObjectName> ReasonForClosing = new Tuple<string, ObjectName>("ReasonForClosing", new ObjectName(-1, "Reason for closing session:"));
            public static readonly Tuple<string, ObjectName> OtherReasons = new Tuple<string, ObjectName>("OtherReasons", new ObjectName(-1, "Other Reason:"));
            public static readonly Tuple<string, ObjectName> NotesToPatient = new Tuple<string, ObjectName>("NotesToPatient", new ObjectName(-1, "Notes to Patient (Will appear on App)"));
        }

        #endregion

        public ICommand SaveCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        #region Private Read-only Fields

        private readonly ITimelineCloudServices _TimelineCloudServices;

        #endregion

        #region Private Fields

        private string _Notes;
        private string _OtherClosingReason;
        private int _SelectedClosingReasonIndex;
        private readonly object _DialogContext;
        private CloseRSRMode _Mode;
        /// <summary>
        /// Set by Dispose. The save loop checks it before each fine-tuning update, so a disposed
        /// dialog issues no further status calls.
        /// </summary>
        private bool _Skipped;
        /// <summary>
        /// Null when the selected index matches no defined CloseRSRReason member.
        /// </summary>
        private CloseRSRReason? _SelectedClosingReason;

        #endregion
        #region Public Properties

        public string Notes
        {
            get { return _Notes; }
            set { SetProperty(ref _Notes, value); }
        }

        public string OtherClosingReason
        {
            get { return _OtherClosingReason; }
            set { SetProperty(ref _OtherClosingReason, value); }
        }

        public int SelectedClosingReasonIndex
        {
            get { return _SelectedClosingReasonIndex; }
            // Only a real change of index remaps the reason; assigning the same index again leaves
            // SelectedClosingReason as it is.
            set { if (SetProperty(ref _SelectedClosingReasonIndex, value)) UpdateSelectedClosingReason(); }
        }

        public CloseRSRReason? SelectedClosingReason
        {
            get { return _SelectedClosingReason; }
            set { SetProperty(ref _SelectedClosingReason, value); }
        }

        public CloseRSRMode Mode
        {
            get { return _Mode; }
            set { SetProperty(ref _Mode, value); }
        }
        #endregion

        #region Constructors

        public CloseRSRViewModel(ICyveZoDialogService cyvezoDialogService, ITimelineCloudServices timelineCloudServices, IStringServiceManager stringService) : base(stringService, cyvezoDialogService)
        {
            _TimelineCloudServices = timelineCloudServices;
            SaveCommand = new DelegateCommand(() => OnSaveCommandExecuted().Await());
            CloseCommand = new DelegateCommand(() => OnCloseCommandExecuted().Await());
            // Strings are registered first, then the reason is derived from the default index 0,
            // so a reason is preselected only when CloseRSRReason defines a member with value 0.
            InitializeStrings();
            UpdateSelectedClosingReason();
            Mode = CloseRSRMode.Request;
        }
        #endregion

        #region Private Methods

        private void InitializeStrings()
        {
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }
        }

        /// <summary>
        /// Gathers the request and the pending fine-tunings, closes the request, then updates the
        /// fine-tunings one at a time. Fine-tunings are touched only after a successful close.
        /// Because success starts false, a context without a request leaves them unchanged.
        /// </summary>
        private async Task OnSaveCommandExecuted()
        {
            try
            {
                Mode = CloseRSRMode.Processing;
                RemoteServiceRequestViewModel rsr = null;
                List<RemoteFineTuningViewModel> rfts = new List<RemoteFineTuningViewModel>();

                // When the context is not an ROSDataItemViewModel, nothing is sent, but the
                // finally block still closes the dialog.
                if (DialogContext is ROSDataItemViewModel viewModel)
                {
                    foreach (var item in viewModel.Items)
                    {
                        // If several requests are present, the last one in Items is used.
                        if (item is RemoteServiceRequestViewModel)
                            rsr = item as RemoteServiceRequestViewModel;
                        else if (item is RemoteFineTuningViewModel)
                        {
                            var rft = item as RemoteFineTuningViewModel;
                            // Fine-tunings the app has already applied or downloaded are skipped;
                            // only the others are queued for deletion.
                            if (rft.RFTStatus != RFTStatus.AcceptedAndAppliedByApp
                                && rft.RFTStatus != RFTStatus.AcceptedAndAppliedByApp
                                && rft.RFTStatus != RFTStatus.DownloadedByApp)
                            {
                                rfts.Add(rft);
                            }
                        }
                    }

                    // The token supplies the user's first and last names for both cloud calls; if
                    // it is null, null names are passed.
                    var token = await _TimelineCloudServices.GetToken();
                    var success = false;

                    if (rsr != null)
                    {
                        rsr.DispenserMsg = Notes;

                        if (SelectedClosingReason.HasValue)
                        {
                            // The reason is stored as its localized description text, not as the
                            // enum value.
                            rsr.CloseReason = StringService.Description(SelectedClosingReason.Value).StringValue;

                            // The free-text reason is kept, in InternalComments, only when the
                            // reason is Other; for any other reason it is ignored.
                            if (SelectedClosingReason.Value == CloseRSRReason.Other)
                            {
                                rsr.InternalComments = OtherClosingReason;
                            }
                        }

                        // ConfigureAwait(true) resumes on the captured context, so the later Mode
                        // change and close request run there.
                        success = await _TimelineCloudServices.CloseRSR(rsr, token?.FirstName, token?.LastName)
                            .ConfigureAwait(true);
                    }

                    if (rfts.Any() && success && !_Skipped)
                    {
                        // Sorted ascending, so the item with the earlier LastModifiedData is
                        // updated first.
                        List<RemoteFineTuningViewModel> compeletedRFTs =
                        rfts.OrderBy(x => x.LastModifiedData).ToList();

                        foreach (var rft in compeletedRFTs)
                        {
                            // Stops at the first failed update or once Dispose has run; updates
                            // already made are not reversed.
                            if (!success || _Skipped)  // Check if we should break out
                            {
                                break;
                            }
                            success = await _TimelineCloudServices.ChangeRFTStatus(
                                          rft.ID,
                                          rft.Description,
                                          RFTStatus.DeletedByDispenser,
                                          token?.FirstName,
                                          token?.LastName)
                                      .ConfigureAwait(true);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from GetToken, is logged and not rethrown, so the
                // dialog can still close.
                CyveZoLogger.Instance.LogException(ex);
            }
            finally
            {
                // Runs after success, failure or exception, restoring Request mode and then
                // closing the dialog.
                Mode = CloseRSRMode.Request;
                await OnCloseCommandExecuted();
            }

        }

        private Task OnCloseCommandExecuted()
        {
            // Closing passes null as the dialog result.
            return RaiseRequestClose(null);
        }

        private void UpdateSelectedClosingReason()
        {
            // Maps the index straight onto the enum's numeric value. An index with no defined
            // member, such as one past the last, yields null, and then no reason is written on
            // save.
            SelectedClosingReason = Enum.IsDefined(typeof(CloseRSRReason), SelectedClosingReasonIndex)
                ? (CloseRSRReason?)SelectedClosingReasonIndex
                : null;
        }

        public override void Dispose()
        {
            // The flag is set before base disposal, so a save in progress sees it at its next loop
            // check.
            _Skipped = true;
            base.Dispose();
        }
    }
    #endregion
}
