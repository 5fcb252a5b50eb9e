/*
 * Provides the text for the no-internet error screen by overriding ErrorViewModel's title and
 * message. It holds no state of its own, so every call returns the same result: no title, and the
 * localized string for the fixed ID below.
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
    public sealed class NoInternetConnectionViewModel : ErrorViewModel, INoInternetConnectionViewModel
    {
        public NoInternetConnectionViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        public override ObjectName GetErrorTitle()
        {
            // ObjectName is a reference type here, so default is null, the same empty title the
            // other error screens return.
            return default;
        }

        public override ObjectName GetErrorMessage()
        {
            return GetString(RunTimeStringIDs.NoInternetConnection);
        }

        private static class RunTimeStringIDs
        {
            public const string NoInternetConnection = "10633";
        }
    }
}
