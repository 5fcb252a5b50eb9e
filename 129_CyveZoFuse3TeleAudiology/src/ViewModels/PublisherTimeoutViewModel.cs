/*
 * Builds the error screen shown when publishing times out. The title is null, and the message
 * comes from GetErrorMessage. That message prefers the status text held by the OpenTok service. It
 * falls back to a localized string looked up by numeric ID when there is no service or no status.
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
    public sealed class PublisherTimeoutViewModel : ErrorViewModel, IPublisherTimeoutViewModel
    {
        public PublisherTimeoutViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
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
            // The null-conditional and coalescing operators both lead to the fallback: a null
            // OpenTokService and a null ErrorStatus each end in the localized lookup.
            return OpenTokService?.ErrorStatus ?? GetString(RunTimeStringIDs.AudioVideoFailed);
        }

        static class RunTimeStringIDs
        {
            /// <summary>
            /// This is an ID that GetString looks up, not display text.
            /// </summary>
            public const string AudioVideoFailed = "10374";
        }
    }
}
