/*
 * Supplies the error text for the screen shown when patient consent could not be validated. It
 * keeps the behaviour of ErrorViewModel and overrides only the title and the message. The title is
 * null. The message is the ErrorStatus recorded on the shared OpenTokService when one is set,
 * otherwise the localized string for the fixed ID below.
 */
using Prism.Events;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class ConsentFailedViewModel : ErrorViewModel, IConsentFailedViewModel
    {
        public ConsentFailedViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        public override ObjectName GetErrorTitle()
        {
            return null;
        }

        public override ObjectName GetErrorMessage()
        {
            // The null-conditional covers both a missing OpenTokService and a missing status, so
            // either case falls back to the localized string instead of throwing.
            if (OpenTokService?.ErrorStatus is null)
            {
                return GetString(RunTimeStringIDs.NoInternetConnection);
            }

            return OpenTokService.ErrorStatus;
        }

        private static class RunTimeStringIDs
        {
            public const string NoInternetConnection = "10633";
        }
    }
}
