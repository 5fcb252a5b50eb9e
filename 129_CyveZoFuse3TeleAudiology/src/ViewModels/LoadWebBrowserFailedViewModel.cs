/*
 * Shows the error for an embedded browser page that failed to load. On navigation it reads the
 * CefSharp LoadErrorEventArgs stored in the context parameters under IsBrowserLoadedError.
 * GetErrorMessage then shows that error's text, or the localized fallback when no error or no text
 * was stored. OnNavigatedTo must therefore run before the message is requested.
 */
using CefSharp;
using Prism.Events;
using Prism.Regions;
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
    public sealed class LoadWebBrowserFailedViewModel : ErrorViewModel, ILoadWebBrowserFailedViewModel
    {
        private LoadErrorEventArgs _Error;

        public LoadWebBrowserFailedViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, ICyveZoLogger logger)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory, logger)
        {
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The null-conditional leaves _Error null when the indexer yields null, and
            // GetErrorMessage treats that as the fallback case.
            _Error = Context.Parameters["IsBrowserLoadedError"]?.GetValueAs<LoadErrorEventArgs>();
        }

        public override ObjectName GetErrorTitle()
        {
            return null;
        }

        public override ObjectName GetErrorMessage()
        {

            if (_Error is null || _Error.ErrorText is null)
            {
                return GetString(RunTimeStringIDs.NoInternetConnection);
            }

            // Wraps the raw error text directly rather than looking it up through GetString.
            return new ObjectName(-1, _Error.ErrorText);
        }

        private static class RunTimeStringIDs
        {
            public const string NoInternetConnection = "10633";
        }
    }
}
