/*
 * Drives the main instrument details screen. It builds a shared InstrumentsContext holding one
 * ProductViewmodel per ear, exposes it to child views through RegionContext, and rebuilds it when
 * connection, host-load, read, product-activation, product-cleared or read-status events arrive.
 * Initialize must run first: it creates the context, subscribes to those events and prunes the
 * navigation tree. InitializeAsync then asks whether the instruments' major firmware is supported
 * in the cloud, which enables SaveCommand and fills a tooltip. Navigation away can be diverted to
 * a DFS calibration view, and Dispose unsubscribes before it releases the context.
 */
using Microsoft.Xaml.Behaviors.Core;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Instruments;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
  public class InstrumentDetailsMainViewModel : BaseViewModel, IConfirmNavigationRequest, INavigationAware
  {
    /// <summary>
    /// View name passed to the region manager when ConfirmNavigationRequest diverts navigation to
    /// calibration.
    /// </summary>
    private const string DFSCalibrationView = "DFSCalibrationView";
    private readonly IPatternFactory _PatternFactory;
    private readonly IComponentFactory _ComponentFactory;
    private readonly IPresentationFactory _PresentationFactory;
    private readonly IBindableFactory _BindableFactory;
    private readonly IFittingAPIPhysicalPropertiesHandler _PhysicalProperties;
    private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
    private readonly ICloudServices _CloudServices;
    private IConfigMan _ConfigMan;
    private IFittingAPISessionPropertiesHandler _SessionHandler;
    private IFittingAPIDfsCalibrationHandler _CalibrationHandler;
    private IEventAggregator _EventAggregator;
    private IRegionManager _RegionManager;
    private ICyveZoLogger _Logger;
    private IFittingAPIConnectionHandler _ConnectionHandler;
    private ISyneNia _SyneNia;
    private ObjectName _CloudMajorFirmwareVersionNotSupportedToolTip;
    /// <summary>
    /// Starts false, so SaveCommand stays disabled until RefreshCloudMajorFirmwareVersion has run
    /// and reported support.
    /// </summary>
    private bool _IsCloudMajorFirmwareVersionSupported;
    private InstrumentsContext _RegionContext;
    private bool _CanNavigate;

    public ObjectName CloudMajorFirmwareVersionNotSupportedToolTip { get => _CloudMajorFirmwareVersionNotSupportedToolTip; set => SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value); }

    public bool IsCloudMajorFirmwareVersionSupported { get => _IsCloudMajorFirmwareVersionSupported; set => SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value); }

    public InstrumentsContext RegionContext { get => _RegionContext; set => SetProperty(ref _RegionContext, value); }

    /// <summary>
    /// Set true once modules are loaded, either in the constructor or by ModulesLoadedEvent;
    /// nothing in this class sets it back to false.
    /// </summary>
    public bool CanNavigate { get => _CanNavigate; set => SetProperty(ref _CanNavigate, value); }

    public ICommand SaveCommand { get; private set; }
    public ObservableCollection<CyveZoMenuItem> MenuItems { get; set; }

    public ObservableCollection<NavigationItem> NavigationItems { get; set; }

    public InstrumentDetailsMainViewModel(
      IConfigMan configMan,
      IFittingAPISessionPropertiesHandler sessionHandler,
      ICyveZoLogger logger,
      IStringServiceManager stringService,
      IEventAggregator eventAggregator,
      IRegionManager regionManager,
      ISyneNia syneNia,
      IFittingAPIConnectionHandler connectionHandler,
      IFittingAPIDfsCalibrationHandler calibrationHandler,
      IPatternFactory patternFactory,
      IComponentFactory componentFactory,
      IPresentationFactory presentationFactory,
      IBindableFactory bindableFactory,
      ICloudServices cloudServices,
      IFittingAPIPhysicalPropertiesHandler physicalProperties,
      IModuleCatalog moduleCatalog,
      IFittingAPICrosBiCrosHandler crosBiCrosHandler,
      ICyveZoDialogService cyvezoDialogService,
      IFittingAPIHostHandler hostHandler,
      IPreferenceService preferenceService)
      : base(stringService)
    {
      this._ConfigMan = configMan;
      this._SessionHandler = sessionHandler;
      this._EventAggregator = eventAggregator;
      this._RegionManager = regionManager;
      this._SyneNia = syneNia;
      this._Logger = logger;
      this._ConnectionHandler = connectionHandler;
      _CalibrationHandler = calibrationHandler;
      this._PatternFactory = patternFactory;
      this._ComponentFactory = componentFactory;
      this._PresentationFactory = presentationFactory;
      this._BindableFactory = bindableFactory;
      this._CloudServices = cloudServices;
      this._PhysicalProperties = physicalProperties;
      this._CrosBiCrosHandler = crosBiCrosHandler;
      _ConnectionHandler = connectionHandler;
      MenuItems = new ObservableCollection<CyveZoMenuItem>();
      // The tree is seeded from the "Instruments" navigation items, and InitializeVisibleTabs may
      // later remove entries from this same collection.
      NavigationItems = new ObservableCollection<NavigationItem>(syneNia?.GetNavigationItems("Instruments"));

      // CanSave is queried again whenever IsCloudMajorFirmwareVersionSupported changes, because
      // the command observes that property.
      SaveCommand = new AnalyticsDelegateCommand(
        () => { Save().Await(); },
        CanSave,
        InstrumentsAutomationIds.SaveAction,
        Category.UI).ObservesProperty(() => IsCloudMajorFirmwareVersionSupported);

      // Passes RunTimeStringIDs to the base class; those IDs are later looked up through GetString
      // when the firmware tooltip is built.
      AddStrings(typeof(RunTimeStringIDs));

      // If the catalog already reports all modules loaded, CanNavigate is set here, because the
      // ModulesLoadedEvent subscription is only made later, in Initialize.
      if (moduleCatalog is CyveZoModuleConfigurationCatalog moduleConfigurationCatalog)
      {
        if (moduleConfigurationCatalog.AreAllModulesLoaded)
        {
          OnModulesLoadedEvent(null);
        }
      }
    }

    /// <summary>
    /// Initialize view model
    /// </summary>
    public override void Initialize()
    {
      base.Initialize();

      // The context is built before subscribing, so any event that arrives later replaces an
      // existing context. Tabs are pruned last, using the session's active products.
      InitializeContext();

      SubscribeToEvents();
      InitializeVisibleTabs();
    }

    /// <summary>
    /// Initialize view model Async
    /// </summary>
    public override async Task InitializeAsync()
    {
      await base.InitializeAsync().ConfigureAwait(true);
      // Runs after the base initialization; until it completes, Save stays disabled.
      await this.RefreshCloudMajorFirmwareVersion();
    }

    /// <summary>
    /// This is to hide tab items where not important
    /// </summary>
    private void InitializeVisibleTabs()
    {
      // Removal is one-way: no code in this class adds a removed item back.
      if (ProductHasNoGainAdjustmentProperties())
      {
        RemoveNavigationItem("GainAdjustmentProperties");
      }
    }

    /// <summary>
    /// Check if hearing instrument used supports gain adjustment
    /// </summary>
    /// <returns>if gain adjustment properties is supported in the feature</returns>
    private bool ProductHasNoGainAdjustmentProperties()
    {
      // True when either ear has an active product whose ProductStore has a null BandQtyList. For
      // example, a left product with a list and a right product without one gives true. With no
      // active product on either side it returns false, and the tab stays.
      return (_SessionHandler.LeftActiveProduct != null && _SessionHandler.LeftActiveProduct.ProductStore.BandQtyList == null) ||
             (_SessionHandler.RightActiveProduct != null && _SessionHandler.RightActiveProduct.ProductStore.BandQtyList == null);
    }

    /// <summary>
    /// Remove a navigation item from tree navigation
    /// </summary>
    /// <param name="navigationId">page id fo be removed</param>
    private void RemoveNavigationItem(string navigationId)
    {
      // If no item has this ID, FirstOrDefault yields null and Remove finds nothing to remove, so
      // the collection is unchanged.
      var item = NavigationItems.FirstOrDefault(x => x.NavigationID == navigationId);
      NavigationItems.Remove(item);
    }

    /// <summary>
    /// Dispose context
    /// </summary>
    private void DisposeContext()
    {
      // Disposes both product view models and clears the backing field directly rather than
      // through RegionContext, so no change notification is raised for the intermediate null.
      if (_RegionContext != null)
      {
        _RegionContext.LeftProduct?.Dispose();
        _RegionContext.LeftProduct = null;

        _RegionContext.RightProduct?.Dispose();
        _RegionContext.RightProduct = null;

        _RegionContext = null;
      }
    }

    /// <summary>
    /// Function is to initialize context to be shared across views
    /// </summary>
    private void InitializeContext()
    {
      // The old product view models are disposed before the new ones replace them, so each rebuild
      // releases the previous pair.
      DisposeContext();
      // The local named leftProduct is built for EarSide.Right and stored as RightProduct, and
      // rightProduct is built for EarSide.Left and stored as LeftProduct, so each side of the
      // context matches its ear.
      var leftProduct = new ProductViewmodel(_ConfigMan, _SessionHandler, EarSide.Right, StringService, _EventAggregator, _ConnectionHandler, _PatternFactory, _ComponentFactory, _PresentationFactory, _BindableFactory, _PhysicalProperties,_CrosBiCrosHandler,_Logger);
      var rightProduct = new ProductViewmodel(_ConfigMan, _SessionHandler, EarSide.Left, StringService, _EventAggregator, _ConnectionHandler, _PatternFactory, _ComponentFactory, _PresentationFactory, _BindableFactory, _PhysicalProperties, _CrosBiCrosHandler, _Logger);

      // Assigning through the property raises change notification, so views bound to the context
      // receive the new instance; both products are then refreshed.
      RegionContext = new InstrumentsContext()
      {
        RightProduct = leftProduct,
        LeftProduct = rightProduct,
      };

      RegionContext.RightProduct?.Refresh();
      RegionContext.LeftProduct?.Refresh();
    }

    /// <summary>
    /// Function is to subscribe to relevant events for updating view model
    /// </summary>
    private void SubscribeToEvents()
    {
      _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(HandleInstrumentReadCompleted);
      _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(HandleProductActivatedEvent);
      _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(HandleProductClearedEvent);
      _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HandleHostLoadCompleted);
      _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(HandleConnectionEstablished);
      // UnsubscribeToEvents mirrors this list handler for handler, so any event added here must
      // also be removed there.
      _EventAggregator.GetEvent<ModulesLoadedEvent>()?.Subscribe(OnModulesLoadedEvent);
      _EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Subscribe(OnReadStatusChanged);
    }

    /// <summary>
    /// Function is to unsubscribe to events
    /// </summary>
    private void UnsubscribeToEvents()
    {
      _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(HandleInstrumentReadCompleted);
      _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(HandleProductActivatedEvent);
      _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(HandleProductClearedEvent);
      _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HandleHostLoadCompleted);
      _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(HandleConnectionEstablished);
      _EventAggregator.GetEvent<ModulesLoadedEvent>()?.Unsubscribe(OnModulesLoadedEvent);
      _EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Unsubscribe(OnReadStatusChanged);
    }

    /// <summary>
    /// Indicates if session is a cloud session
    /// </summary>
    private bool IsCloudSession()
    {
      // Returns false when there is no session handler, which makes
      // SetCloudHIFirmwareVersionsAsync skip the cloud lookup.
      return _SessionHandler?.CanSaveFittingToCloud() ?? false;
    }

    private bool IsUserSignedIn
    {
      get
      {
        return this._SessionHandler?.IsUserSignedIn ?? false;
      }
    }

    /// <summary>
    /// Indicates if the fitting can be saved
    /// </summary>
    private bool CanSave()
    {
      return IsCloudMajorFirmwareVersionSupported;
    }

    /// <summary>
    /// Trigger begin save
    /// </summary>
    private Task Save()
    {
      // Logs the workflow step, then resolves the save invoker from the container at call time
      // instead of holding it in a field.
      CyveZoLogger.Instance.Log("Workflow:: Fitting - Save", Category.UI);
      return ContainerLocator.Container.Resolve<ISaveInvoker>().BeginSave();
    }

    /// <summary>
    /// Method to decide if save of fitting is allowed for the firmware version
    /// </summary>
    private async Task RefreshCloudMajorFirmwareVersion()
    {
      // Cloud firmware versions are fetched first, so that the session handler's support check and
      // the tooltip both read the updated values.
      await this.SetCloudHIFirmwareVersionsAsync();
      this.IsCloudMajorFirmwareVersionSupported = this._SessionHandler.IsCloudMajorFirmwareVersionSupported();
      this.SetCloudMajorFirmwareVersionNotSupportedTooltip();
    }
    private void SetCloudMajorFirmwareVersionNotSupportedTooltip()
    {
      // The tooltip is written only when firmware is unsupported; a supported result leaves
      // whatever tooltip was set earlier.
      if (!IsCloudMajorFirmwareVersionSupported)
      {
        var side = this._SessionHandler.GetCloudMajorFirmwareVersionNotSupportedSide();
        // When a single side is unsupported, the formatted tooltip shows the info text, two line
        // breaks, the "new" label with the result of GetMaximumFirmwareVersion on the cloud and
        // device versions, a line break, and the "current" label with the result of
        // GetMinimumFirmwareVersion.
        if (side.IsMonaural())
        {
          var cloudHIFirmwareVersion = side == EarSide.Left ? this._SessionHandler.LeftCloudHIFirmwareVersion : this._SessionHandler.RightCloudHIFirmwareVersion;
          var deviceFirmwareVersion = this._SessionHandler.GetDeviceFirmwareVersion(side);
          string space = " ";
          string lineBreak = Environment.NewLine;

          this.CloudMajorFirmwareVersionNotSupportedToolTip = this.GetString(GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo),
            lineBreak, lineBreak, GetString(RunTimeStringIDs.NewFirmwareVersion), space, new ObjectName(-1, this._SessionHandler.GetMaximumFirmwareVersion(cloudHIFirmwareVersion, deviceFirmwareVersion).ToString()), lineBreak,
            GetString(RunTimeStringIDs.CurrentFirmwareVersion), space, new ObjectName(-1, this._SessionHandler.GetMinimumFirmwareVersion(cloudHIFirmwareVersion, deviceFirmwareVersion).ToString()));
        }
        else if (side.IsBinaural())
        {
          this.CloudMajorFirmwareVersionNotSupportedToolTip = GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo);
        }
      }
    }

    public async Task SetCloudHIFirmwareVersionsAsync()
    {
      // The remote firmware service is queried only for a cloud session with a signed-in user;
      // otherwise the session's cloud firmware versions are left as they are.
      if (IsCloudSession() && IsUserSignedIn)
      {
        var lastFittedHearingInstruments = this._SessionHandler.GetLastFittedHearingInstrumentDataModels(true);
        // ConfigureAwait(true) resumes on the caller's synchronization context before the session
        // handler is updated.
        var cloudHIDataModels = await this._CloudServices.RemoteFirmwareUpdateServices.GetCloudHIDataModelCollection(lastFittedHearingInstruments).ConfigureAwait(true);
        this._SessionHandler.SetCloudHIFirmwareVersions(cloudHIDataModels);
      }
    }

    /// <summary>
    /// This handler and the four below each discard the current context and build a new one, fully
    /// resetting both product view models.
    /// </summary>
    private void HandleConnectionEstablished(EarSide obj)
    {
      this.InitializeContext();
    }

    private void HandleHostLoadCompleted(EventArgs e)
    {
      this.InitializeContext();
    }

    private void HandleInstrumentReadCompleted(EventArgs obj)
    {
      InitializeContext();
    }

    private void HandleProductActivatedEvent(EventArgs<EarSide> obj)
    {
      InitializeContext();
    }

    private void HandleProductClearedEvent(EventArgs<EarSide> obj)
    {
      InitializeContext();
    }

    private void OnReadStatusChanged(Tuple<object, int?, bool> args)
    {
      InitializeContext();
      // The context is rebuilt on every status change, but the cloud firmware check runs again
      // only when the tuple has a non-null second item and a true third item.
      if (args is not null && args.Item2 is not null && args.Item3)
      {
        RefreshCloudMajorFirmwareVersion().Await();        
      }
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      // In Prism, returning false makes the region create a new view instead of reusing this one;
      // reuse happens only while the session has a valid fitted product.
      return this._SessionHandler.HasValidFittedProduct();
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
      // When DFS calibration is recommended and no auto fit is running, the pending navigation is
      // cancelled. The flag is then cleared before the calibration view opens in the whole setup
      // region, so this check does not divert the next request unless the flag is set again.
      if (_CalibrationHandler.IsDFSCalibrationRecommended && !_SessionHandler.IsInAutoFit)
      {
        continuationCallback?.Invoke(false);
        // BeginInvoke queues the new navigation to run after the current confirmation call has
        // returned, rather than inside it.
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
          _CalibrationHandler.IsDFSCalibrationRecommended = false;
          _RegionManager.NavigateTo(DFSCalibrationView).In("InstrumentSetupWholeRegion");
        });
      }
      else
      {
        continuationCallback?.Invoke(true);
      }
    }

    private void OnModulesLoadedEvent(object obj)
    {
      CanNavigate = true;
    }

    public override void Dispose()
    {
      // Unsubscribing first keeps the event handlers from rebuilding the context during or after
      // its disposal.
      UnsubscribeToEvents();
      DisposeContext();
      base.Dispose();
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// String IDs looked up through GetString; the last three build the firmware tooltip.
    /// </summary>
    public static class RunTimeStringIDs
    {
      public const string Save = "2184";
      public const string CloudMajorFirmwareVersionNotSupportedInfo = "10749";
      public const string CurrentFirmwareVersion = "10748";
      public const string NewFirmwareVersion = "10747";
    }
  }
}
