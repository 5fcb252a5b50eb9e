/*
 * Hosts the physical properties page for both ears. It creates one
 * SinglePhysicalPropertiesViewModel per side and disposes and rebuilds them on connection status,
 * product activation or clearing, host load and instrument read events, and it exposes the save
 * and DFS calibration commands. Initialize subscribes to those events and builds both panels once,
 * guarded by IsInitialized; Dispose disposes the panels and unsubscribes. Every path that adds or
 * removes a panel ends in UpdateCenterPanelStatus, which sets per-side enabled state and option
 * visibility and raises the change for IsCenterPanelEnabled. Navigating away rebuilds both panels
 * from the session's current active products.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    public class GainAdjustmentPropertiesViewModel : BaseViewModel, INavigationAware
    {
        #region DesignTimeStringIDs

        /// <summary>
        /// Fallback strings, registered by AddStrings only in design mode; each pairs a key with an
        /// ObjectName that carries ID -1 and literal English text.
        /// </summary>
        internal static class DesignTimeStringIDs
        {            
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1, "Physical Properties"));
            public static readonly Tuple<string, ObjectName> CalibrateDFS = new Tuple<string, ObjectName>("CalibrateDFS", new ObjectName(-1, "Calibrate DFS"));
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1, "Right Ear"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1, "Left Ear"));
            public static readonly Tuple<string, ObjectName> OK = new Tuple<string, ObjectName>("OK", new ObjectName(-1, "OK"));            
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
        }

        #endregion DesignTimeStringIDs

        #region Private Fields

        /// <summary>
        /// View name handed to the region manager when calibration navigation happens.
        /// </summary>
        private const string DFSCalibrationView = "DFSCalibrationView";
        private readonly IPatternFactory _PatternFactory;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IPresentationFactory _PresentationFactory;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        /// <summary>
        /// Either panel can be null: after its product is cleared, between removal and rebuild, or
        /// after Dispose.
        /// </summary>
        private SinglePhysicalPropertiesViewModel? _RightSinglePhysicalPropertiesViewModel;
        private SinglePhysicalPropertiesViewModel? _LeftSinglePhysicalPropertiesViewModel;

        private IEventAggregator _EventAggregator;
        private IFittingAPIPhysicalPropertiesHandler _PhysicalPropertiesHandler;
        private IFittingAPISessionPropertiesHandler _SessionProperties;
        private IFittingAPIReconfigurationHandler _ReconfigurationHandler;
        private IFittingAPIDfsCalibrationHandler _CalibrationHandler;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private IRegionManager _RegionManager;
        private ISaveInvoker _SaveInvoker;
        private ILogger _Logger;

        #endregion

        #region Public Properties

        /// <summary>
        /// Products backing each panel. A side is null when the session has no active product for
        /// it, which makes UpdateCenterPanelStatus hide that side's options.
        /// </summary>
        public IProduct? RightProduct { get; set; }

        public IProduct? LeftProduct { get; set; }

        public SinglePhysicalPropertiesViewModel? RightSinglePhysicalPropertiesViewModel
        {
            get => _RightSinglePhysicalPropertiesViewModel;
            set => SetProperty(ref _RightSinglePhysicalPropertiesViewModel, value);
        }

        public SinglePhysicalPropertiesViewModel? LeftSinglePhysicalPropertiesViewModel
        {
            get => _LeftSinglePhysicalPropertiesViewModel;
            set => SetProperty(ref _LeftSinglePhysicalPropertiesViewModel, value);
        }

        /// <summary>
        /// Computed on every read with no backing field, so UpdateCenterPanelStatus raises its
        /// change notification by hand.
        /// </summary>
        public bool IsCenterPanelEnabled
        {
            get
            {
                // Outside the mixed connected/simulated case the center panel is always enabled.
                if (_SessionProperties.IsOneSideConnectedOneSideSimulated() == false)
                {
                    return true;
                }

                // In the mixed case both panels must exist and be enabled; a missing panel counts
                // as disabled. With only one side connected, the other panel is disabled, so this
                // yields false.
                return (RightSinglePhysicalPropertiesViewModel?.IsSideEnabled ?? false) && (LeftSinglePhysicalPropertiesViewModel?.IsSideEnabled ?? false);
            }
        }

        /// <summary>
        /// True when either side's options view model reports unsaved calibration; a null panel or
        /// options view model counts as clean.
        /// </summary>
        public bool IsCalibrationDirty
        {
            get => IsRightCalibrateNotNullAndDirty() || IsLeftCalibrateNotNullAndDirty();
        }

        #endregion

        #region ICommands

        public ICommand SaveCommand { get; private set; }

        public ICommand CalibrateDFSCommand { get; private set; }

        #endregion

        #region Constructor, Initialize and AddStrings Methods

        public GainAdjustmentPropertiesViewModel(IStringServiceManager stringServiceManager,
                                                    IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler,
                                                    IFittingAPISessionPropertiesHandler sessionProperties,
                                                    IFittingAPIReconfigurationHandler reconfigurationHandler,
                                                    IFittingAPIConnectionHandler connectionHandler,
                                                    IEventAggregator eventAggregator,
                                                    ICyveZoDialogService cyvezoDialogService,
                                                    ICyveZoLogger logger,
                                                    IRegionManager regionManager,
                                                    IFittingAPIDfsCalibrationHandler calibrationHandler,
                                                    ISaveInvoker saveInvoker,
                                                    IPatternFactory patternFactory,
                                                    IComponentFactory componentFactory,
                                                    IPresentationFactory presentationFactory,
                                                    IControlsExtendedFactory controlsExtendedFactory,
                                                    IFittingAPICrosBiCrosHandler crosBiCrosHandler) :
                                                        base(stringServiceManager, cyvezoDialogService)
        {
            AddStrings();
            _EventAggregator = eventAggregator;
            _RegionManager = regionManager;
            _PhysicalPropertiesHandler = physicalPropertiesHandler;
            _SessionProperties = sessionProperties;
            _ReconfigurationHandler = reconfigurationHandler;
            _ConnectionHandler = connectionHandler;
            _CalibrationHandler = calibrationHandler;
            _SaveInvoker = saveInvoker;
            _PatternFactory = patternFactory;
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _Logger = logger;

            // The command parameter is an optional callback that receives true only after the save
            // task has finished.
            SaveCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand<Action<bool>?>((p) => SaveCommandEx(p).Await(), CanSaveCommandEx));

            // The button passes forceCalibrate true, so once the can-execute checks pass it
            // navigates even when neither side has dirty calibration.
            CalibrateDFSCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand(() => CalibrateCommandEx(true), () => CalibrateCommandCanEx(true)));
        }
        
        /// <summary>
        /// Design mode registers the fixed English fallbacks above; at runtime the
        /// PhysicalPropertiesRunTimeStringIDs set is registered instead.
        /// </summary>
        public void AddStrings()
        {
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(PhysicalPropertiesRunTimeStringIDs));
            }
        }

        #endregion

        #region ICommands Methods
        private async Task SaveCommandEx(Action<bool>? continuationCallback = null)
        {
            // The callback runs only after the save completes; if the save throws, the exception
            // leaves here and the callback is not invoked.
            await SaveSessionAndCalibrate();
            continuationCallback?.Invoke(true);
        }

        /// <summary>
        /// Save is always offered; the callback argument is accepted only to match the command's
        /// parameter type.
        /// </summary>
        private bool CanSaveCommandEx(Action<bool>? continuationCallback = null)
        {
            bool canExecute = true;

            return canExecute;
        }

        /// <summary>
        /// Called with defaults, CalibrateCommandEx navigates only when at least one side is dirty
        /// on top of the can-execute checks. The callback is invoked with true whether or not
        /// navigation happened.
        /// </summary>
        public void Calibrate(Action<bool>? continuationCallback = null, bool forceCalibrate = false)
        {
            if (CalibrateCommandCanEx() == true)
            {
                CalibrateCommandEx();
            }
            continuationCallback?.Invoke(true);
        }

        private void CalibrateCommandEx(bool forceCalibrate = false)
        {
            if ((IsLeftCalibrateNotNullAndDirty() || IsRightCalibrateNotNullAndDirty()) || forceCalibrate)
            {
                // With the TA in session the calibration view opens in the main system content
                // region; otherwise it opens in the shell content region.
                string regionName = _SessionProperties.IsTAInSession ? RegionNames.MainSystemContent : RegionNames.ShellContent;
                _RegionManager.NavigateTo(DFSCalibrationView).In(regionName);
            }
        }

        private bool CalibrateCommandCanEx(bool forceCalibrate = false)
        {
            bool canExecute = false;
            // Requires a connected side (any value above EarSide.None), calibration fitting mode
            // and a session that can be modified; each later check can only narrow the earlier
            // result.
            canExecute = _SessionProperties.GetConnectedSide() > EarSide.None;
            canExecute = canExecute && (_SessionProperties.Mode == FittingMode.Calibration);
            canExecute = canExecute && _SessionProperties.CanModifySession;

            return canExecute;
        }

        private Task SaveSessionAndCalibrate()
        {
            // One save request covers both the database write and the DFS calibration data,
            // combined as flag values.
            return _SaveInvoker.BeginSave(SaveOptions.Database | SaveOptions.SaveDfsCalibration);            
        }
        
        private bool IsLeftCalibrateNotNullAndDirty()
        {
            // Null-safe chain: a missing panel or options view model counts as not dirty instead
            // of throwing.
            return LeftSinglePhysicalPropertiesViewModel != null && LeftSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel != null && LeftSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel.IsCalibrationDirty();
        }

        private bool IsRightCalibrateNotNullAndDirty()
        {
            return RightSinglePhysicalPropertiesViewModel != null && RightSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel != null && RightSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel.IsCalibrationDirty();
        }        

        #endregion ICommands Methods

        #region Base View Model Overrides

        public override void Initialize()
        {
            // The guard keeps repeated calls from subscribing the handlers twice and building
            // duplicate panels.
            if (IsInitialized == false)
            {
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(ConnectionStatusChanged);
                _EventAggregator.GetEvent<ProductActivatedEvent>()?.Subscribe(OnProductActivatedEvent);
                _EventAggregator.GetEvent<ProductClearedEvent>()?.Subscribe(OnProductClearedEvent);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Subscribe(OnHostLoadCompletedEvent);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Subscribe(OnInstrumentReadCompletedEvent);

                // Right side ear.
                RightProduct ??= _SessionProperties.GetActiveProduct(EarSide.Right)?.ProductStore;

                // The ??= above keeps a product assigned before Initialize and reads from the
                // session only when it is still null. The panel is created even if the product
                // stays null.
                RightSinglePhysicalPropertiesViewModel = new SinglePhysicalPropertiesViewModel(StringService, _SessionProperties, _PhysicalPropertiesHandler, _EventAggregator!, EarSide.Right, RightProduct!, 
                                                    _ConnectionHandler, _CalibrationHandler, _PatternFactory, _ComponentFactory, _PresentationFactory, _ControlsExtendedFactory, _CrosBiCrosHandler, _Logger);

                RightSinglePhysicalPropertiesViewModel?.Initialize();

                // Left side ear.
                LeftProduct ??= _SessionProperties.GetActiveProduct(EarSide.Left)?.ProductStore;

                LeftSinglePhysicalPropertiesViewModel = new SinglePhysicalPropertiesViewModel(StringService, _SessionProperties, _PhysicalPropertiesHandler, _EventAggregator!, EarSide.Left, LeftProduct!,
                                                     _ConnectionHandler, _CalibrationHandler, _PatternFactory, _ComponentFactory, _PresentationFactory, _ControlsExtendedFactory, _CrosBiCrosHandler, _Logger);

                LeftSinglePhysicalPropertiesViewModel?.Initialize();

                // Runs after both panels exist, so that in the one-side-simulated case both sides
                // get their status.
                UpdateCenterPanelStatus();

                // Snapshot of the session's modify permission at initialization; none of the event
                // handlers below refresh it.
                CanModify = _SessionProperties.CanModifySession;
                IsInitialized = true;
            }
        }

        /// <summary>
        /// This event is raised after the instrument has transmitted data from the HA (when updating EverCyvezo data).
        /// </summary>
        private void OnInstrumentReadCompletedEvent(EventArgs eventArgs)
        {
            ReloadPhysicalProperties();
        }

        /// <summary>
        /// This event is raised when a download is completed in either the TA or HA.
        /// </summary>
        private void OnHostLoadCompletedEvent(EventArgs eventArgs)
        {
            // There shouldn't currently be any processes that alter the PhysicalProperties after SessionLoaded. If this is called the best option may be to reload.
            ReloadPhysicalProperties();
        }

        private void ConnectionStatusChanged(EarSide earSide)
        {
            // Only a side that is now connected is rebuilt, with its old panel disposed first. A
            // side that disconnected keeps its panel and only has its enabled state updated below.
            if (_ConnectionHandler.ConnectedSide.ContainsSide(earSide))
            {
                RemoveSideViewModel(earSide);
                InitializeSideViewModel(earSide);
            }
            UpdateCenterPanelStatus();
        }

        private void OnProductActivatedEvent(EventArgs<EarSide> eventArgs)
        {
            // Removing before creating disposes the previous panel for that side before its
            // property is replaced.
            RemoveSideViewModel(eventArgs.Value);
            InitializeSideViewModel(eventArgs.Value);
            UpdateCenterPanelStatus();
        }

        private void OnProductClearedEvent(EventArgs<EarSide> eventArgs)
        {
            // The panel is dropped but RightProduct or LeftProduct keeps its old value;
            // UpdateCenterPanelStatus then has no panel to update for that side.
            RemoveSideViewModel(eventArgs.Value);
            UpdateCenterPanelStatus();
        }

        /// <summary>
        /// Rebuilds both panels no matter which event called it. Each product is reread without the
        /// ??= used in Initialize, so products assigned from outside are replaced by the session's
        /// current ones.
        /// </summary>
        private void ReloadPhysicalProperties()
        {
            // Right side ear.
            if (RightSinglePhysicalPropertiesViewModel != null)
            {
                RemoveSideViewModel(EarSide.Right);
            }
            RightProduct = _SessionProperties.GetActiveProduct(EarSide.Right)?.ProductStore;

            RightSinglePhysicalPropertiesViewModel = new SinglePhysicalPropertiesViewModel(StringService, _SessionProperties, _PhysicalPropertiesHandler, _EventAggregator!, EarSide.Right, RightProduct!,
                _ConnectionHandler, _CalibrationHandler, _PatternFactory, _ComponentFactory, _PresentationFactory, _ControlsExtendedFactory, _CrosBiCrosHandler, _Logger);
            RightSinglePhysicalPropertiesViewModel.Initialize();

            //Left side ear
            if (LeftSinglePhysicalPropertiesViewModel != null)
            {
                RemoveSideViewModel(EarSide.Left);
            }
            LeftProduct = _SessionProperties.GetActiveProduct(EarSide.Left)?.ProductStore;

            LeftSinglePhysicalPropertiesViewModel = new SinglePhysicalPropertiesViewModel(StringService, _SessionProperties, _PhysicalPropertiesHandler, _EventAggregator!, EarSide.Left, LeftProduct!,
                _ConnectionHandler, _CalibrationHandler, _PatternFactory,_ComponentFactory, _PresentationFactory, _ControlsExtendedFactory, _CrosBiCrosHandler, _Logger);
            LeftSinglePhysicalPropertiesViewModel.Initialize();

            UpdateCenterPanelStatus();
        }

        /// <summary>
        /// Does not dispose an existing panel, so callers remove the side first. An earSide that
        /// contains both sides rebuilds both panels.
        /// </summary>
        private void InitializeSideViewModel(EarSide earSide)
        {
            if (earSide.ContainsSide(EarSide.Right))
            {
                // Right side ear.                
                RightProduct = _SessionProperties.GetActiveProduct(EarSide.Right)?.ProductStore;
                

                RightSinglePhysicalPropertiesViewModel = new SinglePhysicalPropertiesViewModel(StringService, _SessionProperties, _PhysicalPropertiesHandler, _EventAggregator!,EarSide.Right, RightProduct!,
                    _ConnectionHandler, _CalibrationHandler, _PatternFactory, _ComponentFactory, _PresentationFactory, _ControlsExtendedFactory, _CrosBiCrosHandler, _Logger);
                RightSinglePhysicalPropertiesViewModel.Initialize();
            }

            if (earSide.ContainsSide(EarSide.Left))
            {
                //Left side ear
                LeftProduct = _SessionProperties.GetActiveProduct(EarSide.Left)?.ProductStore;

                LeftSinglePhysicalPropertiesViewModel = new SinglePhysicalPropertiesViewModel(StringService, _SessionProperties, _PhysicalPropertiesHandler, _EventAggregator!, EarSide.Left, LeftProduct!,
                    _ConnectionHandler, _CalibrationHandler, _PatternFactory, _ComponentFactory, _PresentationFactory, _ControlsExtendedFactory, _CrosBiCrosHandler, _Logger);
                LeftSinglePhysicalPropertiesViewModel.Initialize();
            }
        }

        /// <summary>
        /// Dispose comes before nulling so the old panel releases its resources; setting null
        /// through the property tells bindings the side panel is gone.
        /// </summary>
        private void RemoveSideViewModel(EarSide earSide)
        {
            if (earSide.ContainsSide(EarSide.Right) && RightSinglePhysicalPropertiesViewModel != null)
            {
                RightSinglePhysicalPropertiesViewModel.Dispose();
                RightSinglePhysicalPropertiesViewModel = null;
            }
            if (earSide.ContainsSide(EarSide.Left) && LeftSinglePhysicalPropertiesViewModel != null)
            {
                LeftSinglePhysicalPropertiesViewModel.Dispose();
                LeftSinglePhysicalPropertiesViewModel = null;
            }
        }

        private void UpdateCenterPanelStatus()
        {
            // Either panel may be missing here. The methods that clear a side, such as
            // product clearing and a rebuild after a connection change, all call this afterwards.
            if (_SessionProperties?.IsOneSideConnectedOneSideSimulated() ?? false)
            {
                // In the mixed case each panel is enabled only when its own side is connected, so
                // the simulated side shows as disabled; a null connection handler counts as not
                // connected.
                if (LeftSinglePhysicalPropertiesViewModel != null)
                {
                    LeftSinglePhysicalPropertiesViewModel.IsSideEnabled = _ConnectionHandler?.ConnectedSide.ContainsSide(EarSide.Left) ?? false;
                }
                if (RightSinglePhysicalPropertiesViewModel != null)
                {
                    RightSinglePhysicalPropertiesViewModel.IsSideEnabled = _ConnectionHandler?.ConnectedSide.ContainsSide(EarSide.Right) ?? false;
                }
            }

            // A side with no active product keeps its panel but hides that panel's options.
            if (RightProduct == null)
            {
                if (RightSinglePhysicalPropertiesViewModel?.PhysicalPropertiesOptionsSideViewModel != null)
                {
                    RightSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel.OptionsVisible = false;
                }
            }

            if (LeftProduct == null)
            {
                if (LeftSinglePhysicalPropertiesViewModel?.PhysicalPropertiesOptionsSideViewModel != null)
                {
                    LeftSinglePhysicalPropertiesViewModel.PhysicalPropertiesOptionsSideViewModel.OptionsVisible = false;
                }
            }
            // Raised last, after the per-side flags that the property reads have been set.
            RaisePropertyChanged(nameof(IsCenterPanelEnabled));
        }

        /// <summary>
        /// Disposes both panels, then removes every subscription made in Initialize, so no later
        /// event rebuilds a panel on this instance.
        /// </summary>
        public override void Dispose()
        {
            if (RightSinglePhysicalPropertiesViewModel != null)
            {
                RightSinglePhysicalPropertiesViewModel.Dispose();
                RightSinglePhysicalPropertiesViewModel = null;
            }
            if (LeftSinglePhysicalPropertiesViewModel != null)
            {
                LeftSinglePhysicalPropertiesViewModel.Dispose();
                LeftSinglePhysicalPropertiesViewModel = null;
            }            

            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(ConnectionStatusChanged);
            _EventAggregator.GetEvent<ProductActivatedEvent>()?.Unsubscribe(OnProductActivatedEvent);
            _EventAggregator.GetEvent<ProductClearedEvent>()?.Unsubscribe(OnProductClearedEvent);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Unsubscribe(OnHostLoadCompletedEvent);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Unsubscribe(OnInstrumentReadCompletedEvent);
            
            base.Dispose();
            GC.SuppressFinalize(this);
        }
        #endregion

        #region INavigationAware Methods
        /// <summary>
        /// Nothing is done on arrival; panels are built in Initialize and rebuilt when navigating
        /// away.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// <see cref="INavigationAware" />
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            //return true because phsical properties view can be reused
            return true;
        }

        /// <summary>
        /// Executed each time the view is navigated away from. Cleanupwork that must be done every time should be placed here.
        /// </summary>
        /// <inheritdoc/>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Replaces both panel instances with freshly built ones, so the reused view shows
            // panels rebuilt from the session when it is shown again.
            ReloadPhysicalProperties();
        }

        #endregion
    }
}
