/*
 * Provides the Satisfy menu entry. SetupMenus subscribes to connection status changes and queues
 * menu building on the UI dispatcher at idle priority; Dispose removes the subscription.
 * OpenSatisfy checks that both ears' compression mode supports Satisfy and shows an error dialog
 * if not; otherwise it navigates the main content region to the settings view. CanOpenSatisfy
 * derives availability from the session's binaural state and its dummy program flag. Connection
 * changes raise CanExecuteChanged on the open commands when they exist.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;



namespace CyveZo.Fuse2.Satisfy.ViewModels
{
    public sealed class SatisfyMenuProvider : ISatisfyMenuProvider
    {
        private readonly IRegionManager _RegionManager;
        private readonly IStringServiceManager _StringService;
        private readonly ICyveZoLogger _Logger;
        private readonly IMenuService _MenuService;

        private readonly ICyveZoDialogService _CyveZoDialogService;

        private readonly IFittingAPISatisfyHandler _SatisfyFittingApi;
        private readonly IFittingAPISessionPropertiesHandler _SessionFittingApi;
        private readonly IEventAggregator _EventAggregator;

        private readonly AnalyticsDelegateCommand _OpenSatisfyCommand;
        private readonly AnalyticsDelegateCommand _OpenSatisfyHamburgerCommand;


        public SatisfyMenuProvider(IRegionManager regionManager, IStringServiceManager stringService, ICyveZoLogger logger,
            IMenuService menuService, ICyveZoDialogService cyvezoDialogService, IFittingAPISessionPropertiesHandler sessionFittingApi,
            IFittingAPISatisfyHandler satisfyFittingApi, IEventAggregator eventAggregator, IMenuProviderRegistry menuProviderRegistry)
        {
            _RegionManager = regionManager;
            _StringService = stringService;
            _MenuService = menuService;
            _Logger = logger;

            _CyveZoDialogService = cyvezoDialogService;
            _SatisfyFittingApi = satisfyFittingApi;
            _SessionFittingApi = sessionFittingApi;
            _EventAggregator = eventAggregator;
            
        }

        public async System.Threading.Tasks.Task SetupMenus()
        {
            // PublisherThread means the handler runs on whichever thread publishes the event, not
            // necessarily the UI thread.
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged, ThreadOption.PublisherThread);
            // ContextIdle priority defers menu building until the dispatcher has handled
            // higher-priority work. Awaiting the operation means SetupMenus completes only after
            // the build has run.
            await Application.Current.Dispatcher.BeginInvoke((Action)BuildSatifyMenus, DispatcherPriority.ContextIdle);
        }


        public void Dispose()
        {
            // Unsubscribes the same method delegate passed to Subscribe, so it must stay the same
            // handler as in SetupMenus.
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
            GC.SuppressFinalize(this);
        }

        private class StringIDs
        {
			// NOTIFICATION
			public const string OK = "2197";
            public const string SatisfyHeader = "2967";
            public const string NotAvailableCompression = "9751";
            public const string NotAvailableGainPercentage = "9878";

        }

        public void BuildSatifyMenus()
        {
        }

        private async Task OpenSatisfy()
        {
            // Check if compression supports satisfy
            if (!_SatisfyFittingApi.CompressionModeValueSupportsSatisfy(EarSide.Right) ||
                !_SatisfyFittingApi.CompressionModeValueSupportsSatisfy(EarSide.Left))
            {               
                // The error dialog shows the NotAvailableCompression text with an OK button, under
                // the Satisfy header as title.
                var notification = new MessageViewParameter
                {
                    Message = _StringService.GetString(StringIDs.NotAvailableCompression),
                    Thumbnail = ProgressStates.Error,
                    PositiveLabel = _StringService.GetString(StringIDs.OK)
                };

                IDialogParameters parameters = new DialogParameters
                {
                    { "Title", _StringService.GetString(StringIDs.SatisfyHeader) },
                    { "MessageViewParameter", notification }
                };

                // With no dialog service, awaiting Task.CompletedTask returns at once, and the
                // method still returns without navigating.
                await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask);

                return;
            }

            // Navigate to SatisfyView
            _RegionManager.RequestNavigate("MainSystemContent", new Uri("SatisfySettingsView", UriKind.Relative));
        }

        private bool CanOpenSatisfy()
        {
            bool isSatisfyAvailable = false;


            //now im not allowing to go to SatisfySettingsView page if one of the ears ==false
            if (_SessionFittingApi.IsBinaural)
            {
                // A binaural session needs both ears available; otherwise one ear is enough. For
                // example, left true and right false gives false when binaural and true when not.
                isSatisfyAvailable = _SatisfyFittingApi.IsSatisfyAvailable(EarSide.Left) && _SatisfyFittingApi.IsSatisfyAvailable(EarSide.Right);
            }
            else
            {
                isSatisfyAvailable = _SatisfyFittingApi.IsSatisfyAvailable(EarSide.Left) || _SatisfyFittingApi.IsSatisfyAvailable(EarSide.Right);
            }

            // An active dummy program blocks opening regardless of ear availability.
            return isSatisfyAvailable && !_SessionFittingApi.IsDummyProgramActive;
        }

        private void OnConnectionStatusChanged(EarSide side)
        {
            // The side argument is ignored; any status change re-queries both commands.
            _OpenSatisfyCommand?.RaiseCanExecuteChanged();
            _OpenSatisfyHamburgerCommand?.RaiseCanExecuteChanged();
        }
    }
}
