/*
 * View model for an accessories page in a Prism region. It builds a shared AccessoriesContext when
 * none was supplied and lets that context request the legacy or BLE pairing dialogs through
 * delegates. It subscribes to several Prism events. Six of them, along with navigation to the
 * page, reload accessories from the session and recompute whether sliders are supported. Accessory
 * status events instead produce a snackbar with a matching icon, brush, color and localized text.
 * Initialize subscribes the handlers and Dispose removes the same set, then clears the context.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse2.Accessories.Accessories.Support;

namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels
{
  /// <summary>
  /// Implementing IRegionContextAware lets a region context be assigned from outside before
  /// Initialize runs. INavigationAware is used to refresh on arrival.
  /// </summary>
  public class AccessoriesPageViewModel : BaseViewModel, IRegionContextAware<AccessoriesContext>, INavigationAware
  {
    // Consts
    private const double DIALOG_PARAMETER_HEIGHT = 600;
    /// <summary>
    /// Width and height are passed only to the BLE pairing dialog. The legacy dialog gets only a
    /// title and the context.
    /// </summary>
    private const double DIALOG_PARAMETER_WIDTH = 600;

    // Injected services
    private readonly ICyveZoLogger _Logger;

    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly IEventAggregator _EventAggregator;
    private readonly IComponentFactory _ComponentFactory;
    private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;
    private readonly IStringServiceManager _StringServiceManager;
    private readonly IFittingAPIConnectionHandler _ConnectionHandler;

    private readonly IFittingAPIProgramsHandler _ProgramsHandler;

    private readonly IFittingAPICrosBiCrosHandler _CrosHandler;

    /// <summary>
    /// The same context instance is handed to both pairing dialogs as "DialogContext", so the
    /// dialogs and this page share one accessories state.
    /// </summary>
    private AccessoriesContext _RegionContext;

    /// <summary>
    /// A new item replaces this one for every status update. The property setter raises change
    /// notification, which lets the view show each new item.
    /// </summary>
    private MaterialSnackbarItem _MaterialSnackbarItem;

    private bool _AreAccessorySlidersSupported;


    /// <summary>
    /// Set to green for success, red for failure and blue for a cancel. When no case matches, it
    /// keeps its previous color.
    /// </summary>
    private SolidColorBrush _SnackBarForeground;

    public AccessoriesContext RegionContext
    {
      get
      {
        return this._RegionContext;
      }
      set
      {
        this.SetProperty<AccessoriesContext>(ref this._RegionContext, value, nameof (RegionContext));
      }
    }

    public MaterialSnackbarItem MaterialSnackbarItem
    {
      get
      {
        return _MaterialSnackbarItem;
      }
      set
      {
        SetProperty(ref _MaterialSnackbarItem, value, nameof(MaterialSnackbarItem));
      }
    }

    public bool AreAccessorySlidersSupported
    {
      get
      {
        return _AreAccessorySlidersSupported;
      }
      set
      {
        SetProperty(ref _AreAccessorySlidersSupported, value, nameof(AreAccessorySlidersSupported));
      }
    }

    public SolidColorBrush SnackBarForeground
    {
      get { return _SnackBarForeground; }
      set { SetProperty(ref _SnackBarForeground, value, nameof(SnackBarForeground)); }
    }

    public AccessoriesPageViewModel(
      ICyveZoLogger logger,
      ICyveZoDialogService cyvezoDialogService,
      IStringServiceManager stringServiceManager,
      IComponentFactory componentFactory,
      IFittingAPISessionPropertiesHandler sessionHandler,
      IEventAggregator eventAggregator,
      IFittingAPIAccessoriesHandler accessoriesHandler,
      IFittingAPIConnectionHandler connectionHandler,
      IFittingAPIProgramsHandler programsHandler,
      IFittingAPICrosBiCrosHandler crosHandler)
      : base(stringServiceManager, cyvezoDialogService)
    {
      _Logger = logger;
      _ComponentFactory = componentFactory;
      _SessionHandler = sessionHandler;
      _EventAggregator = eventAggregator;
      _StringServiceManager = stringServiceManager;
      _ConnectionHandler = connectionHandler;
      _ProgramsHandler = programsHandler;
      _AccessoriesHandler = accessoriesHandler;
      _CrosHandler = crosHandler;
    }

    /// <summary>
    /// Strings are registered before anything calls GetString. A context is created only when none
    /// was assigned from outside. Events are subscribed before the first page-state update.
    /// </summary>
    public override void Initialize()
    {
      base.Initialize();
      // add areas of interest that will be added to the StringService strings cache
      AddStrings(typeof(StringIDs));

      if (RegionContext == null)
      {
        InitializeRegionContext();
      }

      SubscribeToEvents();
      UpdadePageState();
    }

    /// <summary>
    /// Removes every handler that SubscribeToEvents added, then drops the context before the base
    /// class disposes.
    /// </summary>
    public override void Dispose()
    {
      UnsubscribeFromEvents();
      RegionContext = null;
      base.Dispose();
    }

    /// <summary>
    /// Returning true makes Prism reuse this instance for every navigation request to the view.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
      // Not needed
    }

    /// <summary>
    /// Reloads on each arrival, so the page reflects the session as it is when shown.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      UpdateAccessories();
    }

    private void InitializeRegionContext()
    {

      // The context is built from the same injected handlers and services that this view model
      // holds.
      RegionContext = new AccessoriesContext(this._ConnectionHandler, this._ProgramsHandler, this._SessionHandler, StringService, this._CrosHandler, _Logger, CyveZoDialogService, this._AccessoriesHandler);
      RegionContext.SetUILinkState(true);

      // These delegates let the context ask the page to open dialogs. The page keeps the decision
      // about whether a dialog may open.
      RegionContext.RequestOpenBLEPairingPopup = OnRequestOpenBLEPairingPopup;
      RegionContext.RequestOpenLegacyPairingPopup = OnRequestOpenLegacyPairingPopup;
    }

    /// <summary>
    /// Does nothing unless the session is connected and active.
    /// </summary>
    private async Task OnRequestOpenLegacyPairingPopup()
    {
      if (CanOpenLegacyAccessoriesPopup())
        await OnOpenLegacyAccessoriesPopup();
    }

    /// <summary>
    /// Opens only when the product supports the new BLE pairing, the session is connected and
    /// active, and accessories are not defeatured.
    /// </summary>
    private async Task OnRequestOpenBLEPairingPopup()
    {
      if (CanOpenBLEAccessoriesPopup())
        await OnOpenBLEAccessoriesPopup();
    }

    /// <summary>
    /// The dialog is found by its view name, which must match the name used in
    /// OnOpenLegacyAccessoriesPopup.
    /// </summary>
    private async Task CloseLegacyPairingDialogIfOpened()
    {
      var dialogIsOpen = await CyveZoDialogService.IsDialogOpenAsync("LegacyAccessoryPopupView");
      if (dialogIsOpen)
      {
        await CyveZoDialogService.RaiseRequestCloseDialogAsync("LegacyAccessoryPopupView");
      }
    }

    private Task OnOpenLegacyAccessoriesPopup()
    {
      var dialogParameters = new DialogParameters
      {
        {"Title", GetString(StringIDs.PairAccessories)},
        {"DialogContext", RegionContext},
      };

      return CyveZoDialogService.ShowDialogAsync("LegacyAccessoryPopupView", dialogParameters);
    }

    private Task OnOpenBLEAccessoriesPopup()
    {
      var dialogParameters = new DialogParameters
      {
        {"Title", StringService.GetString(StringIDs.PairBLEAccessory)},
        {"DialogContext", RegionContext},
        { "Width", DIALOG_PARAMETER_WIDTH },
        { "Height", DIALOG_PARAMETER_HEIGHT }
      };



      return CyveZoDialogService?.ShowDialogAsync("PairAccessoryBLEView", dialogParameters);
    }

    /// <summary>
    /// All three session checks must pass. The conditions are evaluated left to right and stop at
    /// the first false one.
    /// </summary>
    private bool CanOpenBLEAccessoriesPopup()
    {
      return AccessoriesHelper.IsSessionProductSupportsNewBLE(_SessionHandler)
             && AccessoriesHelper.IsConnectedActiveSession(_SessionHandler)
             && !AccessoriesHelper.AreAccessoriesDefeatured(_SessionHandler);
    }

    private bool CanOpenLegacyAccessoriesPopup()
    {
      return AccessoriesHelper.IsConnectedActiveSession(_SessionHandler);
    }

    /// <summary>
    /// Slider support simply mirrors the session's IsWirelessSupported flag. It is recomputed on
    /// Initialize and on every accessory reload.
    /// </summary>
    private void UpdadePageState()
    {
      AreAccessorySlidersSupported = _SessionHandler.IsWirelessSupported;
    }

    /// <summary>
    /// A legacy accessory is any accessory that AccessoriesHelper does not classify as BLE type.
    /// </summary>
    private bool IsLegacyAccessory(WirelessAccessory wAcc)
    {
      return !AccessoriesHelper.IsBleTypeAccessory(wAcc.Accessory);
    }

    /// <summary>
    /// A null payload is ignored. Otherwise a snackbar is always shown, starting from an
    /// information icon, null text and the Error brush, which the switch then overrides. For
    /// example, Pairing with Success on an accessory whose DeviceDisplayType is "Remote" gives the
    /// check-mark icon, the Good brush, green, and the text "Remote" followed by the paired string.
    /// Unpairing with Aborted gives the cancelled text in blue. An action or status with no case
    /// keeps the defaults and leaves the foreground unchanged.
    /// </summary>
    private async Task OnAccessoryStatusUpdated(AccessoryUpdatePayload payload)
    {
      if (payload == null)
      {
        return;
      }

      // Only Canceled and CommunicationsFailure leave an open legacy dialog in place. Any other
      // status for a legacy accessory closes it before the snackbar appears.
      if (payload.StatusMessage != CommunicationStatusMessage.Canceled &&
          payload.StatusMessage != CommunicationStatusMessage.CommunicationsFailure)
      {
        // The Accessory check guards against payloads with no accessory. The check uses
        // the negation of AccessoriesHelper.IsBleTypeAccessory.
        if (payload?.Accessory != null && IsLegacyAccessory(payload.Accessory))
        {
          await CloseLegacyPairingDialogIfOpened();
        }
      }

      var icon = CyveZo.Fuse3.IconPack.IconTypes.InformationNotificationCircle;
      XPlatform.Common.ObjectName snackbarText = null;
      var type = CyveZo.Fuse3.Presentation.Interfaces.PresentationBrush.Error;


      switch (payload.PairingAction)
      {
        case AccessoryPairingAction.Pairing:
        case AccessoryPairingAction.Unpairing:
          ObjectName resultMessage;
          switch (payload.StatusMessage)
          {
            case CommunicationStatusMessage.Success:
              icon = CyveZo.Fuse3.IconPack.IconTypes.CheckMarkInCircle;
              resultMessage = (payload.PairingAction == AccessoryPairingAction.Unpairing)
                ? GetString(StringIDs.SuccessfullyUpdaired)
                : GetString(StringIDs.SuccessfullyPaired);
              
              // Id -1 carries composed text instead of a string lookup. When Accessory is null,
              // the text begins with a space.
              snackbarText = new ObjectName(-1, $"{payload.Accessory?.DeviceDisplayType} {resultMessage}");

              type = CyveZo.Fuse3.Presentation.Interfaces.PresentationBrush.Good;
              SnackBarForeground = new SolidColorBrush(Colors.Green);
              break;
            case CommunicationStatusMessage.CommunicationsFailure:
              icon = CyveZo.Fuse3.IconPack.IconTypes.CloseSignInCircle;
              snackbarText = (payload.PairingAction == AccessoryPairingAction.Unpairing)
                ? GetString(StringIDs.ErrorInUnpairing)
                : GetString(StringIDs.ErrorInPairing);
              type = CyveZo.Fuse3.Presentation.Interfaces.PresentationBrush.Error;
              SnackBarForeground = new SolidColorBrush(Colors.Red);
              break;
            case CommunicationStatusMessage.Canceled:
            case CommunicationStatusMessage.Aborted:
              icon = CyveZo.Fuse3.IconPack.IconTypes.QuestionMarkInCircle;
              snackbarText = GetString(StringIDs.PairingCancelled);
              type = CyveZo.Fuse3.Presentation.Interfaces.PresentationBrush.Primary;
              SnackBarForeground = new SolidColorBrush(Colors.Blue);
              break;
          }
          break;

        case AccessoryPairingAction.PairingCancelled:
          icon = CyveZo.Fuse3.IconPack.IconTypes.QuestionMarkInCircle;
          snackbarText = GetString(StringIDs.PairingCancelled);
          type = CyveZo.Fuse3.Presentation.Interfaces.PresentationBrush.Primary;
          SnackBarForeground = new SolidColorBrush(Colors.Blue);
          break;
      }

      // No thumbnail tooltip is passed.
      ShowMaterialSnackbarItemWithIcon(
        snackbarText,
        type,
        icon,
        null);
    }

    /// <summary>
    /// Builds a layout through the component factory, with wrapped, left-aligned, ellipsis-trimmed
    /// title text and a medium-height thumbnail. The layout is wrapped in a timer-type snackbar
    /// item, and assigning that item updates the view.
    /// </summary>
    public void ShowMaterialSnackbarItemWithIcon(object text, CyveZo.Fuse3.Presentation.Interfaces.PresentationBrush textForeground, CyveZo.Fuse3.IconPack.IconTypes thumbnail, object thumbnailToolTip)
    {
      var layout = _ComponentFactory.CreateLayoutViewModel();
      layout.Title.Text = text;
      layout.Title.FontForeground = textForeground;
      layout.Title.TextWrapping = CyveZo.Fuse3.Bindable.Interfaces.TextWrapping.WrapWithOverflow;
      layout.Title.TextTrimming = CyveZo.Fuse3.Bindable.Interfaces.TextTrimming.CharacterEllipsis;
      layout.Title.TextAlignment = CyveZo.Fuse3.Bindable.Interfaces.TextAlignment.Left;
      layout.Title.FontSize = CyveZo.Fuse3.Presentation.Interfaces.FontSize.Normal;
      layout.Thumbnail.Content = thumbnail;
      layout.Thumbnail.SetHeight(CyveZo.Fuse3.Material.MaterialAllSizes.Medium);
      layout.Thumbnail.ToolTip = thumbnailToolTip;
      MaterialSnackbarItem = new MaterialSnackbarItem(layout,CyveZo.Fuse3.Material.SnackbarTypes.Timer,true,true);
    }

    /// <summary>
    /// Each Subscribe here has a matching Unsubscribe in UnsubscribeFromEvents. Any event added
    /// here must be added there too, or its handler stays registered after Dispose.
    /// </summary>
    private void SubscribeToEvents()
    {
      if (this._EventAggregator != null)
      {
        this._EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(new Action<EventArgs<EarSide>>(OnProductActivatedOrCleared));

        this._EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(new Action<EventArgs>(OnInstrumentReadCompleted));

        this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(new Action<EventArgs>(OnHostLoadCompleted));

        this._EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(new Action<EarSide>(OnConnectionStatusChanged));

        this._EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(InitialFitCompleted);

        // The accessory status event is the only one routed to the snackbar instead of to
        // UpdateAccessories.
        var accessoryUpdatePayloadEvent = this._EventAggregator.GetEvent<AccessoryStatusUpdated>();

        accessoryUpdatePayloadEvent.Subscribe(OnAccessoryStatusUpdatedEvent);

        this._EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(OnSaveCompletedEvent);
      }
    }

    private void UnsubscribeFromEvents()
    {
      if (this._EventAggregator != null)
      {
        this._EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(new Action<EventArgs<EarSide>>(OnProductActivatedOrCleared));

        this._EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(new Action<EventArgs>(OnInstrumentReadCompleted));

        this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(new Action<EventArgs>(OnHostLoadCompleted));

        this._EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(new Action<EarSide>(OnConnectionStatusChanged));

        this._EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(InitialFitCompleted);

        var accessoryUpdatePayloadEvent = this._EventAggregator.GetEvent<AccessoryStatusUpdated>();

        accessoryUpdatePayloadEvent.Unsubscribe(OnAccessoryStatusUpdatedEvent);

        this._EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSaveCompletedEvent);
      }
    }

    /// <summary>
    /// Prism calls this synchronous callback, which hands the payload to the async handler through
    /// the Await extension.
    /// </summary>
    private void OnAccessoryStatusUpdatedEvent(AccessoryUpdatePayload payload)
    {
      OnAccessoryStatusUpdated(payload).Await();
    }

    /// <summary>
    /// This is the single reload path for navigation and the six refresh events. When no context
    /// exists, the reload is skipped but the page state is still updated.
    /// </summary>
    private void UpdateAccessories()
    {
      this.RegionContext?.ReloadAccessoriesFromSession();
      UpdadePageState();
    }

    private void InitialFitCompleted(EventArgs<EarSide> obj)
    {
      UpdateAccessories();
    }

    private void OnConnectionStatusChanged(EarSide obj)
    {
      UpdateAccessories();
    }

    private void OnHostLoadCompleted(EventArgs obj)
    {
      UpdateAccessories();
    }


    private void OnInstrumentReadCompleted(EventArgs obj)
    {
      UpdateAccessories();
    }

    private void OnProductActivatedOrCleared(EventArgs<EarSide> obj)
    {
      UpdateAccessories();
    }



    private void OnSaveCompletedEvent(EventArgs obj)
    {
      UpdateAccessories();
    }

    /// <summary>
    /// These keys are registered with the string service through AddStrings(typeof(StringIDs)) in
    /// Initialize and resolved with GetString.
    /// </summary>
    private static class StringIDs
    {
      public const string Cancel = "2190";
      public const string PairAccessories               = "9557";
      /// <summary>
      ///     Remove
      /// </summary>
      public const string Remove = "3876";


      public const string SuccessfullyPaired = "10941";
      public const string SuccessfullyUpdaired = "10942";

      public const string ErrorInPairing = "10943";
      public const string ErrorInUnpairing = "10944";

      public const string PairingCancelled = "10945";
      public const string PairBLEAccessory = "10936";
    }
  }
}
