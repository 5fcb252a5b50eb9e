/*
 * Builds the error text shown when a video device, an audio device or both are missing for a
 * patient session. OnNavigatedTo fills three fields from the navigation context parameters, and
 * GetErrorMessage later reads them to pick one of three string IDs and passes it with the patient
 * name to the string service. The title is always null. GetErrorMessage relies on OnNavigatedTo
 * having run first; before that, every field is null and the message is null.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.XPlatform.Common;


namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    /// <summary>
    /// DeviceSelectionMissingViewModel
    /// </summary>
    public sealed class DeviceSelectionMissingViewModel : ErrorViewModel, IDeviceSelectionMissingViewModel
    {
        /// <summary>
        /// RunTimeStringIDs
        /// </summary>
        private static class RunTimeStringIDs
        {
            /// <summary>
            /// Resolved through GetString, and the result is then passed together with the patient
            /// name to StringService.GetString.
            /// </summary>
            public const string NoVideo = "10370";
            public const string NoAudio = "10371";
            public const string NoVideoAndAudio = "10372";
        }

        /// <summary>
        /// IsVideoMissing
        /// </summary>
        private bool? _IsVideoMissing;

        /// <summary>
        /// IsAudioMissing
        /// </summary>
        private bool? _IsAudioMissing;

        /// <summary>
        /// PatientName
        /// </summary>
        private string _PatientName;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceSelectionMissingViewModel(IStringServiceViewModel stringServiceViewModel,
                                               ICyveZoDialogService cyvezoDialogService,
                                               IEventAggregator eventAggregator,
                                               IComponentFactory componentFactory,
                                               IBindableFactory bindableFactory,
                                               ICyveZoLogger logger)
           : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        /// <summary>
        /// OnNavigatedTo
        /// </summary>
        /// <param name="navigationContext"></param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // base.OnNavigatedTo runs before Context is read here. The null-conditional operator
            // leaves the field null when the parameter lookup yields null, rather than throwing.
            _PatientName = Context.Parameters["PatientName"]?.GetValueAs<string>();
            // A missing flag stays null rather than false; GetErrorMessage treats null as false
            // through GetValueOrDefault.
            _IsVideoMissing = Context.Parameters["IsVideoDeviceMissing"]?.GetValueAs<bool>();
            _IsAudioMissing = Context.Parameters["IsAudioDeviceMissing"]?.GetValueAs<bool>();
        }

        /// <summary>
        /// GetErrorTitle
        /// </summary>
        public override ObjectName GetErrorTitle()
        {
            // No title is supplied for this error, only a message.
            return null;
        }

        /// <summary>
        /// GetErrorMessage
        /// </summary>
        public override ObjectName GetErrorMessage()
        {
            ObjectName errorMessage = null;

            // The both-missing case must be checked first, since otherwise the video-only branch
            // would match it. Example: video true and audio null gives the NoVideo message.
            if (_IsVideoMissing.GetValueOrDefault() && _IsAudioMissing.GetValueOrDefault())
            {
                errorMessage = StringService.GetString(GetString(RunTimeStringIDs.NoVideoAndAudio), _PatientName);
            }
            else if (_IsVideoMissing.GetValueOrDefault())
            {
                errorMessage = StringService.GetString(GetString(RunTimeStringIDs.NoVideo), _PatientName);
            }
            else if (_IsAudioMissing.GetValueOrDefault())
            {
                errorMessage = StringService.GetString(GetString(RunTimeStringIDs.NoAudio), _PatientName);
            }
            // Null when neither flag is true, including when both parameters were absent.
            return errorMessage;
        }
    }
}
