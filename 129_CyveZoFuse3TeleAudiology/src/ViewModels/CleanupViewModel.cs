/*
 * Ends a tele-audiology session in a CefSharp-hosted view. Initialize shows and enables the shared
 * start button without progress, re-enables "Home" when the context carries "IsRebootDevices", and
 * publishes the session event after asking all dialogs to close. Once the browser is ready, it
 * ends the OpenTok session, marks the fitting session as not in tele-audiology, publishes the
 * event again, and disposes the OpenTok wrapper. CheckIfDisposed is called both directly and from
 * the publisher-connection change handler. _IsContextRaised makes sure the wrapper disposal and
 * RaiseActionPerformed happen only once.
 */
using CefSharp;
using CyveZo.Fuse2.OpenTokService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using Prism.Events;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public class CleanupViewModel : CefSharpBaseViewModel, ICleanupViewModel
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IMenuService _MenuService;
        /// <summary>
        /// Set once CheckIfDisposed has raised the context; it blocks a second raise from the
        /// direct call or the event handler.
        /// </summary>
        private bool _IsContextRaised = false;

        public CleanupViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IComponentFactory componentFactory,
            IPresentationFactory presentationFactory,
            IBindableFactory bindableFactory,
            IBindableKeyBoard bindableKeyBoard,
            IStartViewModel startViewModel,
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IMenuService menuService
            ) : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, presentationFactory, bindableFactory, bindableKeyBoard, startViewModel)
        {
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _MenuService = menuService;
        }

        public override void Initialize()
        {
            base.Initialize();
            InitializeStartButton();

            // Only the presence of the key is checked, not its value.
            if (this.Context.Parameters.Has("IsRebootDevices"))
            {
                _MenuService?.EnableMenu("Home");
            }

            if (this.CyveZoDialogService != null)
            {
                // The publish is chained after the close-all-dialogs request through Await, rather
                // than running alongside it.
                this.CyveZoDialogService.RaiseRequestCloseAllDialogsAsync().Await(() => PublishTeleAudiologySessionEvent().Await());
            }
            else
            {
                PublishTeleAudiologySessionEvent().Await();
            }
        }

        public override async System.Threading.Tasks.Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            await base.InitializeWebBrowser(webBrowser);
            // The subscription is made before the session is ended and the wrapper disposed, so a
            // publisher disconnect raised during those steps reaches CheckIfDisposed.
            SubscribeToEvents();
            this.OpenTokService.EndSession();
            _SessionPropertiesHandler.SetTAIsInSession(false);
            await PublishTeleAudiologySessionEvent();
            await this.OpenTokJSWrapperViewModel.OpenTokTeleAudiology.Dispose();
            // The direct check covers the case where the publisher is already disconnected and no
            // change event will follow.
            await CheckIfDisposed();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Detaches the handler attached in InitializeWebBrowser; the null check matches the
            // one used when subscribing.
            UnsubscribeToEvents();
        }

        private void InitializeStartButton()
        {
            this.StartViewModel.StartButton.IsVisible = true;
            this.StartViewModel.StartButton.IsEnabled = true;
            this.StartViewModel.SetStartButtonProgressVisibility(false);
        }

        private void SubscribeToEvents()
        {
            if (this.OpenTokJSWrapperViewModel != null)
            {
                this.OpenTokJSWrapperViewModel.IsPublisherConnectedChanged += OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
            }
        }

        private void UnsubscribeToEvents()
        {
            if (this.OpenTokJSWrapperViewModel != null)
            {
                this.OpenTokJSWrapperViewModel.IsPublisherConnectedChanged -= OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
            }
        }

        private void OpenTokJSWrapperViewModel_IsPublisherConnectedChanged(object sender, EventArgs e)
        {
            // The event handler returns void, so the async check is run through Await.
            CheckIfDisposed().Await();
        }

        private async Task CheckIfDisposed()
        {
            // The flag is set before the await, so a handler call made while RaiseActionPerformed
            // is pending finds it already true and returns.
            if (_IsContextRaised == false && this.OpenTokJSWrapperViewModel.IsPublisherConnected == false)
            {
                _IsContextRaised = true;
                this.OpenTokJSWrapperViewModel.Dispose();
                await this.Context.RaiseActionPerformed();
            }
        }

        internal static class RunTimeStringIDs
        {
            public const string StartTA = "10195";
        }
    }
}
