/*
 * Supplies the error text for the screen shown when creating a session fails. Like the other error
 * view models, it keeps ErrorViewModel's behaviour and returns no title. The message is the
 * ErrorStatus recorded on the shared OpenTokService, or a localized fallback looked up by a fixed
 * ID when no status exists.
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
    public sealed class CreateSessionFailedViewModel : ErrorViewModel, ICreateSessionFailedViewModel
    {
        public CreateSessionFailedViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        public override ObjectName GetErrorTitle()
        {
            return null;
        }

        public override ObjectName GetErrorMessage()
        {
            // Going through the null-conditional avoids a NullReferenceException when
            // OpenTokService itself is not set; the fallback string is shown instead.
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
