/*
 * Supplies the error text for the screen shown when sign-in fails. It keeps ErrorViewModel's
 * behaviour and returns no title. The message is the ErrorStatus left on the shared
 * OpenTokService, or a localized fallback looked up by a fixed ID when there is no status.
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
    public sealed class SignInFailedViewModel : ErrorViewModel, ISignInFailedViewModel
    {
        public SignInFailedViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        public override ObjectName GetErrorTitle()
        {
            return null;
        }

        public override ObjectName GetErrorMessage()
        {
            // Checks both a missing OpenTokService and a missing status through the
            // null-conditional, so neither case throws and both show the fallback.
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
