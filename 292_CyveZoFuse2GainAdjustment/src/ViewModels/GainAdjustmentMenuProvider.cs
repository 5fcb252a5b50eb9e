/*
 * Builds the Fitting, View and hamburger menu entries for gain adjustment and keeps their check
 * and enabled states in step with the fitting session. Menu choices go to the session handler,
 * which changes bone conduction, UCL use, gain clamping, coupler and stimulus type, binaural
 * correction or a reset to the initial fit. SetupMenus subscribes to event aggregator events
 * first, then queues BuildMenus on the UI dispatcher. Later events call RefreshMenuItems to
 * re-read session state, and host data changes tear down and rebuild the Fitting items recorded in
 * _LoadedMenuIDs. Binaural correction and reset ask for confirmation in a message dialog, whose
 * button actions do the session work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Automation.HamburgerMenu;
using CyveZo.Fuse3.Automation.Menu;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using Application = System.Windows.Application;
using FittingAutomationIds = CyveZo.Fuse3.Automation.Menu.FittingAutomationIds;
using InstrumentAutomationIds = CyveZo.Fuse3.Automation.HamburgerMenu.InstrumentAutomationIds;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels
{
    /// <summary>
    /// Holds no menu state of its own beyond the recorded Fitting IDs and the two reset commands;
    /// every check mark is derived from the session handler when an item is built or refreshed.
    /// Dispose only detaches the event subscriptions, so registered menu items stay with the menu
    /// service.
    /// </summary>
    public sealed class GainAdjustmentMenuProvider : IGainAdjustmentMenuProvider
    {
        private readonly IMenuService _MenuService;
        private readonly IStringServiceManager _StringService;
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Every service from here down is nullable. Most members still dereference
        /// _SessionHandler, _FittingRuleHandler, _PreferenceService and _FeaturesHandler with the
        /// null-forgiving operator, so menu building and the handlers expect those to be supplied.
        /// _EventAggregator and _UndorRedoService are null-checked on most paths.
        /// </summary>
        private readonly IEventAggregator? _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler? _SessionHandler;
        private readonly IFittingAPIFittingRuleHandler? _FittingRuleHandler;
        private readonly IFittingAPISatisfyHandler? _SatisfyHandler;
        private readonly IFittingAPIFeaturesHandler? _FeaturesHandler;
        private readonly IPreferenceService? _PreferenceService;
        private readonly IUndoRedoService? _UndorRedoService;
        /// <summary>
        /// Holds the IDs of the Fitting items that BuildFittingMenus registered.
        /// UnregisterFittingMenus removes exactly these IDs and no others. The separator is never
        /// added here, so a rebuild leaves it registered.
        /// </summary>
        private readonly ICollection<string> _LoadedMenuIDs;
        /// <summary>
        /// Pairs a menu item with the value it stands for: a coupler type, a stimulus type or a
        /// boolean captured at build time. One handler can then serve several sibling items and
        /// still find out which item was clicked.
        /// </summary>
        private class CyvezoMenuItemCommandWrapper
        {
            public CyvezoMenuItemCommandWrapper(CyveZoMenuItem menuItem, object value)
            {
                MenuItem = menuItem;
                Value = value;
            }

            public CyveZoMenuItem MenuItem { get; }

            public Object Value { get; }
        }

        /// <summary>
        /// The Fitting menu and the hamburger menu each get their own reset command. Both are kept
        /// in fields so HandleTeleaudiologySession can make each one re-evaluate
        /// CanResetToInitialFit.
        /// </summary>
        private AnalyticsDelegateCommand? _ResetToInitialFitMenuCommand;
        private AnalyticsDelegateCommand? _ResetToInitialFitHamburgerCommand;

        /// <summary>
        /// Only stores the dependencies and creates the empty ID list. No menu exists and no event
        /// is heard until SetupMenus runs.
        /// </summary>
        public GainAdjustmentMenuProvider(
            IMenuService menuService,
            IStringServiceManager stringService,
            IRegionManager regionManager,
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPISessionPropertiesHandler? sessionHandler,
            ICyveZoLogger logger,
            IFittingAPIFittingRuleHandler? fittingRuleHandler,
            IFittingAPISatisfyHandler? satisfyHandler,
            IFittingAPIFeaturesHandler? featuresHandler,
            IEventAggregator eventAggregator,
            IPreferenceService? preferenceService,
            IUndoRedoService? undoRedoService)
        {
            _MenuService = menuService;
            _StringService = stringService;
            _RegionManager = regionManager;
            _CyveZoDialogService = cyvezoDialogService;
            _SessionHandler = sessionHandler;
            _Logger = logger;
            _FittingRuleHandler = fittingRuleHandler;
            _SatisfyHandler = satisfyHandler;
            _EventAggregator = eventAggregator;
            _FeaturesHandler = featuresHandler;
            _PreferenceService = preferenceService;
            _UndorRedoService = undoRedoService;
            _LoadedMenuIDs = new List<string>();
        }

        /// <summary>
        /// String resource IDs passed to _StringService.GetString to obtain the localized titles,
        /// labels and messages used by the menus and dialogs.
        /// </summary>
        private static class StringIDs
        {
            public const string BinauralCorrection = "6166";
            public const string InitialFitting = "2971";
            public const string UseBoneConduction = "2974";
            public const string UseUCL = "2975";
            public const string UseGainClamping = "3880";
            public const string ResetToInitialFit = "6905";
            public const string GainAdjustments = "1985";
            public const string EnableSafeFitting = "6595";
            public const string Coupler = "2944";
            public const string Two_CC_Coupler = "833";
            public const string OES_Coupler = "834";
            public const string InsertionGain = "832";
            public const string StimulusType = "2948";
            public const string Measurement = "2926";
            public const string PureTone = "2949";
            public const string SpeechWeight = "2950";
            public const string HearingLossSimulation = "1980";
            public const string AudiogramCounseling = "6893";
            public const string InSituAudiometry = "5869";
            public const string Yes = "843";
            public const string No = "841";
            public const string OK = "2197";
            public const string Simulate = "7600";
            public const string Continue = "8269";
            public const string Cancel = "2190";
            public const string InitialFit = "3985";
            public const string ResetToInitialFit2 = "3952";
            public const string InitialFitResetWarning = "5096";
            public const string SatisfyEnabledWarningForBinauralCorrection = "8201";
            public const string BinauralCorrectionWarning = "6167";
            public const string SelectAudiogramTitle = "2240";

        }

        /// <summary>
        /// Adds a single Reset to initial fit entry at the Instrument location of the hamburger
        /// menu, with sort index 202. It uses the same handler and can-execute rule as the Fitting
        /// menu entry.
        /// </summary>
        void RegisterHamburgerItems()
        {
            _ResetToInitialFitHamburgerCommand = new AnalyticsDelegateCommand(
                () => OnInitialFitRequested(true).Await(),  // call with keepAccessories parameter to true so that we keep the current accessories
                CanResetToInitialFit,
                InstrumentAutomationIds.ResetToInitialFitAction);

            // The hamburger item ID "ApplyInitialFitMenu" is different from the Fitting item ID,
            // so both entries can be registered at the same time.
            var resetInitialFitHamburgerItem = new CyveZoMenuItem
            {
                ID = "ApplyInitialFitMenu",
                Title = _StringService.GetString(StringIDs.ResetToInitialFit),
                Location = HamburgerMenuLocation.Instrument,
                SortIndex = 202,
                Command = _ResetToInitialFitHamburgerCommand,
                AutomationId = InstrumentAutomationIds.ResetToInitialFitAction
            };
            _MenuService.RegisterHamburgerMenu(resetInitialFitHamburgerItem);
        }

        #region Menu updates
        /// <summary>
        /// Sets the binaural correction check mark from the session and re-applies the matching
        /// correction. For example, a Bilateral session checks the item and calls
        /// SetBinauralCorrectionAsync(Bilateral, applyTargetsToGains), while any other aid quantity
        /// unchecks it and passes Unilateral. A null item, or a session without a valid fitted
        /// product, leaves both the item and the session untouched.
        /// </summary>
        private void UpdateBinauralCorrectionMenuItem(ICyveZoMenuItem? menuItem, bool applyTargetsToGains = true)
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - update binaural correction", Category.Info);

            if (menuItem != null)
            {
                // Despite its plural name, this is a boolean that is true only when the session is
                // currently Bilateral.
                var aidQuantities = _SessionHandler!.AidQuantity == AidQuantities.Bilateral;
                if (_SessionHandler.HasValidFittedProduct())
                {
                    menuItem.IsChecked = aidQuantities;
                    var aidQuantity = aidQuantities ? AidQuantities.Bilateral : AidQuantities.Unilateral;
                    _SessionHandler.SetBinauralCorrectionAsync(aidQuantity, applyTargetsToGains);
                }
            }
        }

        /// <summary>
        /// Rebuilds every Fitting-menu item this class owns and records their IDs. Binaural
        /// correction appears only when the ShowBinauralCorrection preference is true, and gain
        /// clamping only when the session reports it as visible. The remaining items are always
        /// added.
        /// </summary>
        private void BuildFittingMenus()
        {
            // The list is cleared at the start of each build so that a rebuild does not record IDs
            // twice.
            _LoadedMenuIDs.Clear();
            bool showBinauralCorrection = _PreferenceService!.GetValue<bool>("ShowBinauralCorrection");
            if (showBinauralCorrection)
            {
                // Unregisters any earlier BinauralCorrection item before adding the new one, so
                // repeated builds never leave two items with that ID.
                _MenuService.UnRegisterMenu("BinauralCorrection");
                var binauralCorrectionMenuItem = new CyveZoMenuItem
                {
                    ID = "BinauralCorrection",
                    ParentID = "Fitting",
                    Title = _StringService.GetString(StringIDs.BinauralCorrection),
                    Command = new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand<CyveZoMenuItem>(p => OnBinauralCorrectionSelected(p).Await(), CanExecuteBinauralCorrection, FittingAutomationIds.BinauralCorrectionAction)),
                    IsCheckable = true,
                    SortIndex = (int)MenuSortOrderEnum.BinauralCorrection,
                    AutomationId = FittingAutomationIds.BinauralCorrectionAction
                };
                // The item passes itself as the command parameter, so the handler can read and
                // invert its own IsChecked.
                binauralCorrectionMenuItem.CommandParameter = binauralCorrectionMenuItem;
                // Sets the initial check mark from the session before the item becomes visible.
                UpdateBinauralCorrectionMenuItem(binauralCorrectionMenuItem);
                _MenuService.RegisterMenu(binauralCorrectionMenuItem);
                _LoadedMenuIDs.Add("BinauralCorrection");
            }

            // A title-less item acting as a separator. It is left out of _LoadedMenuIDs.
            var initialFittingSeparatorMenuItem = new CyveZoMenuItem
            {
                ID = MenuSortOrderEnum.Separator_RFDB_UBC.ToString(),
                ParentID = "Fitting",
                Title = null,
                SortIndex = (int)MenuSortOrderEnum.Separator_RFDB_UBC,
            };
            _MenuService.RegisterMenu(initialFittingSeparatorMenuItem);

            // The initial check mark mirrors the session's current UseBoneConduction value.
            var useBoneConductionMenuItem = new CyveZoMenuItem
            {
                ID = "UseBoneConduction",
                ParentID = "Fitting",
                Title = _StringService.GetString(StringIDs.UseBoneConduction),
                Command = new AnalyticsDelegateCommand<CyvezoMenuItemCommandWrapper>(OnUseBoneConductionSelected, CanExecuteUseBoneConduction, FittingAutomationIds.UseBoneConductionAction),
                IsCheckable = true,
                SortIndex = (int)MenuSortOrderEnum.UseBoneConduction,
                IsChecked = _SessionHandler!.UseBoneConduction,
                AutomationId = FittingAutomationIds.UseBoneConductionAction
            };
            // The Value in the wrapper is a snapshot taken at build time.
            // OnUseBoneConductionSelected reads MenuItem.IsChecked rather than Value, so the
            // snapshot is not used when the item is clicked.
            useBoneConductionMenuItem.CommandParameter = new CyvezoMenuItemCommandWrapper(useBoneConductionMenuItem, _SessionHandler.UseBoneConduction);
            _MenuService.RegisterMenu(useBoneConductionMenuItem);
            _LoadedMenuIDs.Add("UseBoneConduction");

            var useUclMenuItem = new CyveZoMenuItem
            {
                ID = "UseUCL",
                ParentID = "Fitting",
                Title = _StringService.GetString(StringIDs.UseUCL),
                Command = new AnalyticsDelegateCommand<CyvezoMenuItemCommandWrapper>(OnUseUCLSelected, CanExecuteUseUCL, FittingAutomationIds.UseUCLAction),
                IsCheckable = true,
                IsChecked = _SessionHandler!.UseUCL,
                SortIndex = (int)MenuSortOrderEnum.UseUCL,
                AutomationId = FittingAutomationIds.UseUCLAction
            };
            useUclMenuItem.CommandParameter = new CyvezoMenuItemCommandWrapper(useUclMenuItem, _SessionHandler.UseUCL);
            _MenuService.RegisterMenu(useUclMenuItem);
            _LoadedMenuIDs.Add("UseUCL");

            // The gain clamping item, whose ID is EnableSafeFitting, is built only when the
            // session says it is visible. On a later rebuild it therefore disappears if visibility
            // has turned off.
            if (_SessionHandler.IsGainClampingVisible)
            {
                var useGainClampingMenuItem = new CyveZoMenuItem
                {
                    ID = "EnableSafeFitting",
                    ParentID = "Fitting",
                    Title = _StringService.GetString(StringIDs.EnableSafeFitting),
                    Command = new AnalyticsDelegateCommand<CyvezoMenuItemCommandWrapper>(p => OnGainClampingSelected(p).Await(), CanExecuteGainClamping, FittingAutomationIds.EnableSafeFittingAction),
                    IsCheckable = true,
                    IsChecked = _SessionHandler.UseGainClamping,
                    SortIndex = (int)MenuSortOrderEnum.EnableSafeFitting,
                    AutomationId = FittingAutomationIds.EnableSafeFittingAction
                };
                useGainClampingMenuItem.CommandParameter = new CyvezoMenuItemCommandWrapper(useGainClampingMenuItem, _SessionHandler.UseGainClamping);
                _MenuService.RegisterMenu(useGainClampingMenuItem);
                _LoadedMenuIDs.Add("EnableSafeFitting");
            }


            // Reset to intial fitting
            _ResetToInitialFitMenuCommand = new AnalyticsDelegateCommand(
                () => OnInitialFitRequested(true).Await(),  // call with keepAccessories parameter to true so that we keep the current accessories
                CanResetToInitialFit,
                ResetAutomationIds.InitialFitAction);

            // Fitting-menu counterpart of the hamburger reset entry. It is recorded in
            // _LoadedMenuIDs, so it is rebuilt together with the other Fitting items.
            var resetInitialFitMenuItem = new CyveZoMenuItem
            {
                ID = "ResetToInitialFitting",
                ParentID = "Fitting",
                Title = _StringService.GetString(StringIDs.ResetToInitialFit),
                Command = _ResetToInitialFitMenuCommand,
                SortIndex = (int)MenuSortOrderEnum.ResetToInitialFit,
                AutomationId = ResetAutomationIds.InitialFitAction
            };
            _MenuService.RegisterMenu(resetInitialFitMenuItem);
            _LoadedMenuIDs.Add("ResetToInitialFitting");
        }

        /// <summary>
        /// During a tele-audiology session, reset is allowed when the stored view model can read
        /// from the database, or when no view model is stored at all. Otherwise it needs an active
        /// product on at least one side, no mixed connected/simulated pairing, and a session that
        /// can be modified.
        /// </summary>
        private bool CanResetToInitialFit()
        {
            bool canExecute;
            if (_SessionHandler!.IsTAInSession)
            {
                // The storage service is resolved from the global container on every evaluation,
                // so the current tele-audiology view model is always picked up.
                var teleAudiologyViewModel = Prism.Ioc.ContainerLocator.Container.Resolve<ITypeInstanceStorageService<ITeleAudiologyViewModel>>();
                var viewModel = teleAudiologyViewModel?.Instance;
                canExecute = viewModel?.CanReadFromDataBase ?? true ;
            }
            else
            {
                canExecute = IsAtLeastOneProductActiveAndNotOneConnectedOneSimulated() && _SessionHandler.CanModifySession;
            }

            return canExecute;
        }

        /// <summary>
        /// Gain clamping is enabled by the same rule that governs reset outside a tele-audiology
        /// session. The wrapper argument is ignored.
        /// </summary>
        private bool CanExecuteGainClamping(CyvezoMenuItemCommandWrapper arg)
        {
            return IsAtLeastOneProductActiveAndNotOneConnectedOneSimulated() && _SessionHandler!.CanModifySession;
        }

        /// <summary>
        /// Returns true when either side has an active product and the session is not one side
        /// connected with the other simulated. For example, a left product with no right product
        /// and no mixed state gives true, while no product on either side gives false.
        /// </summary>
        private bool IsAtLeastOneProductActiveAndNotOneConnectedOneSimulated()
        {
            if ((_SessionHandler?.LeftActiveProduct != null) || (_SessionHandler?.RightActiveProduct != null))
            {
                return !_SessionHandler!.IsOneSideConnectedOneSideSimulated();
            }
            return false;
        }

        /// <summary>
        /// Enabled when a side that has an active product also has bone conduction data, the sides
        /// are not mixed connected/simulated, and the session can be modified. For example, a right
        /// product with bone conduction on the right is enough even if the left side has none.
        /// </summary>
        private bool CanExecuteUseBoneConduction(CyvezoMenuItemCommandWrapper arg)
        {
            if (((_SessionHandler?.LeftActiveProduct != null) && _SessionHandler.HasBoneConductionLeft) ||
                ((_SessionHandler?.RightActiveProduct != null) && _SessionHandler.HasBoneConductionRight))
            {
                if (!_SessionHandler!.IsOneSideConnectedOneSideSimulated())
                {
                    return _SessionHandler!.CanModifySession;
                }
            }

            return false;
        }

        /// <summary>
        /// Same rule as bone conduction, except that it checks for loudness discomfort data on each
        /// side.
        /// </summary>
        private bool CanExecuteUseUCL(CyvezoMenuItemCommandWrapper arg)
        {
            if (((_SessionHandler?.LeftActiveProduct != null) && _SessionHandler.HasLoudnessDiscomfortLeft) ||
                ((_SessionHandler?.RightActiveProduct != null) && _SessionHandler.HasLoudnessDiscomfortRight))
            {
                if (!_SessionHandler!.IsOneSideConnectedOneSideSimulated())
                {
                    return _SessionHandler!.CanModifySession;
                }
            }

            return false;
        }

        /// <summary>
        /// The menu item argument is ignored. The fitting rule must allow binaural correction, the
        /// sides must not be mixed connected/simulated, and the session must be modifiable.
        /// </summary>
        private bool CanExecuteBinauralCorrection(ICyveZoMenuItem? menuItem)
        {
            return _FittingRuleHandler!.CanApplyBinauralCorrection() && !_SessionHandler!.IsOneSideConnectedOneSideSimulated() && _SessionHandler.CanModifySession;
        }

        /// <summary>
        /// Runs after a click has toggled the check mark, and asks for confirmation before
        /// switching the aid quantity. In both dialog variants the neutral action, which also fires
        /// when the dialog is closed, inverts IsChecked again so that the item matches the
        /// unchanged session.
        /// </summary>
        private async Task OnBinauralCorrectionSelected(ICyveZoMenuItem? menuItem)
        {
            if (menuItem == null)
            {
                _Logger.Log("OnBinauralCorrectionSelected: invalid CyveZoMenuItem param", Category.Error);
                return;
            }

            // If Satisfy is enabled for both ears, a different warning is shown. Continue first
            // disables Satisfy on both ears, then switches binaural correction, then announces the
            // Satisfy change, and that order is kept inside the positive action.
            if (_SatisfyHandler!.IsSatisfyEnabled(EarSide.Both))
            {
                var messageViewParameters = new MessageViewParameter
                {
                    Message = _StringService.GetString(StringIDs.SatisfyEnabledWarningForBinauralCorrection),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = _StringService.GetString(StringIDs.Continue),
                    NeutralLabel = _StringService.GetString(StringIDs.Cancel),
                    PositiveAction = async () =>
                    {
                        await _SatisfyHandler.DisableSatisfyAsync(EarSide.Both);
                        await ProcessBinauralCorrectionChange();
                        _EventAggregator?.GetEvent<SatisfyEnabledChangedEvent>().Publish(new EventArgs<EarSide>(EarSide.Both));
                    },
                    NeutralAction = () =>
                    {
                        menuItem.IsChecked = !menuItem.IsChecked;
                        return Task.CompletedTask;
                    },
                    IsNeutralActionTriggeredOnCloseAction = true
                };

                var parameters = new DialogParameters
                 {
                     { "Title", _StringService.GetString(StringIDs.BinauralCorrection) },
                     { "MessageViewParameter", messageViewParameters }
                 };

                // When no dialog service is available, a completed task is awaited instead. No
                // dialog appears, and neither action runs.
                await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask);
            }
            else
            {
                // Without Satisfy the question is a plain Yes/No. Yes goes straight to
                // ProcessBinauralCorrectionChange.
                var messageViewParameters = new MessageViewParameter
                {
                    Message = _StringService.GetString(StringIDs.BinauralCorrectionWarning),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = _StringService.GetString(StringIDs.Yes),
                    NeutralLabel = _StringService.GetString(StringIDs.No),
                    PositiveAction = () => ProcessBinauralCorrectionChange(),
                    NeutralAction = () =>
                    {
                        menuItem.IsChecked = !menuItem.IsChecked;
                        return Task.CompletedTask;
                    },
                    IsNeutralActionTriggeredOnCloseAction = true
                };

                var parameters = new DialogParameters
                 {
                     { "Title", _StringService.GetString(StringIDs.BinauralCorrection) },
                     { "MessageViewParameter", messageViewParameters }
                 };

                await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask);
            }

        }

        /// <summary>
        /// Prepares and confirms a reset to the initial fit. It first finds out whether an active
        /// side has both conventional and in-situ air-conduction curves. If so, the user must pick
        /// the thresholds to import, and the flow stops when nothing is imported. A warning dialog
        /// then hands the captured in-situ flags to AcceptInitialFit or RejectInitialFit.
        /// </summary>
        private async Task OnInitialFitRequested(bool keepAccessories = false)
        {
            // Right side
            bool hasInSituCurve = false;
            if (_SessionHandler?.RightActiveProduct != null)
            {
                // The ?? 0 fallbacks make a missing audiogram, curve or frequency list count as
                // zero frequencies. Both curves need at least one assigned frequency before the
                // in-situ path is taken.
                if (((_SessionHandler.RightAudiogram?.GetConventionalACCurve()?.AssignedFrequencies?.Count ?? 0) > 0) &&
                    ((_SessionHandler.RightAudiogram?.GetInSituACCurve()?.AssignedFrequencies?.Count ?? 0) > 0))
                {
                    hasInSituCurve = true;
                }
            }

            // Left side
            if (!hasInSituCurve)
            {
                // The left side is examined only when the right side did not already qualify.
                if (_SessionHandler?.LeftActiveProduct != null)
                {
                    if (((_SessionHandler.LeftAudiogram?.GetConventionalACCurve()?.AssignedFrequencies?.Count ?? 0) > 0) &&
                        ((_SessionHandler.LeftAudiogram?.GetInSituACCurve()?.AssignedFrequencies?.Count ?? 0) > 0))
                    {
                        hasInSituCurve = true;
                    }
                }
            }

            // Each side's current in-situ choice is captured before any dialog opens. Accept and
            // Reject compare later values against these snapshots, and null means that side has no
            // audiogram.
            bool? isLeftInSitu = _SessionHandler?.LeftAudiogram?.UsingInSituCurves;
            bool? isRightInSitu = _SessionHandler?.RightAudiogram?.UsingInSituCurves;

            // Re-applies each side's current selection, passing true as the last argument, before
            // the import dialog can change it.
            if (isLeftInSitu != null)
            {
                _SessionHandler!.SetInSituAudiogramTypeToUse(EarSide.Left, (bool)isLeftInSitu, true);
            }

            if (isRightInSitu != null)
            {
                _SessionHandler!.SetInSituAudiogramTypeToUse(EarSide.Right, (bool)isRightInSitu, true);
            }

            if (hasInSituCurve)
            {
                // The import dialog is limited to the standard audiogram frequencies, and its
                // minimum and maximum are taken from that same list. The dialog writes back which
                // sides it imported through the context.
                var dialogContext = new ModalDialogContext
                {
                    IsAudiogramSelectMode = true,
                    AllowedFrequences = CurveConstants.AudiogramFrequencies,
                    MinFrequency = CurveConstants.AudiogramFrequencies.Min(),
                    MaxFrequency = CurveConstants.AudiogramFrequencies.Max()
                };

                var selectParameters = new DialogParameters
                {
                    { "Title", _StringService.GetString(StringIDs.SelectAudiogramTitle) },
                    { "DialogContext", dialogContext }
                };

                await (_CyveZoDialogService?.ShowDialogAsync("DialogImportThresholds", selectParameters) ?? Task.CompletedTask);

                // If neither side was imported, the reset is abandoned without showing the
                // confirmation.
                if (!dialogContext.WasRightAudiogramImported && !dialogContext.WasLeftAudiogramImported)
                {
                    return;
                }
            }

            // Closing the warning counts as Cancel, so RejectInitialFit also runs when the dialog
            // is simply dismissed.
            var messageViewParameters = new MessageViewParameter
            {
                Message = _StringService.GetString(StringIDs.InitialFitResetWarning),
                Thumbnail = ProgressStates.Warning,
                PositiveLabel = _StringService.GetString(StringIDs.Continue),
                NegativeLabel = _StringService.GetString(StringIDs.Cancel),
                PositiveAction = () => AcceptInitialFit(isLeftInSitu, isRightInSitu, keepAccessories),
                NegativeAction = () => RejectInitialFit(isLeftInSitu, isRightInSitu),
                IsNegativeActionTriggeredOnCloseAction = true
            };

            var parameters = new DialogParameters
            {
                { "Title", _StringService.GetString(StringIDs.ResetToInitialFit) },
                { "MessageViewParameter", messageViewParameters }
            };

            await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask);
        }

        /// <summary>
        /// Applies the reset for both ears while keeping accessories when asked. Sides whose
        /// in-situ use changed since the snapshot get their targets regenerated first. Frequency
        /// lowering is then re-evaluated for each ear, and the result is pushed to the device.
        /// CurrentCulture is held at the invariant culture during these steps and restored as the
        /// last step.
        /// </summary>
        private async Task AcceptInitialFit(bool? isLeftInSitu, bool? isRightInSitu, bool keepAccessories = false)
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Accept initial fit", Category.Info);

            // Zero stands for no side. Include is applied for each side whose in-situ flag differs
            // from its snapshot, and targets are regenerated only when earSide is no longer zero.
            EarSide earSide = (EarSide)0;

            var prevCulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            if (isLeftInSitu != null)
            {
                // A missing audiogram counts as not using in-situ curves. For example, a snapshot
                // of true with the audiogram now gone counts as a change.
                if ((_SessionHandler?.LeftAudiogram?.UsingInSituCurves ?? false) != (bool)isLeftInSitu)
                {
                    earSide.Include(EarSide.Left);
                }
            }                        

            if (isRightInSitu != null)
            {
                if ((_SessionHandler?.RightAudiogram?.UsingInSituCurves ?? false) != (bool)isRightInSitu)
                {
                    earSide.Include(EarSide.Right);
                }
            }

            if (earSide != (EarSide)0)
            {
                // Targets are regenerated before the reset so that the reset works from targets
                // that match the current in-situ choice. The audiogram event then tells listeners
                // which sides changed.
                await _FittingRuleHandler!.RegenerateTargetsAsync(earSide, true);
                _EventAggregator?.GetEvent<SessionAudiogramChangedEvent>().Publish(new EventArgs<EarSide>(earSide));
            }

            // Without a session handler the reset step is skipped. The SynchronizeWithDevice call
            // below still dereferences the handler.
            await (_SessionHandler?.ResetToInitialFitAsync(EarSide.Both, null, keepAccessories) ?? Task.CompletedTask);
            // The right ear is evaluated before the left, and each call publishes its own
            // FrequencyLoweringChanged event.
            EvaluateFrequencyLoweringGraph(EarSide.Right);
            EvaluateFrequencyLoweringGraph(EarSide.Left);

            // The device is synchronized only after the reset and the frequency lowering
            // evaluation are finished.
            await _SessionHandler!.SynchronizeWithDevice();

            System.Globalization.CultureInfo.CurrentCulture = prevCulture;
        }

        /// <summary>
        /// Puts back the captured in-situ choice on any side where it now differs, undoing a switch
        /// made by the import dialog. It completes synchronously.
        /// </summary>
        private Task RejectInitialFit(bool? isLeftInSitu, bool? isRightInSitu)
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Reject initial fit", Category.Info);

            EarSide earSide = (EarSide)0;
            if (isLeftInSitu != null)
            {
                // Unlike AcceptInitialFit, this reads the audiogram directly without a null
                // fallback. A side with a non-null snapshot had an audiogram when the snapshot was
                // taken.
                if (_SessionHandler!.LeftAudiogram.UsingInSituCurves != (bool)isLeftInSitu)
                {
                    earSide.Include(EarSide.Left);
                    _SessionHandler.SetInSituAudiogramTypeToUse(EarSide.Left, (bool)isLeftInSitu, true);
                }
            }

            if (isRightInSitu != null)
            {
                if (_SessionHandler!.RightAudiogram.UsingInSituCurves != (bool)isRightInSitu)
                {
                    earSide.Include(EarSide.Right);
                    _SessionHandler.SetInSituAudiogramTypeToUse(EarSide.Right, (bool)isRightInSitu, true);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks the features handler for the frequency lowering mapping, the lowered frequency and
        /// the maximum input frequency of one side, returned through out parameters. It publishes
        /// them unchanged on FrequencyLoweringChanged.
        /// </summary>
        private void EvaluateFrequencyLoweringGraph(EarSide side)
        {
            _FeaturesHandler!.GetFrequencyLoweringEvaluationGraph(side, out var frequencyMapping, out short? loweredFrequencies, out short? maxInputFrequency);
            _EventAggregator!.GetEvent<FrequencyLoweringChanged>().Publish(new GenericEventArgs<EarSide, string, short?, short?>(side, frequencyMapping, loweredFrequencies, maxInputFrequency));
        }
        #endregion

        #region Menu CommandHandlers
        /// <summary>
        /// By the time this runs the checkable item already holds the new state, so its IsChecked
        /// is sent to the session. The change is then announced for the side returned by
        /// GetActiveProductSide.
        /// </summary>
        private async Task OnGainClampingSelected(CyvezoMenuItemCommandWrapper param)
        {
            CyveZoLogger.Instance.Log($"Workflow:: Menu - Enable Feedback Guard={param.MenuItem.IsChecked}", Category.Info);

            await _SessionHandler!.SetUseGainClamping(param.MenuItem.IsChecked);
            _EventAggregator?.GetEvent<GainClampingChangedEvent>().Publish(new EventArgs<EarSide>(_SessionHandler.GetActiveProductSide()));
        }

        /// <summary>
        /// Value carries the boxed StimulusTypes value the item was built with. The cast is safe
        /// only because BuildViewmenus stores that type here. After the session is updated, the
        /// menu service marks the clicked item as checked.
        /// </summary>
        private async Task OnStimulusTypeSelected(CyvezoMenuItemCommandWrapper param)
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Select stimulus type", Category.Info);

            if (param?.Value != null)
            {
                // The check mark moves only after the awaited session update returns. A null
                // wrapper or value is logged and changes nothing.
                await _SessionHandler!.SetStimulusType((StimulusTypes)param.Value);
                _MenuService.CheckMenuItem(param.MenuItem);
            }
            else
            {
                _Logger.Log($"Setting Stimulus Type. Value {param?.Value}");
            }
        }

        /// <summary>
        /// Mirrors OnStimulusTypeSelected for couplers, except that the session property is set
        /// synchronously. Value must be the CouplerTypes value stored by BuildViewmenus.
        /// </summary>
        private void OnCouplerSelected(CyvezoMenuItemCommandWrapper param)
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Select coupler", Category.Info);

            if (param?.Value != null)
            {
                _Logger.Log("Setting Coupler Type to: " + param.Value?.ToString(), Category.Info);
                _SessionHandler!.CouplerType = (CouplerTypes)param.Value;
                _MenuService.CheckMenuItem(param.MenuItem);
            }
            else
            {
                _Logger.Log($"OnCouplerSelected: invalid CyvezoMenuItemCommandWrapper param", Category.Error);
            }
        }

        /// <summary>
        /// Navigates down a chain of nested regions from the outermost to the innermost:
        /// FittingPage in MainContent, and so on, ending with GainGridView in FittingAdjustments.
        /// Each ThenTo/In pair names a view and the region it is placed in.
        /// </summary>
        private void OnRequestGainAdjustment()
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Gain adjustment", Category.Info);

            _RegionManager.NavigateTo("FittingPage")
                .In("MainContent")
                .ThenTo("FittingPageMainContent")
                .In("FittingWholePage")
                .ThenTo("FittingSectionsView")
                .In("FittingContent")
                .ThenTo("GainChartsView")
                .In("ChartsContent")
                .ThenTo("GainGridView")
                .In("FittingAdjustments");
        }

        /// <summary>
        /// Copies the already toggled check state into the session. A missing wrapper or item is
        /// logged as an error.
        /// </summary>
        private void OnUseUCLSelected(CyvezoMenuItemCommandWrapper param)
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Use UCL", Category.Info);

            if (param?.MenuItem != null)
            {
                _SessionHandler!.UseUCL = param.MenuItem.IsChecked;
            }
            else
            {
                _Logger.Log($"OnUseUCLSelected: invalid CyvezoMenuItemCommandWrapper param", Category.Error);
            }
        }

        /// <summary>
        /// Same pattern as OnUseUCLSelected, applied to bone conduction.
        /// </summary>
        private void OnUseBoneConductionSelected(CyvezoMenuItemCommandWrapper param)
        {
            CyveZoLogger.Instance.Log("Workflow:: Menu - Use bone conduction", Category.Info);

            if (param?.MenuItem != null)
            {
                _SessionHandler!.UseBoneConduction = param.MenuItem.IsChecked;
            }
            else
            {
                _Logger.Log($"OnUseBoneConductionSelected: invalid CyvezoMenuItemCommandWrapper param", Category.Error);
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Clears the undo/redo history, switches the aid quantity and returns the device
        /// synchronization so the dialog action can await it. Bilateral becomes Unilateral, and any
        /// other value becomes Bilateral.
        /// </summary>
        private Task ProcessBinauralCorrectionChange()
        {
            _UndorRedoService?.Clear();
            _SessionHandler!.AidQuantity = _SessionHandler.AidQuantity == AidQuantities.Bilateral ? AidQuantities.Unilateral : AidQuantities.Bilateral;
            return _SessionHandler.SynchronizeWithDevice();
        }

        /// <summary>
        /// Can-execute rule for the coupler and stimulus child items: they are enabled only while
        /// the session can be modified.
        /// </summary>
        private bool CheckCanModifySession(CyvezoMenuItemCommandWrapper arg)
        {
            return _SessionHandler!.CanModifySession;
        }

        #endregion

        #region Menu Configs
        /// <summary>
        /// Adds two View submenus, Coupler type and Stimulus type, each with two checkable
        /// children. Their initial check marks come from the session. The child IDs
        /// "InsertionGain", "2ccCouler", "SpeechWeightedNoise" and "PureTone" are looked up by
        /// RefreshMenuItems, so they must stay in step with it.
        /// </summary>
        private void BuildViewmenus()
        {
            //build the main coupler menus
            _MenuService.RegisterMenu(new CyveZoMenuItem
            {
                ID = "CouplerType",
                ParentID = "View",
                Title = _StringService.GetString(StringIDs.Coupler),
                Command = new AnalyticsDelegateCommand<CyvezoMenuItemCommandWrapper>(
                    DoNothing,
                    CanSelectCoupler,
                    ViewAutomationIds.CouplerAction),
                SortIndex = (int)MenuSortOrderEnum.Coupler,
                AutomationId = ViewAutomationIds.CouplerAction
            });

            // The insertion gain entry stands for CouplerTypes.InsertionGain, and its automation ID
            // is derived from that enum name.
            var insertionItemAutomationId = ViewAutomationIds.GetCouplerActionItemsAutomationIds(CouplerTypes.InsertionGain.ToString());
            // Checked at build time only when the session already uses insertion gain.
            // RefreshMenuItems keeps the mark current after that.
            var insertionMenuItem = new CyveZoMenuItem
            {
                ID = "InsertionGain",
                ParentID = "CouplerType",
                Title = _StringService.GetString(StringIDs.InsertionGain),
                Command = new AnalyticsDelegateCommand<CyvezoMenuItemCommandWrapper>(
                    OnCouplerSelected,
                    CheckCanModifySession,
                    insertionItemAutomationId),
                SortIndex = (int)MenuSortOrderEnum.InsertionGain,
                IsCheckable = true,
                IsChecked = _SessionHandler!.CouplerType == CouplerTypes.InsertionGain,
                AutomationId = insertionItemAutomationId
            };
            insertionMenuItem.CommandParameter = new CyvezoMenuItemCommandWrapper(insertionMenuItem, CouplerTypes.InsertionGain);
            _MenuService.RegisterMenu(insertionMenuItem);

            // The automation ID is derived from the enum name, as for the insertion gain entry.
            var couplerItemAutomationId = ViewAutomationIds.GetCouplerActionItemsAutomationIds(CouplerTypes._2CC.ToString());
            // The ID "2ccCouler" is spelled this way in RefreshMenuItems as well. Renaming it in
            // only one place would stop the 2cc coupler from being re-checked.
            var couplerMenuItem = new CyveZoMenuItem
            {
                ID = "2ccCouler",
                ParentID = "CouplerType",
                Title = _StringService.GetString(StringIDs.Two_CC_Coupler),
                Command = new AnalyticsDelegateCommand<CyvezoMenuItemCommandWrapper>(
                    OnCouplerSelected,
                    CheckCanModifySession,
                    couplerItemAutomationId),
                SortIndex = (int)MenuSortOrderEnum.TwoCCCoupler,
                IsCheckable = true,
                IsChecked = _SessionHandler.CouplerType == CouplerTypes._2CC,
                AutomationId = couplerItemAutomationId
            };
            couplerMenuItem.CommandParameter = new CyvezoMenuItemCommandWrapper(couplerMenuItem, CouplerTypes._2CC);
            _MenuService.RegisterMenu(couplerMenuItem);

            //build the main Stimulus Type menu
            _MenuService.RegisterMenu(new CyveZoMenuItem
            {
                ID = "StimulusType",
                ParentID = "View",
                Title = _StringService.GetString(StringIDs.StimulusType),
                SortIndex = (int)MenuSortOrderEnum.StimulusType,
                AutomationId = ViewAutomationIds.StimulusAction
            });

            // The stimulus parent above has no command, so only these children react to clicks.
            // Speech-weighted noise is stored as StimulusTypes.Speech for OnStimulusTypeSelected.
            var speechItemAutomationId = ViewAutomationIds.GetStimulusActionItemsAutomationIds(StimulusTypes.Speech.ToString());
            var speechMenuItem = new CyveZoMenuItem
            {
                ID = "SpeechWeightedNoise",
                ParentID = "StimulusType",
                Title = _StringService.GetString(StringIDs.SpeechWeight),
                Command = new AnalyticsDelegateCommand<CyvezoMenuItemCommandWrapper>(
                    c => OnStimulusTypeSelected(c).Await(),
                    CheckCanModifySession,
                    speechItemAutomationId),
                SortIndex = (int)MenuSortOrderEnum.SpeechWeightedNoise,
                IsCheckable = true,
                IsChecked = _SessionHandler.StimulusType == StimulusTypes.Speech,
                AutomationId = speechItemAutomationId
            };
            speechMenuItem.CommandParameter = new CyvezoMenuItemCommandWrapper(speechMenuItem, StimulusTypes.Speech);
            _MenuService.RegisterMenu(speechMenuItem);

            // The pure tone entry follows the same pattern, and RefreshMenuItems selects it
            // whenever the session's stimulus type is anything other than Speech.
            var pureItemAutomationId = ViewAutomationIds.GetStimulusActionItemsAutomationIds(StimulusTypes.PureTone.ToString());
            var pureMenuItem = new CyveZoMenuItem
            {
                ID = "PureTone",
                ParentID = "StimulusType",
                Title = _StringService.GetString(StringIDs.PureTone),
                Command = new AnalyticsDelegateCommand<CyvezoMenuItemCommandWrapper>(
                    c => OnStimulusTypeSelected(c).Await(),
                    CheckCanModifySession,
                    pureItemAutomationId),
                SortIndex = (int)MenuSortOrderEnum.PureTone,
                IsCheckable = true,
                IsChecked = _SessionHandler.StimulusType == StimulusTypes.PureTone,
                AutomationId = pureItemAutomationId
            };
            pureMenuItem.CommandParameter = new CyvezoMenuItemCommandWrapper(pureMenuItem, StimulusTypes.PureTone);
            _MenuService.RegisterMenu(pureMenuItem);
        }

        /// <summary>
        /// Governs the Coupler parent item. It checks only the mixed connected/simulated state and,
        /// unlike its children, not whether the session can be modified.
        /// </summary>
        private bool CanSelectCoupler(CyvezoMenuItemCommandWrapper arg)
        {
            return !_SessionHandler!.IsOneSideConnectedOneSideSimulated();
        }

        /// <summary>
        /// The Coupler parent needs a command only so that CanSelectCoupler can enable or disable
        /// it; running it does nothing.
        /// </summary>
        private void DoNothing(CyvezoMenuItemCommandWrapper obj)
        {
        }
        #endregion
        #region Menu subscription handlers

        /// <summary>
        /// Subscribes to nine events. A host data change rebuilds the Fitting menus, a
        /// tele-audiology change re-evaluates the reset commands, and every other event refreshes
        /// the check marks with flags that depend on the event. The same method groups must be
        /// passed to UnSuscribeFromEvents so that Prism can match and remove each subscription.
        /// </summary>
        private void SuscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(HandleInitialFitCompletedEvent);
                _EventAggregator.GetEvent<HostDataProcessedEvent>().Subscribe(OnHostChange);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompletedEvent);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompletedEvent);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(HandleProductActivatedEvent);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
                _EventAggregator.GetEvent<TargetRuleChangedEvent>().Subscribe(OnTargetRuleChanged);
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(HandleTeleaudiologySession);
            }
        }

        /// <summary>
        /// Mirrors SuscribeToEvents one for one, including the null-conditional call on the
        /// connection status event.
        /// </summary>
        private void UnSuscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(HandleInitialFitCompletedEvent);
                _EventAggregator.GetEvent<HostDataProcessedEvent>().Unsubscribe(OnHostChange);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompletedEvent);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompletedEvent);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(HandleProductActivatedEvent);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
                _EventAggregator.GetEvent<TargetRuleChangedEvent>().Unsubscribe(OnTargetRuleChanged);
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(HandleTeleaudiologySession);
            }
        }

        /// <summary>
        /// Entering or leaving tele-audiology changes the outcome of CanResetToInitialFit, so both
        /// reset entries are told to re-query it.
        /// </summary>
        private void HandleTeleaudiologySession(ITeleAudiologyViewModel arg)
        {
            _ResetToInitialFitMenuCommand?.RaiseCanExecuteChanged();
            _ResetToInitialFitHamburgerCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A fitting rule change passes true for isFittingRuleChange, which skips the binaural
        /// correction step in RefreshMenuItems.
        /// </summary>
        private void OnTargetRuleChanged(EventArgs obj)
        {
            RefreshMenuItems(true, true);
        }

        private void OnProductCleared(EventArgs<EarSide> obj)
        {
            RefreshMenuItems(false, true);
        }

        private void OnConnectionStatusChanged(EarSide obj)
        {
            RefreshMenuItems(false, true);
        }

        /// <summary>
        /// After an instrument read, applyTargetsToGains is false. Any binaural correction
        /// re-applied by the refresh is then passed false for that flag, so it does not apply
        /// targets to the gains just read.
        /// </summary>
        private void OnInstrumentReadCompletedEvent(EventArgs args)
        {
            RefreshMenuItems(false, false);
        }

        private void OnHostLoadCompletedEvent(EventArgs args)
        {
            RefreshMenuItems(false, true);
        }

        private void HandleProductActivatedEvent(EventArgs<EarSide> obj)
        {
            RefreshMenuItems(false, true);
        }

        /// <summary>
        /// Re-derives the menu check marks from the session. A 2cc coupler selects "2ccCouler" and
        /// any other coupler selects "InsertionGain". Speech selects "SpeechWeightedNoise" and any
        /// other stimulus selects "PureTone". Binaural correction is handled unless this is a
        /// fitting rule change, and the gain clamping check follows UseGainClamping. Each step is
        /// skipped quietly when its menu item is not registered.
        /// </summary>
        private void RefreshMenuItems(bool isFittingRuleChange = false, bool applyTargetsToGains = true)
        {
            var coupler = _MenuService.GetMenuItemById("CouplerType", _MenuService.MenuItems);
            if (coupler != null)
            {
                var id = _SessionHandler!.CouplerType.Equals(CouplerTypes._2CC) ? "2ccCouler" : "InsertionGain";
                var menuItem = _MenuService.GetMenuItemById(id, coupler.Children);
                if (menuItem != null)
                {
                    _MenuService.CheckMenuItem(menuItem);
                }
            }

            var stimulus = _MenuService.GetMenuItemById("StimulusType", _MenuService.MenuItems);
            if (stimulus != null)
            {
                var id = _SessionHandler!.StimulusType.Equals(StimulusTypes.Speech) ? "SpeechWeightedNoise" : "PureTone";
                var menuItem = _MenuService.GetMenuItemById(id, stimulus.Children);
                if (menuItem != null)
                {
                    _MenuService.CheckMenuItem(menuItem);
                }
            }

            // When the binaural item is shown, it is re-synced from the session. When it is hidden
            // but correction is allowed, the BinauralCorrection preference decides instead: true
            // applies Bilateral and false applies Unilateral.
            if (!isFittingRuleChange)
            {
                bool showBinauralCorrection = _PreferenceService!.GetValue<bool>("ShowBinauralCorrection");
                if (showBinauralCorrection)
                {
                    var menuItem = _MenuService.GetMenuItemById("BinauralCorrection", _MenuService.MenuItems);
                    UpdateBinauralCorrectionMenuItem(menuItem, applyTargetsToGains);
                }
                else if (_FittingRuleHandler!.CanApplyBinauralCorrection() && !_SessionHandler!.IsOneSideConnectedOneSideSimulated() && _SessionHandler.CanModifySession)
                {
                    bool isBinauralCorrectionSet = _PreferenceService.GetValue<bool>("BinauralCorrection");
                    var aidQuantity = isBinauralCorrectionSet ? AidQuantities.Bilateral : AidQuantities.Unilateral;
                    _SessionHandler.SetBinauralCorrectionAsync(aidQuantity, applyTargetsToGains);
                }
            }

            var useGainClampingMenuItem = _MenuService.GetMenuItemById("EnableSafeFitting", _MenuService.MenuItems);
            if (useGainClampingMenuItem != null) useGainClampingMenuItem.IsChecked = _SessionHandler!.UseGainClamping;
        }

        /// <summary>
        /// A completed initial fit refreshes everything, including binaural correction with targets
        /// applied to gains.
        /// </summary>
        private void HandleInitialFitCompletedEvent(EventArgs<EarSide> obj)
        {
            RefreshMenuItems(false, true);
        }

        #endregion
        /// <summary>
        /// Host data can change preferences and gain clamping visibility, so the Fitting items are
        /// rebuilt rather than just refreshed.
        /// </summary>
        private void OnHostChange(EventArgs obj)
        {
            UnregisterFittingMenus();//unregister the settings menus
            BuildFittingMenus();//then rebuild them
        }

        /// <summary>
        /// Removes the recorded Fitting items that are still children of the Fitting menu. It does
        /// nothing when no ID is recorded or when the Fitting menu cannot be found. The ID list is
        /// not cleared here, because BuildFittingMenus clears it when it rebuilds.
        /// </summary>
        private void UnregisterFittingMenus()
        {
            var fittingMenus = _MenuService.GetMenuItemById("Fitting", _MenuService.MenuItems)?.Children;
            if (_LoadedMenuIDs?.Count > 0 && fittingMenus != null)
            {
                foreach (var menuItemId in _LoadedMenuIDs)
                {
                    var menuItem = _MenuService.GetMenuItemById(menuItemId, fittingMenus);
                    // An ID whose item is no longer among the Fitting children is skipped rather
                    // than unregistered.
                    if (!(fittingMenus.Contains(menuItem))) continue;
                        _MenuService.UnRegisterMenu(menuItemId);//use settings menu service to unregister from there
                }
            }
        }

        /// <summary>
        /// Subscriptions come before the build, so events raised while the build is queued are not
        /// missed. The returned task completes once the dispatcher has run BuildMenus at
        /// ContextIdle priority.
        /// </summary>
        public async Task SetupMenus()
        {
            SuscribeToEvents();//establish preferences subscription first, so that we are always listening for these status changes
            await Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher. The Fitting items come first, then the
        /// View items, then the hamburger entry.
        /// </summary>
        void BuildMenus()
        {
            //only build out view and fitting menu items here, all preference dependant items will be taken care of in the onhostchanged method

            BuildFittingMenus();
            BuildViewmenus();
            RegisterHamburgerItems();
        }

        #region IDisposable

        /// <summary>
        /// Only removes the event subscriptions. Menu items registered with the menu service are
        /// left in place.
        /// </summary>
        public void Dispose()
        {
            UnSuscribeFromEvents();
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
