/*
 * Provides the two parameter keys that the shared OpenTok error screen uses for the publisher
 * step. "PublisherError" and "PublisherInnerError" are the same keys that PublisherViewModel
 * writes into Context.Parameters when OpenTok, publisher-initialization or session-connect
 * exceptions arrive. A rename on either side has to be matched on the other.
 */
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Events;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class PublisherFailedViewModel : OpenTokErrorViewModel, IPublisherFailedViewModel
    {
        public PublisherFailedViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        /// <summary>
        /// Matches the key that PublisherViewModel's OpenTok exception handler adds before it
        /// raises an action.
        /// </summary>
        public override string GetExceptionName()
        {
            return "PublisherError";
        }

        /// <summary>
        /// Both the init-publisher handler and the session-connect handler in PublisherViewModel
        /// store their event args under this one key.
        /// </summary>
        public override string GetInnerExceptionName()
        {
            return "PublisherInnerError";
        }
    }
}
