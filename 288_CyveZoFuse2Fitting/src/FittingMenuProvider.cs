/*
 * Builds the Fitting, target-rule and File/Save menu entries for a fitting session and keeps their
 * checked and enabled state in step with session events. SetupMenus caches the coupler and
 * stimulus types and subscribes to event-aggregator events. It then queues BuildMenus and
 * UpdateCheckedTargetRule on the UI dispatcher. Product, host-load and instrument-read events call
 * Refresh, which unregisters the target-rule items and rebuilds them from the fitting-rule handler
 * and the pediatric preference. Picking a rule goes through a satisfy warning, sets the handler's
 * target rule and can lead to a recalculation prompt, while Read from database branches on the
 * host's load check. Dispose removes the same ten subscriptions.
 */
using Prism.Commands;
using Prism.Events;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism;
using Prism.Ioc;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Fitting.Support;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.Menu;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Shared.Common;
using ObjectName = CyveZo.XPlatform.Common.ObjectName;
using CouplerTypes = CyveZo.XPlatform.Common.CouplerTypes;
using EarSide = CyveZo.XPlatform.Common.EarSide;
using FittingRuleTypes = CyveZo.XPlatform.Common.FittingRuleTypes;
using FittingRuleParameterRecalculateOption = CyveZo.Fuse2.UICommon.FittingRuleParameterRecalculateOption;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;
using ContainerLocator = Prism.Ioc.ContainerLocator;
using DialogResult = Prism.Services.Dialogs.DialogResult;
using StimulusTypes = CyveZo.XPlatform.Common.StimulusTypes;
using Unity.Resolution;
using ISaveInvoker = CyveZo.Fuse2.ContextClient.ISaveInvoker;
using SaveOptions = CyveZo.Fuse2.ContextClient.SaveOptions;
using IDialogResult = Prism.Services.Dialogs.IDialogResult;
using IDialogParameters = Prism.Services.Dialogs.IDialogParameters;

namespace CyveZo.Fuse2.Fitting
{
    /// <summary>
    /// Besides the injected services, instances share mutable state across handlers: the checked
    /// target-rule item, a running sort index, the coupler and stimulus snapshot used by Save, and
    /// the context of the recalculate dialog.
    /// </summary>
    public sealed class FittingMenuProvider : IFittingMenuProvider
    {
        #region Private Variables

        /// <summary>
        /// Sort index given to each target-rule item; it is post-incremented per registration and
        /// not reset by Refresh. For example, three rules first get 1, 2 and 3, and after one
        /// refresh they are registered again as 4, 5 and 6, so their relative order is kept.
        /// </summary>
        private int _CustomTargetRuleIndex = 1;

        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;

        private readonly IEventAggregator _EventAggregator;

        private readonly IFittingAPISatisfyHandler _FittingAPISatisfyHandler;

        private readonly ICyveZoDialogService _CyveZoDialogService;

        private readonly IMenuService _MenuService;

        private readonly IStringServiceManager _StringService;

        private readonly IConfigMan _ConfigMan;

        private readonly IPreferenceService _PreferenceService;

        private readonly IFittingAPIHostHandler _FittingAPIHostHandler;

        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;

        private readonly IFittingAPIProgramsHandler _ProgramsHandler;

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        /// <summary>
        /// Item whose ID SetTargetRule uses to find the rule to apply. It is set by
        /// UpdateCheckedTargetRule, by RegisterTargetRuleMenuItem for a checked item, and by
        /// OnSelectTargetRule after the satisfy warning is accepted.
        /// </summary>
        private ICyveZoMenuItem _SelectedTargetRuleMenuItem;

        /// <summary>
        /// Kept in a field so HandleTeleaudiologySession can re-query its CanExecute. It is created
        /// in BuildFittingSubMenu, so that handler depends on BuildMenus having run first.
        /// </summary>
        private AnalyticsDelegateCommand _ReadFromDatabaseCommand;

        /// <summary>
        /// Snapshot taken at setup and after each save; IsCouplerOrStimulusTypeDirty compares it
        /// with the live session so Save can enable on a coupler change alone.
        /// </summary>
        private CouplerTypes _CachedCouplerType;

        /// <summary>
        /// Stimulus counterpart of _CachedCouplerType, refreshed at the same two points.
        /// </summary>
        private StimulusTypes _CachedStimulusType;

        /// <summary>
        /// One shared object is handed to the recalculate dialog, and Recalculate reads its
        /// RecalculateOption afterwards. The user's choice therefore reaches Recalculate through
        /// this field and not through the dialog result.
        /// </summary>
        private FittingRuleParameterRecalculateDialogContext _RecalculateDialogContext;
        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the dependencies. Nothing is subscribed and no menu exists until SetupMenus
        /// is called.
        /// </summary>
        public FittingMenuProvider(ICyveZoDialogService cyvezoDialogService,
                                    IMenuService menuService,
                                    IStringServiceManager stringService,
                                    IFittingAPIHostHandler fittingAPIHostHandler,
                                    IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler,
                                    IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
                                    IFittingAPIProgramsHandler programsHandler,
                                    IFittingAPIFittingRuleHandler fittingRuleHandler,
                                    IEventAggregator eventAggregator,
                                    IFittingAPISatisfyHandler satisfyService,
                                    IConfigMan configMan,
                                    IFittingAPIConnectionHandler connectionHandler,
                                    IPreferenceService preferenceService)
        {
            _CyveZoDialogService = cyvezoDialogService;
            _MenuService = menuService;
            _StringService = stringService;
            _FittingAPIHostHandler = fittingAPIHostHandler;
            _SessionProperties = fittingAPISessionPropertiesHandler;
            _DfsCalibrationHandler = dfsCalibrationHandler;
            _ProgramsHandler = programsHandler;
            _FittingRuleHandler = fittingRuleHandler;
            _EventAggregator = eventAggregator;
            _FittingAPISatisfyHandler = satisfyService;
            _ConfigMan = configMan;
            _ConnectionHandler = connectionHandler;
            _PreferenceService = preferenceService;
        }
        #endregion

        #region Implementation of IFittingMenuProvider

        /// <summary>
        /// Handle resource startup
        /// </summary>
        public async Task SetupMenus()
        {
            // The snapshot is taken before subscribing, so the first CanSave check compares
            // against the session as it was at setup.
            _CachedCouplerType = _SessionProperties.CouplerType;
            _CachedStimulusType = _SessionProperties.StimulusType;

            SubscribeToEvents();
            // Each BeginInvoke queues work on the WPF UI dispatcher at ContextIdle priority, and
            // awaiting the operation waits until it has run. UpdateCheckedTargetRule is queued
            // second so the items it checks already exist.
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(UpdateCheckedTargetRule), DispatcherPriority.ContextIdle);
        }

        private void SubscribeToEvents()
        {
            // Handlers use Prism's default subscription options, so they run on the publishing
            // thread. UnSubscribeToEvents must list the same events and handlers.
            _EventAggregator.GetEvent<NewFittingRuleEvent>().Subscribe(OnNewFittingRule);
            _EventAggregator.GetEvent<DeleteFittingRuleEvent>().Subscribe(OnDeleteFittingRule);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(HandleInitialFitCompletedEvent);
            _EventAggregator.GetEvent<TargetRuleChangedEvent>().Subscribe(HandleTargetRuleChangedEvent);
            _EventAggregator.GetEvent<ProductSelectedEvent>().Subscribe(HandleProductSelectedEvent);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(HandleProductActivatedEvent);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HandleHostLoadCompleted);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(HandleInstrumentReadCompleted);
            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(HandleTeleaudiologySession);
            _EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(HandleSaveCompletedEvent);
        }

        private void HandleSaveCompletedEvent(EventArgs obj)
        {
            // After a save the snapshot matches the session again, so IsCouplerOrStimulusTypeDirty
            // stays false until the coupler or stimulus type changes.
            _CachedCouplerType = _SessionProperties.CouplerType;
            _CachedStimulusType = _SessionProperties.StimulusType;
        }

        private void OnDeleteFittingRule(string name)
        {
            // Target-rule items are registered with the rule Id as their menu ID, so the string
            // carried by the event is matched against that ID.
            _MenuService.UnRegisterMenu(name);
        }

        /// <summary>
        /// Also reached from HandleTargetRuleChangedEvent. Each call takes the next sort index, so
        /// the new item sorts after every item registered before it.
        /// </summary>
        private void OnNewFittingRule(RulePrefValue rule)
        {
            // A rule added at run time has no string-table entry, so its title is built from the
            // default name text with id -1, the same marker GetCyvezoMenuItem treats as "no
            // localized title".
            RegisterTargetRuleMenuItem(rule.Id, new ObjectName(-1, rule.NameId.DefaultValue),
                                            _CustomTargetRuleIndex++, false);
        }

        private void HandleHostLoadCompleted(EventArgs obj)
        {
            Refresh();
        }

        private void HandleInstrumentReadCompleted(EventArgs obj)
        {
            Refresh();
        }

        private void HandleTeleaudiologySession(ITeleAudiologyViewModel arg)
        {
            // Makes the menu query CanReadFromDatabase again. That method reads the teleaudiology
            // view model and rewrites the item's tooltip as it does so.
            _ReadFromDatabaseCommand.RaiseCanExecuteChanged();
        }

        private void HandleInitialFitCompletedEvent(EventArgs<EarSide> obj)
        {
            // After an initial fit the handler goes back to the default rule, which is the session
            // preference or the pediatric override. It can be null when neither yields an id.
            _FittingRuleHandler.TargetRule = GetDefaultTargetRule();
            Refresh();
        }

        private void Refresh()
        {
            // Only children whose AutomationId contains TargetRuleAutomationIds.ItemsAutomationIds
            // are removed. ToList collects the matches before any unregister call, so removing
            // items does not alter the sequence being enumerated.
            _MenuService?.GetMenuItemById("FittingTargetRule", _MenuService.MenuItems)?
              .Children?.Where(mi => (mi as CyveZoMenuItem)?.AutomationId?.Contains(TargetRuleAutomationIds.ItemsAutomationIds) ?? false).ToList()
                .ForEach(mi => _MenuService?.UnRegisterMenu(mi.ID));

            // Rebuilds the items and then re-applies the check from the handler's current
            // TargetRule, because the rebuild checks from preferences, not from the handler.
            BuildTargetRuleSubMenu();
            UpdateCheckedTargetRule();
        }

        private PreferenceValue ValidateDefaultTargeRule()
        {
            // Returns null when the session has no target-rule preference, and callers treat that
            // as having no default.
            var p = _SessionProperties.GetTargetRulePreference();

            return p?.GetPreferenceValue();
        }

        private RulePrefValue GetDefaultTargetRule()
        {
            var targetRule = ValidateDefaultTargeRule();

            var defaultId = targetRule?.Id;

            // In a pediatric fitting, a non-null PediatricTargetRule preference value replaces the
            // session default. For example, a session default of A with a pediatric value of P
            // makes the lookup below search for P.
            if (_SessionProperties.IsPediatricFitting)
            {
                var pediatricRule = _PreferenceService.GetPreference("PediatricTargetRule");

                if (pediatricRule?.Value != null)
                {
                    defaultId = pediatricRule.Value;
                }

            }

            // With no id from either source the result is null, not a fallback rule.
            if (string.IsNullOrEmpty(defaultId))
            {
                return null;
            }

            var rules = _FittingRuleHandler?.GetAllFittingRules();

            // Ids are compared with ==, which is ordinal for strings. A default id that is missing
            // from the handler's rules also gives null.
            return rules?.FirstOrDefault(r => r.Id == defaultId);
        }

        private void UpdateCheckedTargetRule()
        {
            // Every child is unchecked first, then only the child whose ID equals TargetRule.Id is
            // checked. If none matches, including when TargetRule is null, no child is checked and
            // _SelectedTargetRuleMenuItem keeps its earlier value.
            var ruleDefault = _FittingRuleHandler.TargetRule;

            var targetWuleParent = _MenuService?.GetMenuItemById("FittingTargetRule", _MenuService.MenuItems);

            if (targetWuleParent?.Children != null)
            {
                foreach (var mi in targetWuleParent.Children)
                {
                    mi.IsChecked = false;
                }
            }

            var childRuleTarget = targetWuleParent?
                                    .Children?
                                    .FirstOrDefault(mi => mi.ID == ruleDefault?.Id);

            if (childRuleTarget != null)
            {
                _SelectedTargetRuleMenuItem = childRuleTarget;
                _SelectedTargetRuleMenuItem.IsChecked = true;
            }
        }

        /// <summary>
        /// Example trace: the handler's TargetRule is B while item A is selected.
        /// UpdateCheckedTargetRule moves the selection to item B, so SetTargetRule finds equal ids,
        /// skips regeneration and only refreshes the binaural item.
        /// </summary>
        private void HandleTargetRuleChangedEvent(EventArgs<RulePrefValue> obj)
        {
            var rule = obj.Value;
            // A rule in the event whose Id differs from the selected item is registered as a new
            // menu item before the check state is reconciled.
            if (rule != null && _SelectedTargetRuleMenuItem != null 
                             && rule.Id != _SelectedTargetRuleMenuItem.ID)
            {
                OnNewFittingRule(rule);
            }

            // When the selected item already matches the handler's rule there is nothing to
            // re-check or apply.
            if (_SelectedTargetRuleMenuItem?.ID == _FittingRuleHandler.TargetRule.Id)
            {
                return;
            }

            UpdateCheckedTargetRule();
            // The handler is void, so the task is started through the Await extension and not
            // awaited here.
            SetTargetRule().Await();
        }

        private void HandleProductSelectedEvent(ProductSelection obj)
        {
            Refresh();
        }

        private void HandleProductActivatedEvent(EventArgs<EarSide> obj)
        {
            Refresh();
        }

        /// <summary>
        /// Order matters: BuildFittingSubMenu registers the FittingTargetRule parent that every
        /// later item names as ParentID. Rule items start at sort index 1 and sit above the
        /// separator (999), the custom rule entry (1000) and the parameters entry (1001).
        /// </summary>
        public void BuildMenus()
        {
            BuildFittingSubMenu();
            BuildTargetRuleSubMenu();

            // GetCyvezoMenuItem keeps a title only when the string lookup yields an entry whose
            // StringID is not -1. Here the title key is null.
            _MenuService?.RegisterMenu(GetCyvezoMenuItem("separator", null, "FittingTargetRule", null, null, 999, false, ""));

            // The custom rule entry appears only when the ShowCustomTargetRules preference is
            // true. Its enabled state follows CanSelectTargetRule, which means CanModifySession.
            var showCustomTargetRules = _PreferenceService.GetValue<bool>("ShowCustomTargetRules");
            if (showCustomTargetRules)
            {
                _MenuService?.RegisterMenu(GetCyvezoMenuItem("FittingCustomTargetRule", RuntimeStringIDs.CustomTargetRule, "FittingTargetRule",
                    new AnalyticsDelegateCommand(() => OnShowTargetRule().Await(), () => CanSelectTargetRule(null), TargetRuleAutomationIds.CustomAction), null, 1000,
                    false, TargetRuleAutomationIds.CustomAction));
            }

            // The parameters entry is enabled through CanShowTargetRuleParamDialog. Running it
            // shows the satisfy warning first, and only then the parameters dialog.
            _MenuService?.RegisterMenu(GetCyvezoMenuItem("TargetRuleParameters", RuntimeStringIDs.TargetRuleParams, "FittingTargetRule",
                new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand(() => ShowTargetRuleParamsDialog().Await(), CanShowTargetRuleParamDialog, TargetRuleAutomationIds.ParametersAction)), null, 1001,
                false, TargetRuleAutomationIds.ParametersAction));

            var showInputGesturesInMenuBar = _PreferenceService.GetValue<bool>("ShowInputGesturesInMenuBar");

            // Save is built directly instead of through GetCyvezoMenuItem, so its Title is used as
            // returned, without the StringID -1 check. The Ctrl+S text is shown only when
            // ShowInputGesturesInMenuBar is true.
            var save = new CyveZoMenuItem
            {
                ID = "Save",
                ParentID = "File",
                InputGestureText = showInputGesturesInMenuBar ? "Ctrl+S" : string.Empty,
                Title = _StringService.GetString(RuntimeStringIDs.Save),
                Command = new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand(() => Save().Await(), CanSave, FileAutomationIds.SaveAction)),
                SortIndex = 0,
                AutomationId = FileAutomationIds.SaveAction
            };
            _MenuService.RegisterMenu(save);
        }

        private bool CanShowTargetRuleParamDialog()
        {
            var isSatisfyEnabled = false;
            // With no target rule, isSatisfyEnabled stays false and the entry is disabled.
            if (_FittingRuleHandler?.TargetRule != null)
            {
                switch (_FittingRuleHandler.TargetRule.GetBaseTypeEnum())
                {
                    case FittingRuleTypes.DslV51:
                    case FittingRuleTypes.NalPediatric:
                        // The null-conditional call yields a nullable bool, so comparing with true
                        // keeps the entry disabled when the preference service is null as well as
                        // when the preference is false.
                        if (_PreferenceService?.GetValue<bool>("FittingRulesPediatricsJallerix") == true)
                        {
                            isSatisfyEnabled = true;
                        }
                        break;
                    case FittingRuleTypes.NalNl1:
                    case FittingRuleTypes.NalNl2:
                        isSatisfyEnabled = true;
                        break;
                }
            }

            // Enabled only when both ears are either connected or simulated, the current rule's
            // base type supports parameter editing, and the session may be modified. Pediatric and
            // DSL types also need the FittingRulesPediatricsJallerix preference; any other type keeps
            // the entry disabled.
            return !_SessionProperties.IsOneSideConnectedOneSideSimulated() && isSatisfyEnabled && _SessionProperties.CanModifySession;
        }

        private Task OnShowTargetRule()
        {
            return LaunchTargetRule();
        }

        private Task DisableSatisfy()
        {
            // Turns satisfy off for both ears at once; the warning dialog calls this only from its
            // Continue action.
            return _FittingAPISatisfyHandler.DisableSatisfyAsync(EarSide.Both, XPlatform.Common.SatisfyCurves.Start);
        }

        /// <summary>
        /// Waits for the custom rule dialog to close, then has the handler update the current
        /// custom rule. Without a dialog service the update still runs straight away.
        /// </summary>
        private async Task LaunchTargetRule()
        {
            var p = new DialogParameters { { "Title", _StringService.GetString(RuntimeStringIDs.CustomTargetRule) } };
            var t = _CyveZoDialogService?.ShowDialogAsync("FittingCustomTargetRuleView", p) ?? Task.CompletedTask;

            await t;

            _FittingRuleHandler?.UpdateCurrentCustomTargetRule();
        }

        /// <summary>
        /// Returns true at once, with no dialog, when satisfy is off on both active products.
        /// Otherwise the result depends on the button the user picks.
        /// </summary>
        private async Task<bool> OpenSatisfyWarningForTargetRule()
        {
            var ret = true;
            if ((_SessionProperties.RightActiveProduct?.IsSatisfyEnabled ?? false)
                || (_SessionProperties.LeftActiveProduct?.IsSatisfyEnabled ?? false))
            {
                var messsageParameter = new MessageViewParameter
                {
                    Message = _StringService.GetString(RuntimeStringIDs.SatisfyInProgress),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = _StringService.GetString(RuntimeStringIDs.Continue),
                    NegativeLabel = _StringService.GetString(RuntimeStringIDs.Cancel),
                    PositiveAction = async () =>
                    {
                        await DisableSatisfy();
                        _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>().Publish(new EventArgs<EarSide>(EarSide.Both));
                    },
                    IsNegativeActionTriggeredOnCloseAction = true,
                    NegativeAction =   () =>
                    {
                        ret = false;
                        return Task.CompletedTask;
                    }
                };

                var parameters = new DialogParameters
                {
                    {"Title", _StringService.GetString(RuntimeStringIDs.ChangeTargetRule)},
                    {"MessageViewParameter", messsageParameter}
                };

                // Without a dialog service the task completes at once and ret stays true.
                var t = _CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask;
                await t;
            }

            return ret;
        }

        private async Task ShowTargetRuleParamsDialog()
        {
            // The parameters dialog opens only if the user did not cancel the satisfy warning.
            var ret = await OpenSatisfyWarningForTargetRule();
            if (ret)
            {
                await LaunchTargetRuleParameters();
            }

        }

        private Task LaunchTargetRuleParameters()
        {

            var rule = _FittingRuleHandler.TargetRule;
            if (rule == null)
            {
                return Task.CompletedTask;
            }

            // A rule is user-defined when its Id is not a defined FittingRuleTypes name or value.
            // Enum.TryParse also accepts numeric text, so "42" parses but stays user-defined
            // unless 42 is defined. For such a rule the name becomes "<default name> (<base type
            // name>)".
            var ruletName = GetRuleName(rule);
            var parsed = Enum.TryParse(rule.Id, out FittingRuleTypes value);
            var isUserDefined = !parsed || !Enum.IsDefined(typeof(FittingRuleTypes), value);
            if (isUserDefined)
            {
                ruletName = $"{rule.NameId.DefaultValue} ({ruletName})";
            }

            // The dialog title is the rule name followed by the localized Parameters text.
            var title = $"{ruletName} {_StringService.GetString(RuntimeStringIDs.Parameters)}";

            var context = new TargetRuleParameterDlgContext
            {
                FromSource = TargetRuleLaunchFromOption.Preferences,
                RuleType = rule.GetBaseTypeEnum(),
                RuleID = rule.Id,
                RuleName = new ObjectName(0, ruletName)
            };

            var parameters = new DialogParameters
            {
                { "Title", new ObjectName(0, title)},
                { "DialogContext", context}
            };

            // A DslV51 base type opens DSLv5ABRCorrectionsDialog; every other base type opens
            // FittingRuleParametersDialog with the same parameters.
            var isDSLTargetRule = rule.GetBaseTypeEnum() == FittingRuleTypes.DslV51;
            var viewName = isDSLTargetRule ? "DSLv5ABRCorrectionsDialog" : "FittingRuleParametersDialog";

            return _CyveZoDialogService?.ShowDialogAsync(viewName, parameters) ?? Task.CompletedTask;
        }

        /// <summary>
        /// The save invoker is resolved from the container on each call, not injected, and the save
        /// targets the database.
        /// </summary>
        private Task Save()
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Save", Category.Action);
            return ContainerLocator.Container.Resolve<ISaveInvoker>().BeginSave(SaveOptions.Database);
        }

        /// <summary>
        /// One-button warning; the returned task completes when the dialog closes, or at once
        /// without a dialog service.
        /// </summary>
        private Task ShowMustCalibrateMessage()
        {
            var messsageParameter = new MessageViewParameter
            {
                Message = _StringService.GetString(RuntimeStringIDs.CalibrationRequiredForMaRIEMessage),
                Thumbnail = ProgressStates.Warning,
                PositiveLabel = _StringService.GetString(RuntimeStringIDs.Ok)
            };

            var parameters = new DialogParameters
            {
                {"Title", _StringService.GetString(RuntimeStringIDs.CalibrRequiredMaRIETitle)},
                {"MessageViewParameter", messsageParameter}
            };

            return _CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Example: a session that is not dirty but whose coupler type changed since the last save
        /// gives true. A dirty session with a cloud firmware mismatch and unchanged types gives
        /// false.
        /// </summary>
        private bool CanSave()
        {
            return (_SessionProperties.IsSessionDirty() && !_SessionProperties.HasCloudFWVersionMismatch()) || IsCouplerOrStimulusTypeDirty();
        }

        private bool IsCouplerOrStimulusTypeDirty()
        {
            return _CachedCouplerType != _SessionProperties.CouplerType || _CachedStimulusType != _SessionProperties.StimulusType;
        }

        /// <summary>
        /// Registers under Fitting the target-rule parent (sort 31), Read from database (sort 36)
        /// and a separator with null ID (sort 37).
        /// </summary>
        private void BuildFittingSubMenu()
        {
            _MenuService?.RegisterMenu(GetCyvezoMenuItem("FittingTargetRule", RuntimeStringIDs.TargetRule, "Fitting",
                                            command: new AnalyticsDelegateCommand(DoNothing, IsMenuItemEnabled, FittingAutomationIds.TargetRuleAction),
                                            sortIndex: 31, isChecked: false, automationId: FittingAutomationIds.TargetRuleAction));

            _ReadFromDatabaseCommand = new AnalyticsDelegateCommand(() => ReadFromDatabaseCommandEx().Await(), CanReadFromDatabase, FittingAutomationIds.ReadFromDatabaseAction);

            _MenuService?.RegisterMenu(GetCyvezoMenuItem("ReadFromDatabase", RuntimeStringIDs.ReadFromDatabase, "Fitting",
                                            command: _ReadFromDatabaseCommand,
                                            sortIndex: 36, isChecked: false, automationId:FittingAutomationIds.ReadFromDatabaseAction));

            //Keep the following Separator, don't remove it, it's the right one.
            _MenuService?.RegisterMenu(GetCyvezoMenuItem(null, null, "Fitting", null, null, 37, isChecked: false, automationId: string.Empty));
        }

        /// <summary>
        /// Executing the parent entry does nothing; its command supplies IsMenuItemEnabled as
        /// CanExecute.
        /// </summary>
        private void DoNothing()
        {
        }

        /// <summary>
        /// Enabled only when the session is not mixed connected and simulated and at least one ear
        /// has an active product.
        /// </summary>
        private bool IsMenuItemEnabled()
        {
            return !_SessionProperties.IsOneSideConnectedOneSideSimulated()
                && _SessionProperties != null
                && (_SessionProperties.LeftActiveProduct != null || _SessionProperties.RightActiveProduct != null);
        }

        /// <summary>
        /// Outside a teleaudiology session this returns true. Inside one it defers to the stored
        /// view model's CanReadFromDataBase, and a missing instance counts as true.
        /// </summary>
        private bool CanReadFromDatabase()
        {
            var isEnabled = true;

            if (_SessionProperties?.IsTAInSession ?? false)
            {
                isEnabled = ContainerLocator.Container.Resolve<ITypeInstanceStorageService<ITeleAudiologyViewModel>>()?.Instance?.CanReadFromDataBase ?? true;
            }

            // The cast succeeds because GetCyvezoMenuItem builds CyveZoToolTipMenuItem instances.
            // Each CanExecute query sets or clears the tooltip to match the result.
            var menuItem = _MenuService?.GetMenuItemById("ReadFromDatabase", _MenuService.MenuItems) as CyveZoToolTipMenuItem;

            if (menuItem != null)
            {
                if (isEnabled)
                {
                    menuItem.ToolTip = null;
                    menuItem.ShowToolTipOnDisabled = false;
                }
                else
                {
                    menuItem.ToolTip = new ObjectName(-1, "Cannot read from Database because TSG is turned on in the hearing aids. Please use this feature in an office visit with the patient present.");
                    // The tooltip is shown even while the item is disabled, since that is when it
                    // explains the state.
                    menuItem.ShowToolTipOnDisabled = true;
                }
            }
            return isEnabled;
        }

        /// <summary>
        /// The host's answer selects one of three paths: an information message when there is
        /// nothing to load, a confirmation when the session does not match, and an immediate read
        /// in every other case.
        /// </summary>
        private async Task ReadFromDatabaseCommandEx()
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Read from database", Category.Action);
            var canLoadDataFromHost = await _FittingAPIHostHandler.CanLoadFromHost();

            switch (canLoadDataFromHost)
            {
                case HostLoadData.NoDataToLoad:
                    {
                        var messsageParameter = new MessageViewParameter
                        {
                            Message = new ObjectName { StringValue = string.Format(_StringService.GetString(RuntimeStringIDs.HostNoDataWarning).StringValue, _StringService.GetString("5467").StringValue) },
                            Thumbnail = ProgressStates.Warning,
                            PositiveLabel = _StringService.GetString(RuntimeStringIDs.Ok)
                        };

                        var parameters = new DialogParameters
                        {
                            {"Title", _StringService.GetString(RuntimeStringIDs.Information)},
                            {"MessageViewParameter", messsageParameter}
                        };

                        var t = _CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask;
                        await t;
                        break;
                    }
                case HostLoadData.SessionMismatch:
                    {
                        var messsageParameter = new MessageViewParameter
                        {
                            Message = _StringService.GetString(RuntimeStringIDs.NOAHDATAMISMATCH),
                            Thumbnail = ProgressStates.Question,
                            PositiveLabel = _StringService.GetString(RuntimeStringIDs.Continue),
                            NegativeLabel = _StringService.GetString(RuntimeStringIDs.Cancel)
                        };

                        var parameters = new DialogParameters
                        {
                            {"Title", _StringService.GetString(RuntimeStringIDs.ReadFromDatabase)},
                            {"MessageViewParameter", messsageParameter}
                        };

                        // Without a dialog service the result falls back to ButtonResult.None,
                        // which OnReadFromDatabaseDialogClosed ignores.
                        var t = await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ??
                                       Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));
                        await OnReadFromDatabaseDialogClosed(t);
                        break;
                    }
                default:
                    // The UI is flagged busy around the read, sync and connection teardown, and
                    // cleared again once all of them finish, even when one of them throws.
                    _EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(true);
                    try
                    {
                        // Because of ConfigureAwait(false), the rest of this block, including the
                        // event publishes, may continue on a thread-pool thread.
                        await ReadAsyncFromDatabase().ConfigureAwait(false);
                        // The technology level is updated only when a connected flex device is
                        // present, for the active side: one call for a single ear and two for
                        // Both.
                        if (_ConnectionHandler.IsAnyConnectedFlexDevice())
                        {
                            var activeSide = _SessionProperties.GetActiveProductSide();
                            UpdatePricePoint(activeSide);
                        }
                        await _SessionProperties.SynchronizeWithDevice().ConfigureAwait(false);
                        _EventAggregator.GetEvent<ConnectionTerminatedEvent>().Publish();
                    }
                    finally
                    {
                        _EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(false);
                    }
                    break;
            }
        }

        private async Task OnReadFromDatabaseDialogClosed(IDialogResult arg)
        {
            // Only Yes clears the session and reads; any other button or a null result leaves the
            // session as it is.
            if (arg?.Result == ButtonResult.Yes)
            {
                await ClearSessionAndReadAsyncFromDatabase();
            }
        }

        private async Task ClearSessionAndReadAsyncFromDatabase()
        {
            // Both ears' fittings are removed before the read so the database data replaces them.
            // Afterwards both active products are marked Connected.
            await _SessionProperties.RemoveFittingForSideAsync(EarSide.Both, true, true, false).ConfigureAwait(false);
            await ReadAsyncFromDatabase();

            _SessionProperties.RightActiveProduct?.SetConnectionStatus(XPlatform.Common.ActiveProductState.Connected);
            _SessionProperties.LeftActiveProduct?.SetConnectionStatus(XPlatform.Common.ActiveProductState.Connected);
        }

        private async Task ReadAsyncFromDatabase()
        {
            // "MM/dd/yyyy HH:mm:ss" must be in invariant culture
            var defaultCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            // The host data is loaded into the session first; programs are started and DFS
            // features processed only after that, for the active product side.
            await _FittingAPIHostHandler.LoadFittingDataToSession(EarSide.Both, EarSide.None, EarSide.None, EarSide.None);

            await _ProgramsHandler.StartCurrentPrograms();
            var sideSelection = _SessionProperties.GetActiveProductSide();
            await _ProgramsHandler.ProcessDFSFeatures(sideSelection, true);

            //This line of code needs to be withing the method since when we await we might
            //be on a different thread. Leaving it as it original place modifies the snapshot.
            CultureInfo.CurrentCulture = defaultCulture;
        }

        /// <summary>
        /// None does nothing, and Both recurses for Right and then Left. For example, Both makes
        /// two UpdateTechnologyLevel calls, each with that side's ProductStore.
        /// </summary>
        private void UpdatePricePoint(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                UpdatePricePoint(EarSide.Right);
                UpdatePricePoint(EarSide.Left);
                return;
            }
            _ConnectionHandler.UpdateTechnologyLevel(side, _SessionProperties.GetActiveProduct(side).ProductStore);
        }

        /// <summary>
        /// title is a string-table key, not display text. A lookup that returns null or StringID -1
        /// leaves Title null. The CyveZoToolTipMenuItem return type is what lets
        /// CanReadFromDatabase set tooltips.
        /// </summary>
        private CyveZoMenuItem GetCyvezoMenuItem(string id, string title, string parentId, ICommand command = null, object commandParameter = null, int sortIndex = 0, bool isChecked = false, string automationId = "")
        {
            var result = _StringService.GetString(title);

            return new CyveZoToolTipMenuItem
            {
                ID = id,
                ParentID = parentId,
                Title = result != null && result.StringID != -1 ? result : null,
                Command = command,
                CommandParameter = commandParameter,
                SortIndex = sortIndex,
                IsChecked = isChecked,
                AutomationId = automationId
            };
        }

        /// <summary>
        /// Merges the pediatric preference values into the handler's rule list, adding only Ids not
        /// already present, and registers one item per rule. At most one item is checked.
        /// </summary>
        private void BuildTargetRuleSubMenu()
        {
            var isChecked = false;

            var ruleDefault = ValidateDefaultTargeRule();
            var rules = _FittingRuleHandler?.GetAllFittingRules();

            var pediatricRule = _PreferenceService.GetPreference("PediatricTargetRule");

            string pediatricTargetRuleId = null;

            if (pediatricRule?.Values != null && pediatricRule.Values.Count > 0)
            {
                foreach (var v in pediatricRule.Values)
                {
                    if (v is RulePrefValue ruleValue)
                    {
                        if (rules != null && rules.All(rl => rl.Id != ruleValue.Id))
                        {
                            rules.Add(ruleValue);
                        }

                        // The pediatric match needs a pediatric fitting, a non-null preference
                        // value and a value equal to the handler's current TargetRule.
                        var currentRuleEqualsPediatricRule = _SessionProperties.IsPediatricFitting &&
                                                             pediatricRule.Value != null &&
                                                             ruleValue.Id == _FittingRuleHandler.TargetRule.Id;
                        if (currentRuleEqualsPediatricRule)
                        {
                            pediatricTargetRuleId = ruleValue.Id;
                        }
                    }
                }
            }

            foreach (var rule in rules)
            {
                // A pediatric match takes precedence over the default preference. Example: rules
                // A, B and C with default B and a matching pediatric value C check only C; with no
                // pediatric match only B is checked.
                if (pediatricTargetRuleId != null)
                {
                    isChecked = (pediatricTargetRuleId == rule.Id);
                }
                else if (ruleDefault != null)
                {
                    isChecked = string.Compare(ruleDefault.Id, rule.Id, StringComparison.Ordinal) == 0;
                }

                // A rule without Name uses its default name text with id -1; otherwise Name is
                // looked up as a string key.
                var title = string.IsNullOrEmpty(rule.Name) ?
                    new ObjectName(-1, rule.NameId.DefaultValue) :
                    _StringService.GetString(rule.Name);

                RegisterTargetRuleMenuItem(rule.Id, _StringService.GetString(title), _CustomTargetRuleIndex++, isChecked);

                // Reset so the next rule starts unchecked.
                isChecked = false;
            }
        }

        /// <summary>
        /// Each item uses the rule Id as its ID, sits under FittingTargetRule and is checkable.
        /// Registering a checked item also makes it the selected item.
        /// </summary>
        private CyveZoMenuItem RegisterTargetRuleMenuItem(string id, ObjectName title, int sortIndex = 0, bool isChecked = false)
        {
            var automationSuffix = TargetRuleAutomationIds.GetItemsAutomationIds(id);

            var item = new CyveZoMenuItem
            {
                ID = id,
                ParentID = "FittingTargetRule",
                Title = title,
                IsChecked = isChecked,
                IsCheckable = true,
                Command = new AnalyticsDelegateCommand<CyveZoMenuItem>(c => OnSelectTargetRule(c).Await(), CanSelectTargetRule , automationSuffix),
                SortIndex = sortIndex,
                AutomationId = TargetRuleAutomationIds.GetItemsAutomationIds(id)
            };

            // Assigned after construction because the item passes itself, so the command receives
            // the clicked item.
            item.CommandParameter = item;

            if (isChecked)
            {
                _SelectedTargetRuleMenuItem = item;
            }

            _MenuService.RegisterMenu(item);
            return item;
        }

        /// <summary>
        /// The item argument is not consulted; selection is allowed whenever the session can be
        /// modified.
        /// </summary>
        private bool CanSelectTargetRule(CyveZoMenuItem menuItem)
        {
            return _SessionProperties.CanModifySession;
        }

        /// <summary>
        /// UpdateCheckedTargetRule runs whether the warning was accepted or cancelled, so the
        /// checkmarks end up following the handler's TargetRule in both cases.
        /// </summary>
        private async Task OnSelectTargetRule(CyveZoMenuItem menuItem)
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Select target rule", Category.Action);
            var ret = await OpenSatisfyWarningForTargetRule();
            if (ret)
            {
                _SelectedTargetRuleMenuItem = menuItem;
                await SetTargetRule();
            }
            UpdateCheckedTargetRule();
        }

        private async Task SetTargetRule()
        {
            if (_SelectedTargetRuleMenuItem != null)
            {
                // First throws when no handler rule has the selected ID, so the selected item must
                // belong to a rule that GetAllFittingRules still returns.
                var selectedRule = _FittingRuleHandler.GetAllFittingRules()
                                        .First(x => x.Id.Equals(_SelectedTargetRuleMenuItem.ID, StringComparison.Ordinal));

                // Targets are regenerated only when the rule really changes; reselecting the
                // current rule just refreshes the binaural item.
                if (!_FittingRuleHandler.TargetRule.Id.Equals(selectedRule.Id, StringComparison.Ordinal))
                {
                    var previousTargetRule = _FittingRuleHandler.TargetRule;
                    var newTargetRule = selectedRule;

                    _FittingRuleHandler.TargetRule = selectedRule;

                    // The handler compares the old and new rules. A true result skips the dialog
                    // and recalculates straight away with the default TargetsAndGains option.
                    var skipPrompt = _FittingRuleHandler.HasTargetRuleForSpeechTargetsChanged(previousTargetRule, newTargetRule);

                    await PromptToRecalculateGains(skipPrompt);
                }

                UpdateBinauralCorrectionMenuItem();
            }
        }

        /// <summary>
        /// The context is recreated on every call so a choice from an earlier prompt does not carry
        /// over. Without a dialog service the result is None and Recalculate still runs with
        /// TargetsAndGains.
        /// </summary>
        private async Task PromptToRecalculateGains(bool skipPrompt)
        {
            // Reset recalculate prompt selection.
            _RecalculateDialogContext = new FittingRuleParameterRecalculateDialogContext
            {
                RecalculateOption = FittingRuleParameterRecalculateOption.TargetsAndGains
            };

            if (skipPrompt)
            {
                await Recalculate(null);
            }
            else
            {
                var dialogParams = new DialogParameters
                {
                    { "Title", _StringService.GetString(RuntimeStringIDs.RecalculateTitle) },
                    { "DialogContext", _RecalculateDialogContext }
                };

                var dialogResult = await (_CyveZoDialogService?.ShowDialogAsync("FittingRuleParameterRecalculateView", dialogParams) ??
                                          Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

                await Recalculate(dialogResult);
            }
        }

        /// <summary>
        /// Targets are regenerated for both ears in every case. The flag is true only for the
        /// TargetsAndGains option, and the session is synchronized with the device afterwards.
        /// </summary>
        private async Task Recalculate(IDialogResult dialogResult)
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Recalculate", Category.Action);
            var recalculate = false;

            if (_RecalculateDialogContext?.RecalculateOption == FittingRuleParameterRecalculateOption.TargetsAndGains)
            {
                recalculate = true;
            }
            if (_FittingRuleHandler != null)
            {

                await _FittingRuleHandler.RegenerateTargetsAsync(EarSide.Both, recalculate).ConfigureAwait(false);
                await _SessionProperties.SynchronizeWithDevice().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Checks the BinauralCorrection item exactly when the session's aid quantity is Bilateral;
        /// if that item is not registered, nothing happens.
        /// </summary>
        private void UpdateBinauralCorrectionMenuItem()
        {
            //force refresh Binaural correction
            var item = _MenuService.GetMenuItemById("BinauralCorrection", _MenuService.MenuItems);
            if (item != null)
            {
                var isBinaused = _SessionProperties.AidQuantity == XPlatform.Common.AidQuantities.Bilateral;
                item.IsChecked = isBinaused;
            }
        }

        /// <summary>
        /// Maps the rule's base type to a string key; any base type not listed here gets the
        /// DSLAdult entry. A null rule gives null.
        /// </summary>
        private string GetRuleName(RulePrefValue prefValue)
        {
            if (prefValue == null)
            {
                return null;
            }

            string targetRuleTitle;

            switch (prefValue.GetBaseTypeEnum())
            {
                case FittingRuleTypes.NalNl1:
                    targetRuleTitle = RuntimeStringIDs.NAL_NL1;
                    break;
                case FittingRuleTypes.NalNl2:
                    targetRuleTitle = RuntimeStringIDs.NAL_NL2;
                    break;
                case FittingRuleTypes.NalPediatric:
                    targetRuleTitle = RuntimeStringIDs.NAL_NL2_Pediatric;
                    break;

                case FittingRuleTypes.DslV51:
                    targetRuleTitle = RuntimeStringIDs.DSLPediatric;
                    break;

                default:
                    targetRuleTitle = RuntimeStringIDs.DSLAdult;
                    break;
            }

            return _StringService.GetString(targetRuleTitle).StringValue;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Removes the ten subscriptions made in SubscribeToEvents; registered menu items are left
        /// in place.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeToEvents();
            GC.SuppressFinalize(this);
        }

        private void UnSubscribeToEvents()
        {
            _EventAggregator.GetEvent<NewFittingRuleEvent>().Unsubscribe(OnNewFittingRule);
            _EventAggregator.GetEvent<DeleteFittingRuleEvent>().Unsubscribe(OnDeleteFittingRule);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(HandleInitialFitCompletedEvent);
            _EventAggregator.GetEvent<TargetRuleChangedEvent>().Unsubscribe(HandleTargetRuleChangedEvent);
            _EventAggregator.GetEvent<ProductSelectedEvent>().Unsubscribe(HandleProductSelectedEvent);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(HandleProductActivatedEvent);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HandleHostLoadCompleted);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(HandleInstrumentReadCompleted);
            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(HandleTeleaudiologySession);
            _EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(HandleSaveCompletedEvent);
        }
        #endregion

        /// <summary>
        /// Keys passed to _StringService.GetString to fetch localized text; the values are lookup
        /// keys, not display strings.
        /// </summary>
        private static class RuntimeStringIDs
        {
            public const string Fitting = "2960";
            public const string TargetRule = "2961";
            public const string ReadFromNoah = "2972";
            public const string ReadFromDatabase = "5470";

            public const string CustomTargetRules = "2985";
            public const string Reset = "2891";
            public const string TargetRuleParams = "6683";
            public const string Save = "2184";
            public const string ResetToInitialFit2 = "3952";
            public const string CustomTargetRule = "9813";
            public const string Tools = "2962";
            public const string TalrelioGuide = "1988";
            public const string HostNoDataWarning = "6002";
            public const string Information = "5038";
            public const string Parameters = "5806";
            public const string NOAHDATAMISMATCH = "5999";
            public const string Close = "2874";
            
            public const string DSLPediatric = "6299";
            public const string DSLAdult = "6409";
            public const string NAL_NL1 = "838";
            public const string NAL_NL2 = "5805";
            public const string NAL_NL2_Pediatric = "6839";
            public const string NAL_NL3 = "11401";
            public const string NAL_NL3_Pediatric = "11402";
            public const string SatisfyInProgress = "8031";
            public const string ChangeTargetRule = "8030";
            public const string Continue = "4135";
            public const string Cancel = "2190";
            public const string CalibrationRequiredForMaRIEMessage = "10455";
            public const string CalibrRequiredMaRIETitle = "10485";
            public const string RecalculateTitle = "10196";
            public const string Ok = "2197";
        }

    }
}
