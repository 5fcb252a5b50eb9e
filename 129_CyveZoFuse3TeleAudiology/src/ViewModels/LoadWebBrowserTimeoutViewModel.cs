/*
 * Provides the text for the browser-load timeout error screen, keeping ErrorViewModel's behaviour
 * and returning no title. Unlike the other error screens, it reads no service or parameter state.
 * The message is the localized string for the fixed ID below.
 */
using Prism.Events;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class LoadWebBrowserTimeoutViewModel : ErrorViewModel, ILoadWebBrowserTimeoutViewModel
    {
        public LoadWebBrowserTimeoutViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        public override ObjectName GetErrorTitle()
        {
            return null;
        }

        public override ObjectName GetErrorMessage()
        {
            // Returns, on every call, the same string ID that the other error screens use as their
            // fallback.
            return GetString(RunTimeStringIDs.NoInternetConnection);
        }

        private static class RunTimeStringIDs
        {
            public const string NoInternetConnection = "10633";
        }
    }
}
