/*
 * Registers the Instrument menu's Read, Restore and per-ear Mute items with the menu service and
 * keeps their enabled state and titles current as session events arrive. SetupMenus queues
 * BuildMenus on the WPF dispatcher. BuildMenus registers the items first and then subscribes to
 * mute, connection and teleaudiology events, whose handlers look items up by string ID and either
 * raise CanExecuteChanged or rewrite titles. The commands' CanExecute checks and the mute toggle
 * all read from the session properties handler. Restore and connection assistance both go through
 * the dialog service, and each tolerates that service being null.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

using CyveZo.Fuse3.Automation.Menu;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;

using DRANOZA.Fitting.Preferences;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;
using CyveZoMenuItem = CyveZo.Fuse2.UICommon.CyveZoMenuItem;

#nullable enable
namespace CyveZo.Fuse2.Instruments
{
  /// <summary>
  /// Each constructor dependency is copied into a field. The event handlers and commands created in
  /// BuildMenus capture this instance, so it must outlive the registered menu items.
  /// </summary>
  public sealed class InstrumentsMenuProvider(
    IStringServiceManager stringService,
    IMenuService menuService,
    ICyveZoDialogService cyvezoDialogService,
    IRegionManager regionManager,
    IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
    IFittingAPIDeviceReadHandler readHandler,
    IFittingAPIConnectionHandler connectionHandler,
    IConfigMan configMan,
    IEventAggregator eventAggregator,
    IHIReadLogicHandler hiReadHandler,
    ISystemStateService systemStateService,
    IFittingAPICrosBiCrosHandler crosHandler,
    IConnectionInvoker connectionInvoker,
    ISimulationInvoker simulationInvoker) : IInstrumentsMenuProvider, IMenuProvider, IDisposable
  {
    private readonly IRegionManager _RegionManager = regionManager;
    private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler = sessionPropertiesHandler;
    private readonly IFittingAPIDeviceReadHandler _ReadHandler = readHandler;
    private readonly IFittingAPIConnectionHandler _ConnectionHandler = connectionHandler;
    private readonly IConfigMan _ConfigMan = configMan;
    /// <summary>
    /// Null when configMan is null. BuildAccessorySubMenu and RegisterConnectionAssistanceMenu read
    /// preferences through it without a null check.
    /// </summary>
    private readonly IPreferenceService _PreferenceService = configMan?.PreferenceServiceNew;
    private readonly IStringServiceManager _StringService = stringService;
    private readonly IMenuService _MenuService = menuService;
    /// <summary>
    /// Declared nullable, so the restore and connection-assistance paths fall back to a completed
    /// task or a None result instead of showing a dialog.
    /// </summary>
    private readonly ICyveZoDialogService? _CyveZoDialogService = cyvezoDialogService;
    private readonly IEventAggregator _EventAggregator = eventAggregator;
    private readonly IHIReadLogicHandler _HIReadHandler = hiReadHandler;
    private readonly ISystemStateService _SystemStateService = systemStateService;
    private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler = crosHandler;
    private readonly IConnectionInvoker _ConnectionInvoker = connectionInvoker;
    private readonly ISimulationInvoker _SimulationInvoker = simulationInvoker;
    private const string CONNECTION_ASSISTANCE_MENUITEM = "ConnectionAssistance";
    public const string INSTRUMENT_DETAILS = "InstrumentDetails";

    /// <summary>
    /// Only the ear side in the payload is used. The title is recomputed from the session handler's
    /// current mute state rather than from the event's bool.
    /// </summary>
    private void HandleMuteChanged(
      EventArgs<EarSide, bool> obj)
    {
      if (obj == null)
        return;
      this.UpdateMuteTitle(obj.Value);
    }

    /// <summary>
    /// Both fans out to Right and then Left. UpdateRestoreMenuItem therefore runs three times for
    /// Both: once in each recursive call and once here. Other values such as None map to no mute ID
    /// and only refresh Restore.
    /// </summary>
    private void ConnectionStatusChanged(EarSide obj)
    {
      if (obj == EarSide.Both)
      {
        this.ConnectionStatusChanged(EarSide.Right);
        this.ConnectionStatusChanged(EarSide.Left);
      }
      else
      {
        string muteSideMenuId = this.GetMuteSideMenuID(obj);
        if (!string.IsNullOrWhiteSpace(muteSideMenuId))
          (this._MenuService.GetMenuItemById(muteSideMenuId, this._MenuService.MenuItems)?.Command as AnalyticsDelegateCommandBase)?.RaiseCanExecuteChanged();
      }
      this.UpdateRestoreMenuItem();
    }

    private void OnTeleaudiologyStatusChanged(TeleaudiologyStatus obj)
    {
      this.UpdateRestoreMenuItem();
    }

    /// <summary>
    /// Restore's enabled state depends on both connection and teleaudiology state, so both event
    /// handlers end up here.
    /// </summary>
    private void UpdateRestoreMenuItem()
    {
      ICyveZoMenuItem menuItemById = this._MenuService.GetMenuItemById("Restore", this._MenuService.MenuItems);
      // Restore is checked against Prism's DelegateCommandBase, while the mute items are checked
      // against AnalyticsDelegateCommandBase.
      if (menuItemById == null || !(menuItemById.Command is DelegateCommandBase command))
        return;
      command.RaiseCanExecuteChanged();
    }

    public async Task SetupMenus()
    {
      // ContextIdle runs BuildMenus only after higher-priority dispatcher work. The returned task
      // completes once the menus are built on the UI thread.
      await Application.Current.Dispatcher.BeginInvoke((Delegate) new Action(this.BuildMenus), DispatcherPriority.ContextIdle, Array.Empty<object>());
    }

    public void Dispose()
    {
      GC.SuppressFinalize((object) this);
    }

    private void BuildMenus()
    {
      // Items are registered before the subscriptions below so that the handlers can find them by
      // ID. If the aggregator is null, the items exist but their state never refreshes from
      // events.
      this.BuildAccessorySubMenu();
      this.RegisterRestoreInstrumentMenu();
      this.RegisterReadMenu();
      if (this._EventAggregator == null)
        return;
      this._EventAggregator.GetEvent<MuteChangedEvent>().Subscribe(new Action<EventArgs<EarSide, bool>>(this.HandleMuteChanged));
      this._EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(new Action<EarSide>(this.ConnectionStatusChanged));
      this._EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Subscribe(new Action<TeleaudiologyStatus>(this.OnTeleaudiologyStatusChanged));
    }

    private void RegisterReadMenu()
    {
      // Sort index 16 under the Instrument parent. The command lambda passes the handler's task to
      // Await() so that a synchronous ICommand can start the async read.
      this._MenuService.RegisterMenu((ICyveZoMenuItem) new CyveZoMenuItem()
      {
        ID = "Read",
        ParentID = "Instrument",
        Title = this._StringService.GetString("7578"),
        SortIndex = 16,
        Command = (ICommand) new AnalyticsDelegateCommand(new Action(() => this.OnReadInstrumentsRequested().Await()), new Func<bool>(this.CanReadInstruments), InstrumentAutomationIds.ReadAction),
        AutomationId = InstrumentAutomationIds.ReadAction
      });
    }

    private Task OnReadInstrumentsRequested()
    {
      return this._HIReadHandler.OnReadInstrumentsRequested();
    }

    private bool CanReadInstruments()
    {
      // Enabled only when at least one side is connected and the session is not in the mixed state
      // where one side is connected and the other simulated.
      return this._SessionPropertiesHandler.GetConnectedSide() != EarSide.None && !this._SessionPropertiesHandler.IsOneSideConnectedOneSideSimulated();
    }

    private void RegisterRestoreInstrumentMenu()
    {
      // The tooltip appears only while the item is disabled, not while it is enabled.
      this._MenuService.RegisterMenu((ICyveZoMenuItem) new CyveZoToolTipMenuItem()
      {
        ID = "Restore",
        ParentID = "Instrument",
        Title = this._StringService.GetString("4055"),
        ToolTip = this._StringService.GetString("9996"),
        ShowToolTipOnDisabled = true,
        ShowToolTipOnEnabled = false,
        SortIndex = 22,
        Command = (ICommand) new AnalyticsDelegateCommand(new Action(() => this.OnRestoreInstrumentsRequested().Await()), new Func<bool>(this.CanRestoreInstruments), InstrumentAutomationIds.RestoreAction),
        AutomationId = InstrumentAutomationIds.RestoreAction
      });
    }

    private Task OnRestoreInstrumentsRequested()
    {
      // The restore invoker is resolved from the container each time this dialog is built, not
      // injected. The confirmation is a warning-styled MessageView whose positive action runs
      // RestoreInstruments. The null fallback keeps Await from receiving a null task.
      return this._CyveZoDialogService?.ShowDialogAsync("MessageView", (IDialogParameters) new DialogParameters()
      {
        {
          "Title",
          (object) this._StringService.GetString("4049")
        },
        {
          "MessageViewParameter",
          (object) new MessageViewParameter()
          {
            Message = this._StringService.GetString("4050"),
            Thumbnail = (object) ProgressStates.Warning,
            PositiveAction = new Func<Task>(ContainerLocator.Container.Resolve<IRestoreHearingInstrumentInvoker>().RestoreInstruments),
            PositiveLabel = this._StringService.GetString("4135"),
            NeutralLabel = this._StringService.GetString("2190")
          }
        }
      }, true, (string) null, (string) null, false) ?? Task.CompletedTask;
    }

    private bool CanRestoreInstruments()
    {
      // These are the same conditions as CanReadInstruments, plus two more: restore is also
      // blocked while teleaudiology is in the session and when the session cannot be modified.
      bool isTaInSession = this._SessionPropertiesHandler.IsTAInSession;
      return !isTaInSession && this._SessionPropertiesHandler.GetConnectedSide() != EarSide.None && this._SessionPropertiesHandler.CanModifySession && !this._SessionPropertiesHandler.IsOneSideConnectedOneSideSimulated();
    }

    private string? GetMuteSideMenuID(EarSide side)
    {
      // Only Right and Left map to menu IDs. Both, None and any other value return null, and
      // callers treat null as "no item".
      string muteSideMenuId = (string) null;
      if (side == EarSide.Right)
        muteSideMenuId = "Mute_Right";
      else if (side == EarSide.Left)
        muteSideMenuId = "Mute_Left";
      return muteSideMenuId;
    }

    private void UpdateMuteTitle(EarSide side)
    {
      // Both recurses once per ear so that each mute item gets its own side-specific title.
      if (side == EarSide.Both)
      {
        this.UpdateMuteTitle(EarSide.Right);
        this.UpdateMuteTitle(EarSide.Left);
      }
      else
      {
        string muteSideMenuId = this.GetMuteSideMenuID(side);
        if (string.IsNullOrWhiteSpace(muteSideMenuId))
          return;
        ICyveZoMenuItem menuItemById = this._MenuService.GetMenuItemById(muteSideMenuId, this._MenuService.MenuItems);
        if (menuItemById == null)
          return;
        ObjectName objectName1 = (ObjectName) null;
        ObjectName objectName2 = (ObjectName) null;
        // Right uses 2958 and 9785 and Left uses 2959 and 9786, matching Mute_Right, Unmute_Right,
        // Mute_Left and Unmute_Left in RunTimeStringIDs.
        if (side == EarSide.Right)
        {
          objectName1 = this._StringService.GetString("2958");
          objectName2 = this._StringService.GetString("9785");
        }
        else if (side == EarSide.Left)
        {
          objectName1 = this._StringService.GetString("2959");
          objectName2 = this._StringService.GetString("9786");
        }
        // A muted side shows the unmute text. For example, a muted Right ear gets string 9785, and
        // an unmuted one gets 2958.
        menuItemById.Title = this._SessionPropertiesHandler.GetIsMuted(side) ? objectName2 : objectName1;
      }
    }

    private void RegisterConnectionAssistanceMenu()
    {
      // When the preference is false, the Help item is never registered.
      if (!this._PreferenceService.GetValue<bool>("ShowHelpConnectionsAssist"))
        return;
      // The command has no CanExecute delegate, so the item is enabled whenever it exists.
      this._MenuService?.RegisterMenu((ICyveZoMenuItem) new CyveZoMenuItem()
      {
        ID = CONNECTION_ASSISTANCE_MENUITEM,
        ParentID = "Help",
        Title = this._StringService.GetString("8943"),
        Command = (ICommand) new AnalyticsDelegateCommand(new Action(() => this.OpenConnectionAssistanceDialog().Await()), HelpAutomationIds.ConnectionAssistantAction),
        SortIndex = 66,
        AutomationId = HelpAutomationIds.ConnectionAssistantAction
      });
    }

    private async Task OpenConnectionAssistanceDialog()
    {
      // A null dialog service yields a None result, which OnConnectionAssistanceClosed ignores.
      IDialogResult dialogResult = await (this._CyveZoDialogService?.ShowDialogAsync("ConnectionAssistanceDialog", (IDialogParameters) new DialogParameters()
      {
        {
          "Title",
          (object) this._StringService.GetString("8874")
        }
      }, true, (string) null, (string) null, false) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));
      await this.OnConnectionAssistanceClosed(dialogResult);
    }

    private async Task OnConnectionAssistanceClosed(IDialogResult dialogResult)
    {
      // Only a Yes result triggers RequestInstrumentChange. Any other button, or a null result,
      // closes without further action.
      if (dialogResult?.Result == ButtonResult.Yes)
      {
        await this._SystemStateService.RequestInstrumentChange();
      }
    }

    private void BuildAccessorySubMenu()
    {
      // This item has no ID and a null title. At sort index 25 it sits just before the two mute
      // items, and ID-based lookups never reach it.
      CyveZoMenuItem cyveZoMenuItem1 = new CyveZoMenuItem()
      {
        ParentID = "Instrument",
        Title = (ObjectName) null,
        SortIndex = 25
      };
      this._MenuService.RegisterMenu((ICyveZoMenuItem) cyveZoMenuItem1);
      // The preference is read once at build time and only controls the displayed shortcut text.
      // Changing it later does not update existing items.
      bool showInputGestures = this._PreferenceService.GetValue<bool>("ShowInputGesturesInMenuBar");
      // Mute items are created without a Title, so UpdateMuteTitle is called right after each
      // registration to set the initial mute or unmute text.
      CyveZoMenuItem cyveZoMenuItem2 = new CyveZoMenuItem()
      {
        ID = "Mute_Right",
        ParentID = "Instrument",
        InputGestureText = showInputGestures ? "Ctrl+R" : string.Empty,
        Command = (ICommand) new AnalyticsDelegateCommand(new Action(() => this.MuteSide(EarSide.Right)), new Func<bool>(() => this.CanMuteSide(EarSide.Right)), InstrumentAutomationIds.MuteRightAction),
        SortIndex = 26,
        AutomationId = InstrumentAutomationIds.MuteRightAction
      };
      this._MenuService.RegisterMenu((ICyveZoMenuItem) cyveZoMenuItem2);
      this.UpdateMuteTitle(EarSide.Right);
      CyveZoMenuItem cyveZoMenuItem3 = new CyveZoMenuItem()
      {
        ID = "Mute_Left",
        ParentID = "Instrument",
        InputGestureText = showInputGestures ? "Ctrl+L" : string.Empty,
        Command = (ICommand) new AnalyticsDelegateCommand(new Action(() => this.MuteSide(EarSide.Left)), new Func<bool>(() => this.CanMuteSide(EarSide.Left)), InstrumentAutomationIds.MuteLeftAction),
        SortIndex = 27,
        AutomationId = InstrumentAutomationIds.MuteLeftAction
      };
      this._MenuService.RegisterMenu((ICyveZoMenuItem) cyveZoMenuItem3);
      this.UpdateMuteTitle(EarSide.Left);
    }

    private IActiveProduct? GetActiveProductForSide(EarSide earSide)
    {
      // Returns null for Both, None or any other value, so CanMuteSide disables those cases.
      IActiveProduct activeProductForSide = (IActiveProduct) null;
      if (earSide == EarSide.Left)
        activeProductForSide = this._SessionPropertiesHandler.LeftActiveProduct;
      else if (earSide == EarSide.Right)
        activeProductForSide = this._SessionPropertiesHandler.RightActiveProduct;
      return activeProductForSide;
    }

    /// <summary>
    /// The nullable parameter lets a missing side fall through to null, and the item is then
    /// disabled.
    /// </summary>
    private bool CanMuteSide(EarSide? earSide)
    {
      IActiveProduct productForSide = earSide.HasValue ? this.GetActiveProductForSide(earSide.Value) : (IActiveProduct) null;
      return productForSide != null && productForSide.IsConnected;
    }

    private void MuteSide(EarSide? side)
    {
      if (!side.HasValue)
        return;
      // The toggle reads the current mute state and writes its inverse. ConfigureAwait(true)
      // resumes on the dispatcher, so UpdateMuteTitle touches the menu item on the thread that
      // invoked the command. The dispatcher operation is not awaited, so MuteSide returns before
      // the mute completes.
      Dispatcher.CurrentDispatcher.InvokeAsync((Func<Task>) (async () =>
      {
        await this._SessionPropertiesHandler.SetIsMuted(side.Value, !this._SessionPropertiesHandler.GetIsMuted(side.Value), false).ConfigureAwait(true);
        this.UpdateMuteTitle(side.Value);
      }));
    }

    /// <summary>
    /// Menu IDs for instrument sub-items. The mute methods above use the same "Mute_Left" and
    /// "Mute_Right" values as literals, so a rename must update both places.
    /// </summary>
    private static class InstrumentSubMenuIDs
    {
      public const string MenuID_AccessoryUpdater = "AccessoryUpdater";
      public const string MenuID_UpdateInstruments = "Update_Instruments";
      public const string MenuID_Connect = "Connect";
      public const string MenuID_TestDevice = "TestDevice";
      public const string MenuID_ManageAccessories = "ManageAccessories";
      public const string MenuID_Mute_Left = "Mute_Left";
      public const string MenuID_Mute_Right = "Mute_Right";
    }

    /// <summary>
    /// String-service IDs passed to GetString. Several of them, such as Read, Continue and Cancel,
    /// appear as literals in the registration and dialog code above. ManageAccessories and
    /// Accessories share one value, as do AccessoryUpdater and AccessoryUpdate.
    /// </summary>
    private class RunTimeStringIDs
    {
      public const string Instrument = "2954";
      public const string Accessories = "5455";
      public const string UniteAccessories = "3758";
      public const string BLESmartDevices = "3759";
      public const string AccessoryUpdater = "6151";
      public const string UpdateInstrument = "10201";
      public const string UpdateInstrumentWarning = "8909";
      public const string UpdateInstrumentHeader = "8918";
      public const string FirmwareResetReminder = "7540";
      public const string Continue = "4135";
      public const string Cancel = "2190";
      public const string Connect = "2182";
      public const string TestDevice = "8248";
      public const string E2EMasterControl = "6943";
      public const string ManageAccessories = "5455";
      public const string Mute_Left = "2959";
      public const string Mute_Right = "2958";
      public const string Unmute_Right = "9785";
      public const string Unmute_Left = "9786";
      public const string ConnectionAssistance = "8943";
      public const string ConnectionHelp = "8874";
      public const string AccessoryUpdate = "6151";
      public const string ResetToInitialFit = "7702";
      public const string NotImplemented = "9953";
      public const string OK = "2197";
      public const string RestoreInstruments = "4055";
      public const string ResetToFactorySettingsTooltip = "9996";
      public const string FactoryResetWarning = "4050";
      public const string FactoryResetWarningCaption = "4049";
      public const string Read = "7578";
      public const string PhysicalProperties = "1987";
      public const string ChangeFittingType = "10982";
    }
  }
}
