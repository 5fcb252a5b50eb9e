/*
 * Drives the full-screen instrument restore flow and its close path. The constructor disables the
 * window's close button. Initialize records the currently connected side and gives the layout a
 * close command and a restore command. InitializeAsync prepares the reset handler, then clears
 * IsInitalizing and enables close. Both commands are blocked while IsInitalizing, IsRestoring or
 * IsClosing is true. Restoring connects to the chosen instrument, resets it to factory and reports
 * progress to the content view model. Closing removes the fitting for both sides, loads from the
 * host and navigates to the index page.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
    public class RestoreInstrumentViewModel : FullScreenViewModel, IRestoreInstrumentViewModel
    {
        private IFittingAPIDeviceResetHandler _DeviceResetHandler;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IRestoreContentViewModel _RestoreContentViewModel;
        private ISystemStateService _SystemStateService;
        private IRestoreInstrumentsLayout _ScreenLayout;
        private IFittingAPIHostHandler _HostHandler;
        private Task _DeviceResetTask = Task.CompletedTask;
        /// <summary>
        /// Connected side captured in Initialize. OnRestore checks the user's choice against this
        /// value, not against the current connection.
        /// </summary>
        private EarSide _InitiallyConnectedSide;
        private ICyveZoWindow _CyveZoWindow;
        private readonly IRegionManager _RegionManager;
        private readonly IWebpageActionRequest _WebActionRequest;
        
        public bool IsInitalizing
        {
            get => _IsInitalizing;
            set => SetProperty(ref _IsInitalizing, value);
        }
        /// <summary>
        /// Starts true, so both commands stay disabled until InitializeAsync finishes.
        /// </summary>
        private bool _IsInitalizing = true;

        public bool IsRestoring
        {
            get => _IsRestoring;
            set => SetProperty(ref _IsRestoring, value);
        }
        private bool _IsRestoring;

        public bool IsClosing
        {
            get => _IsClosing;
            set => SetProperty(ref _IsClosing, value);
        }
        private bool _IsClosing;

        #region Constructor

        public RestoreInstrumentViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IRestoreInstrumentsLayout screenLayout,
        IFittingAPIDeviceResetHandler fittingAPIDeviceResetHandler, IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
        IRestoreContentViewModel restoreContentViewModel, ISystemStateService systemStateService, ICyveZoWindow cyvezoWindow, IRegionManager regionManager, IWebpageActionRequest webpageActionRequest) : base(stringService, cyvezoDialogService, screenLayout)
        {
            _DeviceResetHandler = fittingAPIDeviceResetHandler;
            _SessionHandler = sessionProperties;
            _ConnectionHandler = connectionHandler;
            _RestoreContentViewModel = restoreContentViewModel;
            _SystemStateService = systemStateService;
            _HostHandler = hostHandler;

            _CyveZoWindow = cyvezoWindow;
            _CyveZoWindow.IsCloseEnabled = false;
            _RegionManager = regionManager;
            _WebActionRequest = webpageActionRequest;
        }

        public override void Initialize()
        {
            base.Initialize();
            
            _InitiallyConnectedSide = _ConnectionHandler.ConnectedSide;

            // Relies on ScreenLayout being an IRestoreInstrumentsLayout; if the as-cast yields
            // null, the next call throws NullReferenceException.
            _ScreenLayout = ScreenLayout as IRestoreInstrumentsLayout;
            // ObservesProperty makes each command re-evaluate CanExecute whenever one of the three
            // flags changes, so both buttons follow the flags.
            _ScreenLayout.Initialize(new DelegateCommand(async () => await OnClose(), 
                                CanClose).ObservesProperty(() => IsRestoring).ObservesProperty(() => IsClosing).ObservesProperty(() => IsInitalizing),              
                                    new DelegateCommand(async () => await OnRestore(), CanRestore).ObservesProperty(() => IsRestoring).ObservesProperty(() => IsClosing).ObservesProperty(() => IsInitalizing),                    
                                _RestoreContentViewModel);
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // IsInitalizing is cleared only after this await completes. If it throws, the flag
            // stays true and neither command becomes executable.
            await _DeviceResetHandler.IntializeDeviceReset();
            IsInitalizing = false;

            // Goes through RunOnUIThread so the window property is set on the dispatcher thread,
            // whichever thread this continuation runs on.
            await RunOnUIThread(() => 
            {
                _CyveZoWindow.IsCloseEnabled = true; 
            });
        }

        #endregion

        #region Private methods

        private bool CanRestore()
        {
            return !IsRestoring && !IsClosing && !IsInitalizing;
        }

        private bool CanClose()
        {
            return !IsRestoring && !IsClosing && !IsInitalizing;
        }

        private async Task OnClose()
        {
            IsClosing = true;

            // Removes the fitting for both ears, then loads from the host. Navigation happens only
            // after both complete, and an exception from either one skips it.
            await _SessionHandler.RemoveFittingForSideAsync(EarSide.Both).ConfigureAwait(false);            
            await _HostHandler.LoadFromHost().ConfigureAwait(false);

            _WebActionRequest.NavigateTo(WebNavigation.Index);
        }

        private async Task OnRestore()
        {
            // Close stays disabled for the whole restore and is enabled again at the end, even
            // when no side is selected.
            _CyveZoWindow.IsCloseEnabled = false;
            var side = _RestoreContentViewModel.GetSelectedEarSide();

            if (side != EarSide.None)
            {
                IsRestoring = true;
                // Starts as ConnectFailed, so when _InitiallyConnectedSide.ContainsSide(side) is
                // false, Failed is shown without contacting any instrument.
                var connectionResult = CommunicationStatusMessage.ConnectFailed;

                if (_InitiallyConnectedSide.ContainsSide(side))
                {
                    //Show Resetting status to user
                    _RestoreContentViewModel.SetRestoreProgressStatus(RestoreProgressStatus.Restoring);

                    await _DeviceResetTask.ConfigureAwait(false);

                    //Restore
                    connectionResult = await RestoreHearingInstrument(side).ConfigureAwait(false);
                }

                // Any result other than Success maps to Failed, including GeneralError from a
                // caught exception.
                var success = connectionResult == CommunicationStatusMessage.Success;
                _RestoreContentViewModel.SetRestoreProgressStatus(success ? RestoreProgressStatus.Successful : RestoreProgressStatus.Failed);
                IsRestoring = false;
            }

            //we have to wait here --- else device could be still resetting and opening all the views again.
            //this will delay the reenabling of the close button.
            await RunOnUIThread(() =>
            {
                _CyveZoWindow.IsCloseEnabled = true;                
            });
        }

        /// <summary>
        /// Connects to the chosen side over the current communication device and, only if that
        /// returns Success, resets it to factory; otherwise the connect result is returned
        /// unchanged. E.g. a connect Success followed by a reset Success gives Success, while a
        /// failed connect skips the reset.
        /// </summary>
        private async Task<CommunicationStatusMessage> RestoreHearingInstrument(EarSide side)
        {
            try
            {
                //Connect to selected hearing instrument
                var result = await _DeviceResetHandler.ConnectInstrumentToReset(side, _ConnectionHandler.CurrentCommunicationDevice).ConfigureAwait(true);

                //Connection approved, reset to factory
                if (result == CommunicationStatusMessage.Success)
                {
                    result = await _DeviceResetHandler.ResetInstrumentToFactory().ConfigureAwait(true);
                }

                return result;
            }
            catch (Exception)
            {
                // On an exception, close is enabled again here and GeneralError is returned
                // instead of rethrowing, so OnRestore still reports Failed and clears IsRestoring.
                await RunOnUIThread(() => 
                {
                    _CyveZoWindow.IsCloseEnabled = true;
                });
                return CommunicationStatusMessage.GeneralError;
            }
        }

        /// <summary>
        /// make sure the Action is performed on the UI-Thread
        /// </summary>
        private async Task RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            // A null action is ignored. On the dispatcher thread the action runs synchronously.
            // From another thread it is queued with BeginInvoke at the given priority, Send by
            // default, and the returned operation is awaited so the caller resumes after it has
            // run.
            if (null != action)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    await Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }
        #endregion
    }
}
