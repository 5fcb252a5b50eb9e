/*
 * Chooses the error message for a failed patient call attempt. OnNavigatedTo reads a nullable
 * call-status value from the "IsSubscriberCloudFailed" parameter into _Status. GetErrorMessage
 * then maps that status to one of three localized strings, and the title stays null. A missing
 * parameter or a null value leaves _Status at the enum's default value. Any status outside the
 * switch keeps the patient-unavailable message.
 */
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Events;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Regions;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class SubscriberCloudFailedViewModel : ErrorViewModel, ISubscriberCloudFailedViewModel
    {
        static class RunTimeStringIDs
        {
            /// <summary>
            /// These are IDs looked up through GetString, not display text. The patient-unavailable
            /// ID also appears in SubscriberTimeoutViewModel.
            /// </summary>
            public const string PatientUnavailable = "10606";
            public const string PermissionsDenied = "10607";
            public const string CallingError = "10608";
        }

        /// <summary>
        /// Set only in OnNavigatedTo, so GetErrorMessage depends on navigation having happened
        /// first.
        /// </summary>
        LiveAssistCallPatientStatus _Status;

        public SubscriberCloudFailedViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Both a missing parameter (a null entry) and a null value coalesce to
            // default(LiveAssistCallPatientStatus).
            _Status = Context.Parameters["IsSubscriberCloudFailed"]?.GetValueAs<LiveAssistCallPatientStatus?>() ?? default(LiveAssistCallPatientStatus);
        }

        public override ObjectName GetErrorTitle()
        {
            return null;
        }

        public override ObjectName GetErrorMessage()
        {
            // This starts as the patient-unavailable string, so a status not matched by any case
            // below still gets this message.
            var errorMessages = GetString(RunTimeStringIDs.PatientUnavailable);

            switch (_Status)
            {
                case LiveAssistCallPatientStatus.IsInActiveCall:
                case LiveAssistCallPatientStatus.Unknown:
                case LiveAssistCallPatientStatus.Calling:
                case LiveAssistCallPatientStatus.Declined:
                case LiveAssistCallPatientStatus.Disconnected:
                case LiveAssistCallPatientStatus.DoNotDisturb:
                    // These six statuses all give the same message as the initial value. The
                    // assignment only makes the mapping explicit.
                    errorMessages = GetString(RunTimeStringIDs.PatientUnavailable);
                    break;

                // Error is shown as a calling error, not as the patient being unavailable.
                case LiveAssistCallPatientStatus.Error:
                    errorMessages = GetString(RunTimeStringIDs.CallingError);
                    break;
                
                case LiveAssistCallPatientStatus.PermissionsDenied:
                    // This is the only status that produces the permissions message.
                    errorMessages = GetString(RunTimeStringIDs.PermissionsDenied);
                    break;
            }

            return errorMessages;
        }
    }
}
