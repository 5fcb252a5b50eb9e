/*
 * Builds the error screen shown when the session step fails. The title is null. The message is the
 * OpenTok service's error status when one exists, and otherwise a localized string fetched by
 * numeric ID. This has the same shape as the publisher timeout screen, but with a different
 * fallback ID.
 */
using Prism.Events;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class SessionFailedViewModel : ErrorViewModel, ISessionFailedViewModel
    {
        public SessionFailedViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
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
            // Either a null OpenTokService or a null ErrorStatus falls through to the localized
            // string.
            return OpenTokService?.ErrorStatus ?? GetString(RunTimeStringIDs.CantConnect);
        }

        static class RunTimeStringIDs
        {
            /// <summary>
            /// This ID is resolved through GetString and is not itself display text.
            /// </summary>
            public const string CantConnect = "10375";
        }
    }
}
