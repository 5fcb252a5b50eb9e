/*
 * Supplies the parameter keys "SubscriberError" and "SubscriberInnerError" that the shared OpenTok
 * error screen uses for the subscriber step. It mirrors PublisherFailedViewModel, and no other
 * behavior is added. The keys must match those under which the subscriber's exceptions are stored
 * in Context.Parameters.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Events;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class SubscriberFailedViewModel : OpenTokErrorViewModel, ISubscriberFailedViewModel
    {
        public SubscriberFailedViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        /// <summary>
        /// This is the outer-exception key, the counterpart of "PublisherError".
        /// </summary>
        public override string GetExceptionName()
        {
            return "SubscriberError";
        }

        /// <summary>
        /// This is the inner-exception key, the counterpart of "PublisherInnerError".
        /// </summary>
        public override string GetInnerExceptionName()
        {
            return "SubscriberInnerError";
        }
    }
}
