/*
 * Builds the error screen shown when the subscriber step times out. The title is null. The message
 * is always the localized patient-unavailable string, and it does not consult the OpenTok
 * service's error status the way the publisher timeout and session failure screens do.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Events;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class SubscriberTimeoutViewModel : ErrorViewModel, ISubscriberTimeoutViewModel
    {
        static class RunTimeStringIDs
        {
            /// <summary>
            /// This is the same ID that SubscriberCloudFailedViewModel uses for its default
            /// message. It is looked up through GetString.
            /// </summary>
            public const string PatientUnavailable = "10606";
        }

        public SubscriberTimeoutViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        /// <summary>
        /// Null is returned as the title, so only the message is supplied by this screen.
        /// </summary>
        public override ObjectName GetErrorTitle()
        {
            return null;
        }


        public override ObjectName GetErrorMessage()
        {
            // The message is the same no matter what status or parameters were set, because
            // nothing from the context is read here.
            return GetString(RunTimeStringIDs.PatientUnavailable);
        }
    }
}
