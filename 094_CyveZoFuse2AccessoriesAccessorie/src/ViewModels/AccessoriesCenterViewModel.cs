/*
 * View model for an accessories panel. It reads a learn-more URL from preferences and offers a
 * command that opens it, and it keeps the card layout, the any-paired flag and the enabled state
 * in step with a shared region context. InitializeAsync runs once: it subscribes to the context's
 * AccessoriesUpdated event, installs its own unpair callback on the context and reloads
 * accessories from the session. An unpair request shows a confirmation dialog. On Yes, the
 * accessory is removed along a path chosen by its type, changes are written and refreshed through
 * the accessories handler, a status event is published, and the context and card properties are
 * updated. Dispose detaches the event handler and the callback.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse2.Accessories.Accessories.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels
{
  public class AccessoriesCenterViewModel : BaseViewModel, IRegionContextAware<AccessoriesContext>
  {
    /// <summary>
    /// String-service identifiers; InitializeAsync passes this type to AddStrings before any
    /// GetString call uses these IDs.
    /// </summary>
    private static class StringIDs
    {
      public  const string StartConnecting           = "10935";
      public  const string LearnMore                 = "10937";
      public  const string PairAccessories           = "9557";
      public  const string Cancel                    = "2190";
      public  const string Remove                    = "3876";
      public  const string WillNoLongerPaired        = "10938";
      public  const string RemoveAccessoryQuestion   = "10939";
      public  const string Proceed                   = "10940";
    }

    private readonly ICyveZoLogger                   _Logger;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly IFittingAPIAccessoriesHandler       _AccessoriesHandler;
    private readonly IEventAggregator                    _EventAggregator;
    private          bool                                _ShowAccessoriesLearnMoreUrl;
    private          string                              _AccessoriesLearnMoreUrl;
    private          bool                                _AnyAccessoryPaired;
    private          AccessoriesContext                  _RegionContext;
    private          bool                                _AreAccessoryCardsEnabled;
    private          DelegateCommand                     _LearnMoreCommand;
    private          AccessoryCardType                   _AccessoriesCardType;
    private readonly IPreferenceService                  _PreferenceService;


    public bool ShowAccessoriesLearnMoreUrl
    {
      get => _ShowAccessoriesLearnMoreUrl;
      set => SetProperty(ref _ShowAccessoriesLearnMoreUrl, value);
    }

    public string AccessoriesLearnMoreUrl
    {
      get => _AccessoriesLearnMoreUrl;
      set => SetProperty(ref _AccessoriesLearnMoreUrl, value);
    }

    public bool AnyAccessoryPaired
    {
      get => _AnyAccessoryPaired;
      set => SetProperty(ref _AnyAccessoryPaired, value);
    }

    public AccessoryCardType AccessoriesCardType
    {
      get => _AccessoriesCardType;
      set => SetProperty(ref _AccessoriesCardType, value);

    }

    public AccessoriesContext RegionContext
    {
      get => _RegionContext;
      set => SetProperty(ref _RegionContext, value);
    }

    public bool AreAccessoryCardsEnabled
    {
      get => _AreAccessoryCardsEnabled;
      set => SetProperty(ref _AreAccessoryCardsEnabled, value);
    }

    /// <summary>
    /// True only when the session is not simulated, not half simulated and not tele-audiology;
    /// unlike AreAccessoriesDisabled, it ignores the read-only instrument status.
    /// </summary>
    public bool IsDeviceConnectedSession => !(_SessionHandler.Mode == FittingMode.SimulationMode ||
      _SessionHandler.IsOneSideConnectedOneSideSimulated() || _SessionHandler.IsTAInSession);

    public DelegateCommand LearnMoreCommand
    {
      get => _LearnMoreCommand;
      private set => SetProperty(ref _LearnMoreCommand, value);
    }

    public AccessoriesCenterViewModel(ICyveZoLogger             logger,
                                      ICyveZoDialogService      cyvezoDialogService,
                                      IStringServiceManager      stringServiceManager,
                                      IFittingAPISessionPropertiesHandler sessionHandler,
                                      IFittingAPIAccessoriesHandler  accessoriesHandler,
                                      IEventAggregator           eventAggregator,
                                      IPreferenceService         preferenceService) 
      : base(stringServiceManager, cyvezoDialogService)
    {
      _Logger              = logger;
      _SessionHandler      = sessionHandler;
      _AccessoriesHandler  = accessoriesHandler;
      _EventAggregator     = eventAggregator;
      _PreferenceService   = preferenceService;
    }

    /// <summary>
    /// Serves both as the command's can-execute check and as the source of
    /// ShowAccessoriesLearnMoreUrl; a null or empty URL disables both.
    /// </summary>
    private bool CanLaunchLearnMorePage()
    {
      return !string.IsNullOrEmpty(_AccessoriesLearnMoreUrl);
    }

    public override async Task InitializeAsync()
    {
      // The guard makes repeated calls do nothing; running the body twice would subscribe the
      // update handler twice.
      if (!IsInitializedAsync)
      {
        await base.InitializeAsync();

        AddStrings(typeof(AccessoriesCenterViewModel.StringIDs));

        // The command is created before InitializeUrl sets the URL, so the property change raised
        // there makes ObservesProperty re-query CanExecute.
        LearnMoreCommand = new DelegateCommand(OnLearnMoreCommand, CanLaunchLearnMorePage).ObservesProperty( () => AccessoriesLearnMoreUrl );

        // Without a context at this point, no handler or callback is attached, and the reload
        // below has nothing to act on.
        if (RegionContext != null) 
        {
          RegionContext.AccessoriesUpdated    += RegionContext_AccessoriesUpdated;
          RegionContext.RequestUnpairAccessory = OnRequestUnpairAccessory;
        }

        // UpdateUI reads the URL field, so the URL must be loaded first.
        InitializeUrl();
        UpdateUI();
        LoadAccessoriesFromSession();
      }
    }

    private void UpdateUI()
    {
      ShowAccessoriesLearnMoreUrl = CanLaunchLearnMorePage();
    }

    private void InitializeUrl()
    {
      AccessoriesLearnMoreUrl = _PreferenceService.GetValue<string>("AccessoriesLearnMoreWebSite");
    }
      
    public override void Dispose()
    {
      base.Dispose();

      // Mirrors InitializeAsync: detaches the handler and clears the callback so the context no
      // longer calls into this disposed instance.
      if( RegionContext != null) 
      {
        RegionContext.AccessoriesUpdated -= RegionContext_AccessoriesUpdated;
        RegionContext.RequestUnpairAccessory = null;
      }
    }

    private void OnLearnMoreCommand()
    {
      // The preference is read again at click time instead of using the cached property, so the
      // value current at that moment is opened.
      string url = _PreferenceService.GetValue<string>("AccessoriesLearnMoreWebSite");

      if (!string.IsNullOrEmpty(url)) 
      {
        string uri = url ?? "";

        try
        {
          // UseShellExecute lets the operating system open the URL with its default handler
          // instead of treating it as an executable.
          Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
        }
        catch (Exception e)
        {
          // A failure to launch is only logged; the exception is not passed on to the command
          // caller.
          _Logger.Log($"ToolBarItemsManager: Can't open {uri} in default browser, error - {e.Message}", Category.Exception);
        }
      }
    }

    private void LoadAccessoriesFromSession()
    {
      // When RegionContext is null the reload is skipped, and the card update that follows also
      // does nothing.
      RegionContext?.ReloadAccessoriesFromSession();
      UpdateAccessoriesCardProperties();
    }

    private void RegionContext_AccessoriesUpdated(object sender, EventArgs e)
    {
      // The handler detaches itself while recomputing and reattaches afterwards, so an
      // AccessoriesUpdated raised during the recompute doesn't re-enter it.
      RegionContext.AccessoriesUpdated -= RegionContext_AccessoriesUpdated;
      UpdateAccessoriesCardProperties();
      RegionContext.AccessoriesUpdated += RegionContext_AccessoriesUpdated;
    }

    private async Task OnRequestUnpairAccessory(WirelessAccessory accessory)
    {
      // The message is the accessory's display type followed by the localized text; a null
      // accessory or display type leaves the leading part empty.
      var message = new MessageViewParameter
      {
        Message        = new ObjectName( -1, $"{accessory?.DeviceDisplayType?.StringValue} {GetString(StringIDs.WillNoLongerPaired).StringValue}"),
        Thumbnail      = ProgressStates.Good,
        PositiveLabel  = GetString(StringIDs.Remove),
        NegativeLabel  = GetString(StringIDs.Cancel)
      };

      var dialogParamters = new DialogParameters
      {
        { "Title", GetString( StringIDs.RemoveAccessoryQuestion ) },
        { "MessageViewParameter", message}
      };

      // With no dialog service the result is treated as None, so the accessory is left paired.
      var results = await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParamters) ??
                          Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

      await OnUnpairDialogClosed(results, accessory);
    }

    private async Task OnUnpairDialogClosed(IDialogResult dialogResult, WirelessAccessory accessory)
    {
      // Only a Yes result unpairs; every other button result leaves the accessory unchanged.
      if (dialogResult.Result == ButtonResult.Yes)
      {
        await UnPairAccessory(accessory);
      }
    }
    private bool IsBleOrNextGenLTEAccessory(WirelessAccessory wirelessAccessory)
    {
      return AccessoriesHelper.IsBleTypeAccessory(wirelessAccessory.Accessory) ||
             AccessoriesHelper.IsNewGenLETypeAccessory(wirelessAccessory.Accessory);
    }
    /// <summary>
    /// Older accessories are removed by accessory and channel through the handler, and only the
    /// local visual state is then marked Unpaired.
    /// </summary>
    private void UnPairPreviosGenAccessory(WirelessAccessory wirelessAccessory)
    {
      int channel = 0;

      channel = wirelessAccessory.Channel;
      _AccessoriesHandler.RemoveAccessory(wirelessAccessory.Accessory, channel);
      wirelessAccessory.PairingStateVisual = PairingState.Unpaired;
    }

    private void UnPairNextGenAccessory(WirelessAccessory wirelessAccessory)
    {
      // Finds the session accessory whose byte address equals this one's, element by element; the
      // result is null when nothing matches.
      FuseAccessory matchingAccessory = _SessionHandler.Accessories
        .FirstOrDefault(acc => acc.BleByteAddress != null &&
                               acc.BleByteAddress.SequenceEqual(wirelessAccessory.Accessory.BleByteAddress));
      // A matched accessory with serial number 0 takes this accessory's serial parsed as int. For
      // example, "12345" becomes 12345 and unparsable text becomes 0. When there is no match the
      // comparison is false.
      if (matchingAccessory?.SerialNumber == 0)
      {
        if (!int.TryParse(wirelessAccessory.SerialNumber?.ToString(), out var serialnumber))
        {
          serialnumber = 0;
        }

        matchingAccessory.SerialNumber = serialnumber;
      }

      // UnPair is called only on a valid accessory that is still paired.
      if (matchingAccessory?.IsValid == true && matchingAccessory.IsPaired)
      {
        matchingAccessory.UnPair();
      }
    }
    private void UnPairBleAccessory(WirelessAccessory wirelessAccessory)
    {
      // First matches BLE session accessories by BleAddress, then falls back to comparing byte
      // addresses when that finds nothing.
      var matchingAccessory = _SessionHandler.Accessories.FirstOrDefault(acc => AccessoriesHelper.IsBleTypeAccessory(acc) &&
                                                                                acc.BleAddress == wirelessAccessory.Accessory.BleAddress);
      matchingAccessory ??= _SessionHandler.Accessories.FirstOrDefault(acc => AccessoriesHelper.IsBleTypeAccessory(acc) &&
                                                                             acc.BleByteAddress != null &&
                                                                             acc.BleByteAddress.SequenceEqual(wirelessAccessory.Accessory.BleByteAddress));

      if (matchingAccessory is { IsValid: true, IsPaired: true })
      {
        matchingAccessory.UnPair();
      }
    }
    private async Task UnPairAccessory(WirelessAccessory wirelessAccessory)
    {
      // Without an accessory there is nothing to classify or unpair, so no write, refresh or event
      // happens.
      if (wirelessAccessory?.Accessory == null)
      {
        return;
      }
      if (!IsBleOrNextGenLTEAccessory(wirelessAccessory))
      {
        UnPairPreviosGenAccessory(wirelessAccessory);
      }
      else
      {
        // The two checks are independent, so an accessory that meets both runs both unpair paths.
        if (AccessoriesHelper.IsBleTypeAccessory(wirelessAccessory.Accessory))
        {
          UnPairBleAccessory(wirelessAccessory);
        }

        if (AccessoriesHelper.IsNewGenLETypeAccessory(wirelessAccessory.Accessory))
        {
          UnPairNextGenAccessory(wirelessAccessory);
        }
      }
      // Changes are written before the refresh, and the refresh result decides the published
      // status.
      await _AccessoriesHandler.WriteAccessories();
      bool result = await _AccessoriesHandler.RefreshAccessories();

      NotifyUnpairedAccessoryStatus(wirelessAccessory, result);

      _Logger.Log( $"AccessoriesCenterViewModel: Accessory {wirelessAccessory.Accessory.Type} unpaired successfully ", Category.Info);
      // RegionContext is used without a null check; this method is reached only through the
      // callback that InitializeAsync assigns when the context exists.
      RegionContext.RemoveUnpairedAccessory(wirelessAccessory);
      UpdateAccessoriesCardProperties();
    }

    private void NotifyUnpairedAccessoryStatus(WirelessAccessory wirelessAccessory, bool result)
    {
      if (wirelessAccessory == null)
      {
        return;
      }

      // A true refresh result maps to Connected and false maps to Error, tagged as an unpairing
      // action for subscribers of AccessoryStatusUpdated.
      AccessoryUpdatePayload payload = new AccessoryUpdatePayload
      {
        StatusMessage  = result ? CommunicationStatusMessage.Connected : CommunicationStatusMessage.Error,
        Accessory      = wirelessAccessory,
        PairingAction  = AccessoryPairingAction.Unpairing
      };
      _EventAggregator.GetEvent<AccessoryStatusUpdated>().Publish(payload);
    }

    private bool AreAccessoriesDisabled()
    {
      // Read-only is checked for the side that GetConnectedSide reports.
      bool deviceReadOnlySession = _SessionHandler.GetInstrumentStatus(_SessionHandler.GetConnectedSide()) == InstrumentStatus.ReadOnly;
      bool simulatedSession      = _SessionHandler.Mode == FittingMode.SimulationMode;
      bool oneSimulatedSession   = _SessionHandler.IsOneSideConnectedOneSideSimulated();
      bool isTeleAudiologySession = _SessionHandler.IsTAInSession;


      _Logger.Log($" *** AccessoriesCenterViewModel setting AreAccessoryCardsEnabled: The device read only session {deviceReadOnlySession}, " +
                       $"Simulated Session: {simulatedSession}, "                        +
                        $"One Side Connected one simulated session: {oneSimulatedSession}," +
                        $"Is in TA session: {isTeleAudiologySession}",  Category.Debug);

      // Any one condition is enough to disable the cards.
      return deviceReadOnlySession ||
             simulatedSession      ||
             oneSimulatedSession   ||
             isTeleAudiologySession;
    }
    /// <summary>
    /// Maps the paired count to a layout. Counts 1–2 give Horizontal, 3–4 give Vertical, 5–8
    /// combine ShortVertical with Horizontal by bitwise OR, and 9–13 give XShortVertical. Zero or
    /// 14 and above keep Horizontal. For example, 6 items falls in Range(5, 4), which is 5..8.
    /// </summary>
    private AccessoryCardType GetCardType(int items)
    {
      AccessoryCardType cardType = AccessoryCardType.Horizontal;

      if (Enumerable.Range(1, 2).ToArray().Contains(items))
      {
        return cardType;
      }

      if (Enumerable.Range(3, 2).ToArray().Contains(items))
      {
        cardType =  AccessoryCardType.Vertical;
      }
      else if (Enumerable.Range(5, 4).ToArray().Contains(items))
      {
        cardType |=  AccessoryCardType.ShortVertical;
      }
      else if (Enumerable.Range(9, 5).ToArray().Contains(items))
      {
        cardType = AccessoryCardType.XShortVertical;
      }
      return cardType;
    }
    private void UpdateAccessoriesCardProperties()
    {
      // When the context or its list is null, all three properties keep their previous values.
      if (RegionContext?.PairedAccessories != null)
      {
        AccessoriesCardType = GetCardType(RegionContext.PairedAccessories.Count);
        AnyAccessoryPaired  = RegionContext.PairedAccessories.Any();
        // Re-evaluated on every update, so a change in session or instrument status shows up at
        // the next accessories update.
        AreAccessoryCardsEnabled = !AreAccessoriesDisabled();
      }
    }
  }
}
