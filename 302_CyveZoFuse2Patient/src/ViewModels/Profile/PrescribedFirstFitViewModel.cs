/*
 * Drives a profile card where the user picks a target rule, an experience level and a percentage
 * gain for a prescribed first fit, and pushes each choice into the fitting session and then to the
 * device. The constructor collects the fitting handlers and builds three combo boxes and a
 * recalculate checkbox. InitializeAsync fills them from preferences and the session, and applies
 * first-fit defaults when CanApplyPFF allows it. Handlers subscribed through Prism's event
 * aggregator rebuild or re-sync the controls after host loads, instrument reads, connection
 * changes and target rule events. User changes are tracked in a dirty map plus a marker list, and
 * they are blocked with a reverting dialog while Satisfy is on. When the page is left,
 * ShouldPromptToSaveData offers to recalculate and save, or to restore the cached saved-or-default
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Automation.Patient;
using CyveZo.Fuse3.Dialogs;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.ViewModels.Profile
{
    /// <summary>
    /// Implements INavigationAware so that Prism calls OnNavigatedTo each time the page is shown,
    /// and IsNavigationTarget returning true makes Prism reuse this one instance instead of
    /// creating a new one.
    /// </summary>
    public class PrescribedFirstFitViewModel : BaseViewModel, INavigationAware
    {
        private readonly IPreferenceService _PreferenceService;
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        /// <summary>
        /// Taken from the framework in the constructor and then overwritten by the injected
        /// fitting-rule handler, so the injected instance is the one every target rule read and
        /// write in this class goes through.
        /// </summary>
        private readonly IFittingAPIFittingRuleHandler _FittingRules;
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIGainHandler _FittingGainHndler;
        private readonly IBindableFactory _BindableFactory;
        private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;

        /// <summary>
        /// Holds one flag per PrescribedFirstFit_Data value, and each flag is true while that kind
        /// of data carries an unsaved user change. IsDirty is true when any flag is set, and
        /// InitializePFFDataLookup clears every flag.
        /// </summary>
        private Dictionary<PrescribedFirstFit_Data, bool> _PFFDataToProcess;
        /// <summary>
        /// Holds markers saying whether gains and experience level were last set by the user or by
        /// reset to default. EvaluateDataEvents reads them so a change that follows a reset clears
        /// the dirty flag instead of setting it.
        /// </summary>
        private readonly List<PrescribedFirstFit_DataEvents> _DataEvents;

        /// <summary>
        /// Holds the value ShouldPromptToSaveData returns. It is false only when the save dialog
        /// ends with None or Cancel.
        /// </summary>
        private bool _ShouldContinueNavigation;
        /// <summary>
        /// Set after a save, an apply, a cancel, a host data load or an instrument read. While it
        /// is true, HasChangedData reports nothing to save. EvaluateDataEvents and a user target
        /// rule change clear it again.
        /// </summary>
        private bool _HasSavedData;
        /// <summary>
        /// Mirrors the recalculate checkbox. Its negation is passed to target regeneration and to
        /// the experience level recalculation, and a null value counts as false there, so those
        /// calls receive true.
        /// </summary>
        private bool? _RecalculateTargetsOnly = null;
        /// <summary>
        /// Set when the user picks a different target rule. HasChangedData treats it as an unsaved
        /// change even though target rules have no entry in the dirty map.
        /// </summary>
        private bool _TargetRuleChangedDuringSession = false;
        /// <summary>
        /// Passed to ReCalculateExperienceLevel so the recalculation knows a target rule was chosen
        /// on this visit. OnNavigatedTo clears it.
        /// </summary>
        private bool _TargetRuleChanged = false;
        /// <summary>
        /// True between the InitialFitStarted and InitialFitCompleted events. During that time
        /// GainLevelChanged applies gain changes even when Satisfy is on.
        /// </summary>
        private bool _IsResetToInitialFitInProgress = false;

        /// <summary>
        /// The _Previous fields hold the value last applied, which the Satisfy dialogs revert to.
        /// The _CachedSessionSavedOrDefault fields hold the baseline that a cancelled save
        /// restores. SetAppliedSavedData copies each previous value into its cached partner.
        /// </summary>
        private PreferenceValue _PreviousGains = null;
        private PreferenceValue _CachedSessionSavedOrDefaultGains = null;
        private PreferenceValue _PreviousExperienceLevel = null;
        private PreferenceValue _CachedSessionSavedOrDefaultExperienceLevel = null;
        private RulePrefValue _PreviousTargetRule = null;
        private RulePrefValue _CachedSessionSavedOrDefaultTargetRule = null;
        private readonly IUndoRedoService _UndoRedoService;
        private readonly IPatient _Patient;
        /// <summary>
        /// Lets ShiftINRandNoiseTrackerBasedOnExperienceLevel run even when CanModifyPFFCard is
        /// false. It is set only while InitializeAddedSideIfNeeded applies defaults to the added
        /// side.
        /// </summary>
        private bool _InitializeDefaultsForAddedSide = false;
        private bool _IsPFFCardEnabled;
        private IBindableCheckBoxViewModel<IBindableContentControlViewModel<ObjectName>> _RecalculateTargetCurvesBindableCheckBoxViewModel;
        private AcceptableNoiseLevelSettingsViewModel _TargetRuleSettings;
        private AcceptableNoiseLevelSettingsViewModel _ExperienceLevelSetting;
        private AcceptableNoiseLevelSettingsViewModel _GainLevelSetting;
        /// <summary>
        /// While false, GainLevelChanged ignores selection changes. HandleResponsesChanged clears
        /// it briefly around its own selection change, leaving the page through the prompt or
        /// ApplyPrescribedFirstFitChanges clears it, and OnNavigatedTo sets it again.
        /// </summary>
        private bool _HandlePercetageGainChange = true;

        /// <summary>
        /// The order of steps matters: strings are registered before the Initialize calls at the
        /// end, which resolve labels through GetString, and _BindableFactory is assigned before
        /// them because each one creates its controls through it.
        /// </summary>
        public PrescribedFirstFitViewModel(IFittingFrameWorkAPI framework, ICyveZoDialogService cyvezoDialogService,
            IStringServiceManager stringService,
            IPreferenceService preferenceService,
            ICyveZoLogger logger,
            IFittingAPIFittingRuleHandler fittingRuleHandler,
            IEventAggregator eventAggregator,
            IFittingAPIGainHandler fittingGainHndler,
            IBindableFactory bindableFactory,
            IUndoRedoService undoRedoService)
            : base(stringService, cyvezoDialogService)
        {
            // Strings
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            // When framework is null, these handlers stay null, and later null-conditional checks
            // on _SatisfyHandler and _ReconfigurationHandler then fall back to false.
            if (framework != null)
            {
                _SessionHandler = framework.SessionProperties;
                _ProgramsHandler = framework.Programs;
                _SatisfyHandler = framework.Satisfy;
                _FittingRules = framework.FittingRuleHandler;
                _HostHandler = framework.HostHandler;
                _ReconfigurationHandler = framework.Reconfiguration;
            }

            _EventAggregator = eventAggregator;
            _Patient = _SessionHandler.Patient;
            _PreferenceService = preferenceService;
            _Logger = logger;
            _FittingRules = fittingRuleHandler;
            _FittingGainHndler = fittingGainHndler;
            _BindableFactory = bindableFactory;

            // Builds the dirty map with every flag false before any handler can write to it.
            InitializePFFDataLookup();
            _DataEvents = new List<PrescribedFirstFit_DataEvents>();

            _ShouldContinueNavigation = true;
            _HasSavedData = false;
            _UndoRedoService = undoRedoService;

            InitializeTargetRuleSettings();
            InitializeExperienceLevelSetting();
            InitializeGainLevelSettings();
            InitializeRecalculateTargetCurvesBindable();
        }

        #region Properties
        public bool IsPFFCardEnabled
        {
            get => _IsPFFCardEnabled;
            set => SetProperty(ref _IsPFFCardEnabled, value);
        }
        public IBindableCheckBoxViewModel<IBindableContentControlViewModel<ObjectName>> RecalculateTargetCurvesBindableCheckBoxViewModel
        {
            get => _RecalculateTargetCurvesBindableCheckBoxViewModel;
            set => SetProperty(ref _RecalculateTargetCurvesBindableCheckBoxViewModel, value);
        }

        public AcceptableNoiseLevelSettingsViewModel TargetRuleSettings
        {
            get => _TargetRuleSettings;
            set => SetProperty(ref _TargetRuleSettings, value);
        }

        public AcceptableNoiseLevelSettingsViewModel ExperienceLevelSetting
        {
            get => _ExperienceLevelSetting;
            set => SetProperty(ref _ExperienceLevelSetting, value);
        }

        public AcceptableNoiseLevelSettingsViewModel GainLevelSetting
        {
            get => _GainLevelSetting;
            set => SetProperty(ref _GainLevelSetting, value);
        }

        /// <summary>
        /// Backs the reset-to-default availability. User changes set it from IsDirty, while loads,
        /// resets and initial-fit completion set it to false.
        /// </summary>
        private bool _canResetToDefault;

        public bool CanResetToDefault
        {
            get => _canResetToDefault;
            set => SetProperty(ref _canResetToDefault, value);
        }
        #endregion

        #region Method(s)

        /// <summary>
        /// A null Satisfy handler counts as Satisfy being off.
        /// </summary>
        private bool IsSatisfyEnabled()
        {
            return _SatisfyHandler?.IsSatisfyEnabled(EarSide.Both) ?? false;
        }

        /// <summary>
        /// Returns early when full defaults will be applied anyway or when both sides already have
        /// a product. Otherwise, for a monaural-to-binaural session in simulation mode, it applies
        /// defaults only to the side that lacks a product. For example, a left product with a null
        /// right product selects Right.
        /// </summary>
        private async Task InitializeAddedSideIfNeeded()
        {
            bool canApplyPFF = await CanApplyPFF();
            if (canApplyPFF || (_HostHandler.LeftSessionInformation.Product != null && _HostHandler.RightSessionInformation.Product != null))
            {
                return;
            }

            if (_SessionHandler.IsMonauralToBinaural && _SessionHandler.Mode == Fuse3.Shared.Common.FittingMode.SimulationMode)
            {
                XPlatform.Common.EarSide sideActive = _HostHandler.LeftSessionInformation.Product == null ? XPlatform.Common.EarSide.Left : XPlatform.Common.EarSide.Right;
                _InitializeDefaultsForAddedSide = true;
                await ApplyPFFDefaultsForActivatedSide(sideActive);
                _InitializeDefaultsForAddedSide = false;
            }
        }

        /// <summary>
        /// Makes the last applied values the restore baseline. InitializePFFControls, which runs
        /// right after this, sets both fields again for gains and experience level.
        /// </summary>
        private void InitializeCachedData()
        {
            _CachedSessionSavedOrDefaultGains = _PreviousGains;
            _CachedSessionSavedOrDefaultExperienceLevel = _PreviousExperienceLevel;
            _CachedSessionSavedOrDefaultTargetRule = _PreviousTargetRule;
        }

        /// <summary>
        /// Aligns the combo box with the fitting-rule handler's current rule by Id. If no item
        /// matches, FirstOrDefault yields null and the combo box is left with no selection.
        /// </summary>
        private void InitializeTargetRulesToCurrent()
        {
            RulePrefValue currentTargetRule = _FittingRules.TargetRule;
            if (currentTargetRule != null)
            {
                /*
                    On the second sesion after any changes done on PFF on previous session, the only component that
                    would be updated on the session handler would be the target rule changed on fitting api handler.
                    Since target rule bindables are only updated on page navigation, the target rule changes would never be detected from the viewmodel.
                */
                _CachedSessionSavedOrDefaultTargetRule = currentTargetRule;
                var targetRule = TargetRuleSettings.ComboBox.ItemsSource.FirstOrDefault(x => x.Content.Id == currentTargetRule.Id);
                TargetRuleSettings.ComboBox.SelectedItem = targetRule;
            }
        }

        /// <summary>
        /// Returns false when the session cannot be modified or when one side is connected and the
        /// other simulated. Only when both checks pass does it await the paired-device check, and a
        /// monaural read from a binaurally paired device also makes it false.
        /// </summary>
        private async Task<bool> CanModifyPFFCard()
        {
            var canModify = _SessionHandler.CanModifySession && !_SessionHandler.IsOneSideConnectedOneSideSimulated();
            if (canModify)
            {
                var mopWithBi = await _SessionHandler.IsMonauralReadFromBinaurallyPairedDevice();
                canModify = !mopWithBi;
            }
            return canModify;
        }

        /// <summary>
        /// The IsInitialized guard keeps the event subscriptions from being added twice. Dispose
        /// removes them.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                SubscribeToEvents();
                IsInitialized = true;
            }
        }

        /// <summary>
        /// The order of steps matters: the card is enabled first, the baseline is cached, the
        /// controls are filled, the added side is handled, and the target rule is aligned with the
        /// fitting handler, all before defaults may be applied. IsLoading stays true until a valid
        /// fitted product exists, and HandleHostDataProcessed clears it later.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            CanResetToDefault = false;
            IsPFFCardEnabled = await CanModifyPFFCard();

            InitializeCachedData();

            await InitializePFFControls();

            await InitializeAddedSideIfNeeded();

            InitializeTargetRulesToCurrent();

            bool shouldApplyPFF = await CanApplyPFF();

            if (shouldApplyPFF)
            {
                await ApplyPFFDefaults();
            }

            IsLoading = !_SessionHandler.HasValidFittedProduct();

            IsInitializedAsync = true;
            IsLoadingAsync = false;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the action on the WPF UI thread and waits for it to finish, so
        /// the caller sees the combo box change as soon as this returns. A null action is ignored.
        /// </summary>
        private void PostOnMainThread(Action action)
        {
            if (action != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Creates the target rule combo box empty, and InitializeTargetRuleBindable fills it
        /// later. The selection command runs TargetRuleChanged through Await, so the command itself
        /// returns without waiting for it.
        /// </summary>
        private void InitializeTargetRuleSettings()
        {
            TargetRuleSettings = new AcceptableNoiseLevelSettingsViewModel();
            TargetRuleSettings.LabelContent = GetString(RunTimeStringIDs.TargetRuleLabel);
            TargetRuleSettings.ComboBox = _BindableFactory.CreateBindableComboBoxViewModel<IBindableContentControlViewModel<PreferenceValue>>();
            TargetRuleSettings.ComboBox.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<IBindableContentControlViewModel<PreferenceValue>>();
            TargetRuleSettings.ComboBox.AutomationId = ProfileAutomationIds.TargetRulesAutomationIDs;
            TargetRuleSettings.ComboBox.SelectionChangedCommand = new Fuse3.Presentation.Commands.AnalyticsDelegateCommand(() => TargetRuleChanged().Await(), TargetRuleSettings.ComboBox.AutomationId);
        }

        private void InitializeExperienceLevelSetting()
        {
            ExperienceLevelSetting = new AcceptableNoiseLevelSettingsViewModel();
            ExperienceLevelSetting.LabelContent = GetString(RunTimeStringIDs.ExperienceLevelLabel);
            ExperienceLevelSetting.TootipContent = GetString(RunTimeStringIDs.ExperienceLevelLabelToolTip);
            ExperienceLevelSetting.ComboBox = _BindableFactory.CreateBindableComboBoxViewModel<IBindableContentControlViewModel<PreferenceValue>>();
            ExperienceLevelSetting.ComboBox.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<IBindableContentControlViewModel<PreferenceValue>>();
            ExperienceLevelSetting.ComboBox.AutomationId = ProfileAutomationIds.ExperienceLevelsAutomationIDs;
            ExperienceLevelSetting.ComboBox.SelectionChangedCommand = new Fuse3.Presentation.Commands.AnalyticsDelegateCommand(() => ExperienceLevelChanged().Await(), ExperienceLevelSetting.ComboBox.AutomationId);
        }

        /// <summary>
        /// Creates a temporary gain combo box with no items. InitializeGainLevelSettingComboBox
        /// replaces it with a filled one whose selection command is wired.
        /// </summary>
        private void InitializeGainLevelSettings()
        {
            GainLevelSetting = new AcceptableNoiseLevelSettingsViewModel();
            GainLevelSetting.LabelContent = GetString(RunTimeStringIDs.PercentGainLabel);
            GainLevelSetting.TootipContent = GetString(RunTimeStringIDs.PercentageGainLabelToolTip);
            GainLevelSetting.ComboBox = _BindableFactory.CreateBindableComboBoxViewModel<IBindableContentControlViewModel<PreferenceValue>>();
        }

        /// <summary>
        /// In programming mode this is true when there is no host or legacy data, or when a
        /// monaural-to-binaural session has active products on both sides. In simulation mode it is
        /// false while a device is being read or a connect status asks to read or reuse data;
        /// otherwise it is true when there is no data or both ears are a first fit. Any other mode
        /// gives false.
        /// </summary>
        private async Task<bool> CanApplyPFF()
        {
            var canModifyPFF = await CanModifyPFFCard();
            if (!canModifyPFF)
            {
                return false;
            }

            if (_SessionHandler.Mode == Fuse3.Shared.Common.FittingMode.ProgrammingMode)
            {
                var noDataToLoad = await NoDataToLoad();
                return noDataToLoad || (_SessionHandler.IsMonauralToBinaural && _SessionHandler.LeftActiveProduct != null && _SessionHandler.RightActiveProduct != null);
            }
            else if (_SessionHandler.Mode == Fuse3.Shared.Common.FittingMode.SimulationMode)
            {
                // ReadOnConnect together with IsLoadingAsync catches an instrument that was
                // already connected while InitializeAsync is still running.
                if (_SessionHandler.IsReadingDevice || ReadInstrumentOrSessionOnConnect() ||
                    (_SessionHandler.ReadOnConnect && IsLoadingAsync)) // This is for when instrument was already in fitting mode
                {
                    return false;
                }

                var noDataToLoad = await NoDataToLoad();
                return noDataToLoad || _SessionHandler.IsFirstFit(XPlatform.Common.EarSide.Both);
            }

            return false;
        }

        /// <summary>
        /// True only when the host reports no data to load and there is no legacy fitting data
        /// either.
        /// </summary>
        private async Task<bool> NoDataToLoad()
        {
            var hostLoadData = await _HostHandler.CanLoadFromHost();
            return hostLoadData == Fuse3.Shared.Common.HostLoadData.NoDataToLoad && !_HostHandler.HasLegacyFittingData;
        }

        /// <summary>
        /// A binaural session checks both sides and returns true if either matches. A monaural
        /// session checks Left when a left product is active and otherwise Right.
        /// </summary>
        private bool ReadInstrumentOrSessionOnConnect()
        {
            if (_SessionHandler.IsBinaural)
            {
                return ReadInstrumentOrSessionOnConnect(XPlatform.Common.EarSide.Left) || ReadInstrumentOrSessionOnConnect(XPlatform.Common.EarSide.Right);
            }
            else
            {
                XPlatform.Common.EarSide side = _SessionHandler.LeftActiveProduct != null ? XPlatform.Common.EarSide.Left : XPlatform.Common.EarSide.Right;
                return ReadInstrumentOrSessionOnConnect(side);
            }
        }

        /// <summary>
        /// True when the side's connection status has any of the ReForm, UseSession or ReadDevice
        /// flags set.
        /// </summary>
        private bool ReadInstrumentOrSessionOnConnect(XPlatform.Common.EarSide side)
        {
            return _SessionHandler.GetInstrumentConnectionStatus(side).HasFlag(Fuse3.Shared.Common.InstrumentConnectionStatus.ReForm) ||
                _SessionHandler.GetInstrumentConnectionStatus(side).HasFlag(Fuse3.Shared.Common.InstrumentConnectionStatus.UseSession) ||
                _SessionHandler.GetInstrumentConnectionStatus(side).HasFlag(Fuse3.Shared.Common.InstrumentConnectionStatus.ReadDevice);
        }

        /// <summary>
        /// The noise tracker classifiers are updated first, then first-fit defaults are applied to
        /// both ears, and the device is synchronized last so it receives the final state.
        /// </summary>
        private async Task ApplyPFFDefaults()
        {
            await InitializeEVFTDefault();
            await _SessionHandler.ApplyPrescribedFirstFitOnInitialFit(XPlatform.Common.EarSide.Both);
            await _SessionHandler.SynchronizeWithDevice();
        }

        /// <summary>
        /// Rebuilds all three controls. Passing null lets the target rule come from the fitting
        /// handler, the preference value or the first entry, and it also resets the target rule
        /// baseline.
        /// </summary>
        private async Task InitializePFFControls()
        {
            InitializeTargetRuleBindable(null);
            await InitializeExperienceLevelSettings();
            InitializeGainLevelSettingComboBox();
        }

        private async Task InitializeEVFTDefault()
        {
            await _ProgramsHandler.UpdateNoiseTrackerClassifiers(_SessionHandler.LeftActiveProduct);
            await _ProgramsHandler.UpdateNoiseTrackerClassifiers(_SessionHandler.RightActiveProduct);
        }

        /// <summary>
        /// Maps a gain string ID to a TargetPercentage. OneHundred and any ID not listed fall
        /// through to the P100 default; for example, Seventy gives P70.
        /// </summary>
        private XPlatform.FittingRules.Interfaces.TargetPercentage GetTargetPercentage(long percentageStringID)
        {
            XPlatform.FittingRules.Interfaces.TargetPercentage percentage = XPlatform.FittingRules.Interfaces.TargetPercentage.P100;
            switch (percentageStringID)
            {
                case GainPercentageStringIDs.Sixty:
                    percentage = XPlatform.FittingRules.Interfaces.TargetPercentage.P60;
                    break;
                case GainPercentageStringIDs.Seventy:
                    percentage = XPlatform.FittingRules.Interfaces.TargetPercentage.P70;
                    break;
                case GainPercentageStringIDs.Eighty:
                    percentage = XPlatform.FittingRules.Interfaces.TargetPercentage.P80;
                    break;
                case GainPercentageStringIDs.Ninety:
                    percentage = XPlatform.FittingRules.Interfaces.TargetPercentage.P90;
                    break;
                case GainPercentageStringIDs.OneHundredTen:
                    percentage = XPlatform.FittingRules.Interfaces.TargetPercentage.P110;
                    break;
            }

            return percentage;
        }

        /// <summary>
        /// The reverse mapping. A TargetPercentage not listed leaves the initial Sixty; for
        /// example, P110 gives OneHundredTen.
        /// </summary>
        private long GetTargetPercentageStringID(XPlatform.FittingRules.Interfaces.TargetPercentage percEnum)
        {
            long percentID = GainPercentageStringIDs.Sixty;

            switch (percEnum)
            {
                case XPlatform.FittingRules.Interfaces.TargetPercentage.P60:
                    percentID = GainPercentageStringIDs.Sixty;
                    break;
                case XPlatform.FittingRules.Interfaces.TargetPercentage.P70:
                    percentID = GainPercentageStringIDs.Seventy;
                    break;
                case XPlatform.FittingRules.Interfaces.TargetPercentage.P80:
                    percentID = GainPercentageStringIDs.Eighty;
                    break;
                case XPlatform.FittingRules.Interfaces.TargetPercentage.P90:
                    percentID = GainPercentageStringIDs.Ninety;
                    break;
                case XPlatform.FittingRules.Interfaces.TargetPercentage.P100:
                    percentID = GainPercentageStringIDs.OneHundred;
                    break;
                case XPlatform.FittingRules.Interfaces.TargetPercentage.P110:
                    percentID = GainPercentageStringIDs.OneHundredTen;
                    break;
            }

            return percentID;
        }

        /// <summary>
        /// Resets every flag to false. The ContainsKey guard keeps Add from throwing if
        /// Enum.GetValues returns two members that share one value.
        /// </summary>
        private void InitializePFFDataLookup()
        {
            _PFFDataToProcess = new Dictionary<PrescribedFirstFit_Data, bool>();

            foreach (PrescribedFirstFit_Data pffData in Enum.GetValues(typeof(PrescribedFirstFit_Data)))
            {
                if (!_PFFDataToProcess.ContainsKey(pffData))
                {
                    _PFFDataToProcess.Add(pffData, false);
                }
            }
        }

        private bool IsDirty()
        {
            return _PFFDataToProcess.Where(x => x.Value == true).Any();
        }

        /// <summary>
        /// If the reset marker is present, it is removed and the data is marked clean, so the
        /// change produced by a reset does not count as a user edit. Otherwise the user marker is
        /// recorded once and the data is marked dirty. For example, the reset sets
        /// EXPLVL_SetByResetToDefault, the handler for that selection removes it and clears the
        /// flag, and the next user pick sets the flag to true.
        /// </summary>
        private void EvaluateDataEvents(PrescribedFirstFit_DataEvents dataEventToCheck, PrescribedFirstFit_DataEvents newDataEvent, PrescribedFirstFit_Data data)
        {
            _HasSavedData = false;

            if (_DataEvents.Contains(dataEventToCheck))
            {
                _DataEvents.Remove(dataEventToCheck);
                _PFFDataToProcess[data] = false;
                return;
            }

            if (!_DataEvents.Contains(newDataEvent))
                _DataEvents.Add(newDataEvent);

            _PFFDataToProcess[data] = true;
        }

        /// <summary>
        /// Acts only when the experience level carries an unsaved user change. It records the reset
        /// marker before changing the selection, so that the change handler, if it runs, finds the
        /// marker.
        /// </summary>
        private async Task SetDefaultExperienceLevel()
        {
            if (!_PFFDataToProcess[PrescribedFirstFit_Data.ExperienceLevelData])
                return;

            SetDefaultSettingsEvent(PrescribedFirstFit_DataEvents.EXPLVL_SetByUser, PrescribedFirstFit_DataEvents.EXPLVL_SetByResetToDefault);

            var defaultExpLevel = _PreferenceService?.GetValue<string>("ExperienceLevel");
            // Selects the item whose Id equals the default stored in the ExperienceLevel
            // preference. If no item matches, the selection becomes null.
            ExperienceLevelSetting.ComboBox.SelectedItem = ExperienceLevelSetting.ComboBox.ItemsSource.FirstOrDefault(x => x.Content.Id == defaultExpLevel);
            await ShiftINRandNoiseTrackerBasedOnExperienceLevel(defaultExpLevel, XPlatform.Common.EarSide.Both);
            await _SessionHandler.SynchronizeWithDevice();
        }

        /// <summary>
        /// A null cached rule makes SetTargetRule return without changing anything.
        /// </summary>
        private Task SetSavedOrDefaultTargetRules()
        {
            return SetTargetRule(_CachedSessionSavedOrDefaultTargetRule);
        }

        /// <summary>
        /// Acts only when gains carry an unsaved change and the PercentGain preference exists. The
        /// default item is matched by an ordinal comparison of its Id with the preference value.
        /// </summary>
        private void SetDefaultPercGains()
        {
            if (!_PFFDataToProcess[PrescribedFirstFit_Data.GainsData])
                return;

            Preference defaultPrefValue = _PreferenceService?.GetPreference("PercentGain");

            if (defaultPrefValue == null)
                return;

            SetDefaultSettingsEvent(PrescribedFirstFit_DataEvents.GAINS_SetByUser, PrescribedFirstFit_DataEvents.GAINS_SetByResetToDefault);

            GainLevelSetting.ComboBox.SelectedItem = GainLevelSetting.ComboBox.ItemsSource.FirstOrDefault(x => string.Equals(x.Content.Id, defaultPrefValue.Value, StringComparison.Ordinal));
        }

        /// <summary>
        /// Replaces the user marker with the reset marker so that EvaluateDataEvents treats the
        /// next change as coming from the reset.
        /// </summary>
        private void SetDefaultSettingsEvent(PrescribedFirstFit_DataEvents userEvent, PrescribedFirstFit_DataEvents resetToDefaultEvent)
        {
            if (_DataEvents.Contains(userEvent))
                _DataEvents.Remove(userEvent);

            _DataEvents.Add(resetToDefaultEvent);
        }

        /// <summary>
        /// Returns null when the session has no active product on that side.
        /// </summary>
        private List<Fuse2.Domain.Interfaces.IProgram> GetAllPrograms(XPlatform.Common.EarSide side)
        {
            return _SessionHandler.GetActiveProduct(side)?.AllPrograms;
        }

        /// <summary>
        /// With the defaults, the audiogram is applied to advanced features for both sides, and a
        /// programIndex of -1 is passed on to the session handler.
        /// </summary>
        private Task CheckAudiogramForAdvancedFeatureModification(XPlatform.Common.EarSide side = XPlatform.Common.EarSide.Both, int programIndex = -1)
        {
            return _SessionHandler.ApplyPFFAudiogramOnAdvancedFeatures(side, programIndex);
        }

        /// <summary>
        /// Skipped when the card cannot be modified, unless defaults are being initialized for an
        /// added side. A preference string that does not parse to ExperienceLevels applies nothing.
        /// </summary>
        private async Task ShiftINRandNoiseTrackerBasedOnExperienceLevel(string experienceLevelPref, XPlatform.Common.EarSide side = XPlatform.Common.EarSide.Both)
        {
            bool canModifyPFF = await CanModifyPFFCard();
            if (!canModifyPFF && !_InitializeDefaultsForAddedSide)
            {
                return;
            }

            if (Enum.TryParse(experienceLevelPref, out ExperienceLevels experienceLevel))
            {
                await _SessionHandler.ApplyPFFExperienceLevelOnAdvancedFeatures(experienceLevel, side);
            }
        }

        /// <summary>
        /// async void, because it is an event aggregator callback. The controls are rebuilt from
        /// the loaded host data, the data is marked saved, and the new selections become the
        /// restore baseline.
        /// </summary>
        private async void HandleHostDataProcessed(EventArgs obj)
        {
            if (IsLoading)
            {
                IsLoading = false;
            }

            CanResetToDefault = false;
            IsPFFCardEnabled = await CanModifyPFFCard();

            await InitializePFFControls();
            _TargetRuleChangedDuringSession = false;

            _HasSavedData = true;
            SetSavedOrDefault();
        }

        /// <summary>
        /// Bridges the synchronous event callback to the async handler through Await.
        /// </summary>
        private void HandleDomainLoaded(Fuse3.Shared.Common.EventArgs<XPlatform.Common.EarSide> obj)
        {
            HandleDomainLoadedAsync(obj).Await();
        }

        /// <summary>
        /// Skips rebuilding the controls while a device is being read, because
        /// HandleInstrumentReadCompleted rebuilds them once the read ends. The dirty map is cleared
        /// in either case.
        /// </summary>
        private async Task HandleDomainLoadedAsync(Fuse3.Shared.Common.EventArgs<XPlatform.Common.EarSide> obj)
        {
            IsLoading = true;
            CanResetToDefault = false;
            IsPFFCardEnabled = await CanModifyPFFCard();

            if (!_SessionHandler.IsReadingDevice)
            {
                await InitializePFFControls();
            }

            InitializePFFDataLookup();
            _TargetRuleChangedDuringSession = false;
            IsLoading = false;
        }

        /// <summary>
        /// Re-checks whether the card can be modified each time a side's connection changes.
        /// </summary>
        private void OnConnectionChanged(XPlatform.Common.EarSide obj)
        {
            CanModifyPFFCard().Await(value => IsPFFCardEnabled = value);
        }

        /// <summary>
        /// Keeps the gain combo box matched to the session's current target percentage. For
        /// example, at P80 the Eighty ID is computed, and if the selected item already parses to
        /// it, the method returns. Otherwise the matching item is selected while the gain handler
        /// is switched off, so the percentage is not applied again.
        /// </summary>
        private void HandleResponsesChanged(Fuse3.Shared.Common.EventArgs<XPlatform.Common.EarSide> e)
        {
            var currentPercID = GetTargetPercentageStringID(_SessionHandler?.TargetPercentageValue ?? default);

            var selectedPercID = GainLevelSetting?.ComboBox?.SelectedItem;
            // Item names are parsed as numbers, so every gain item name must be a numeric string
            // ID; a missing selection is treated as different from the current percentage.
            if (selectedPercID != null && long.Parse(selectedPercID.Content.Name) == currentPercID)
            {
                return;
            }

            if (GainLevelSetting?.ComboBox != null)
            {
                var handleGainChange = _HandlePercetageGainChange;
                _HandlePercetageGainChange = false;
                GainLevelSetting.ComboBox.SelectedItem = GainLevelSetting.ComboBox.ItemsSource?.FirstOrDefault(x => long.Parse(x.Content.Name) == currentPercID);
                _HandlePercetageGainChange = handleGainChange;
                // The externally set percentage becomes both the revert target and the restore
                // baseline. If no item matched, both become null.
                _PreviousGains = _CachedSessionSavedOrDefaultGains = GainLevelSetting.ComboBox.SelectedItem?.Content;
            }
        }

        /// <summary>
        /// Lets GainLevelChanged apply gain changes during the reset, even with Satisfy on.
        /// </summary>
        private void HandleInitialFitStartedEvent(Fuse3.Shared.Common.EventArgs<XPlatform.Common.EarSide> e)
        {
            _IsResetToInitialFitInProgress = true;
        }

        private void HandleInitialFitCompletedEvent(Fuse3.Shared.Common.EventArgs<XPlatform.Common.EarSide> e)
        {
            _IsResetToInitialFitInProgress = false;
            CanResetToDefault = false;
            // After the initial fit completes, first-fit defaults are applied again, but only if
            // the card can still be modified.
            CanModifyPFFCard().Await(value =>
            {
                IsPFFCardEnabled = value;
                if (IsPFFCardEnabled)
                {
                    ApplyPFFDefaults().Await();
                }
                _TargetRuleChangedDuringSession = false;
            });
        }

        /// <summary>
        /// The description follows the patient's stored level rather than the combo box selection.
        /// </summary>
        private async Task InitializeExperienceLevelSettings()
        {
            await InitializeExperienceLevelsComboBox();

            var experienceLevel = _SessionHandler.Patient.ExperienceLevel;
            UpdateExperienceLevelDescription(experienceLevel);
        }

        /// <summary>
        /// Waits for the background task registered as LoadPreferences before reading the
        /// ExperienceLevel preference. Items are looked up by Id before creating them, so repeated
        /// calls add no duplicates.
        /// </summary>
        private async Task InitializeExperienceLevelsComboBox()
        {
            await Fuse3.Shared.Common.JALLERIXBackgroundService.GetTask("LoadPreferences");
            DRANOZA.Fitting.Preferences.Preference preferenceGroup = _PreferenceService?.GetPreference("ExperienceLevel");

            var sessionLevel = _SessionHandler.Patient.ExperienceLevel;
            bool canApplyPFF = await CanApplyPFF();

            foreach (var expLevel in preferenceGroup.Values)
            {
                var viewModel = ExperienceLevelSetting.ComboBox.ItemsSource.FirstOrDefault(i => i.Content.Id == expLevel.Id);

                if (viewModel == null)
                {
                    viewModel = _BindableFactory?.CreateBindableContentControlViewModel<PreferenceValue>();
                    viewModel.Content = expLevel;
                    viewModel.DisplayContent = GetString(expLevel.Name);
                    PostOnMainThread(() => ExperienceLevelSetting.ComboBox.ItemsSource.Add(viewModel));
                }

                // The patient's level is compared by its enum name with each preference Id,
                // ordinally and case-sensitively.
                if (string.Equals(sessionLevel.ToString(), expLevel.Id, StringComparison.Ordinal))
                {
                    PostOnMainThread(() => ExperienceLevelSetting.ComboBox.SelectedItem = viewModel);
                    if (canApplyPFF)
                    {
                        // PostOnMainThread waits for the dispatcher, so the selection made above
                        // is already in place when SelectedItem is read here.
                        await ShiftINRandNoiseTrackerBasedOnExperienceLevel(ExperienceLevelSetting.ComboBox.SelectedItem.Content.Id, XPlatform.Common.EarSide.Both);
                        await _SessionHandler.SynchronizeWithDevice();
                    }

                    // Listeners are notified only when the level differs from the one already
                    // known here.
                    if (_PreviousExperienceLevel != expLevel)
                    {
                        _EventAggregator.GetEvent<PatientExperienceLevelChangedEvent>().Publish(new Fuse3.Shared.Common.EventArgs<PreferenceValue>(expLevel));
                    }

                    _PreviousExperienceLevel = _CachedSessionSavedOrDefaultExperienceLevel = viewModel.Content;
                }
            }
        }

        /// <summary>
        /// Does nothing until async initialization is done, and also while loading or reading a
        /// device. With Satisfy on, it only shows the reverting dialog. Otherwise the gain is
        /// adjusted using the old level, the patient level is updated, the change is published and
        /// tracked, and the features are shifted before the device is synchronized.
        /// </summary>
        private async Task ExperienceLevelChanged()
        {
            // Adding IsLoading conditional for slow startups.
            if (IsInitializedAsync && ExperienceLevelSetting.ComboBox != null && !IsLoading && !_SessionHandler.IsReadingDevice)
            {
                if (IsSatisfyEnabled())
                {
                    await TurnOffSatisfyForExperienceLevel();
                }
                else
                {
                    var selectedPreference = ExperienceLevelSetting?.ComboBox?.SelectedItem.Content;
                    if (_SessionHandler?.Patient != null && selectedPreference != null)
                    {
                        if (Enum.TryParse(selectedPreference.Id, out ExperienceLevels experienceLevel))
                        {
                            // Must run before the patient's level is overwritten, because it needs
                            // the old level to detect leaving ComfortUser.
                            UpdateGainLevelBasedOnExperienceLevelChange(_SessionHandler.Patient.ExperienceLevel, experienceLevel);
                            _SessionHandler.Patient.ExperienceLevel = experienceLevel;
                            UpdateExperienceLevelDescription(experienceLevel);
                        }
                        _PreviousExperienceLevel = selectedPreference;
                        _EventAggregator.GetEvent<PatientExperienceLevelChangedEvent>().Publish(new Fuse3.Shared.Common.EventArgs<PreferenceValue>(selectedPreference));
                    }

                    EvaluateDataEvents(PrescribedFirstFit_DataEvents.EXPLVL_SetByResetToDefault, PrescribedFirstFit_DataEvents.EXPLVL_SetByUser, PrescribedFirstFit_Data.ExperienceLevelData);
                    CanResetToDefault = IsDirty();

                    await ShiftINRandNoiseTrackerBasedOnExperienceLevel(selectedPreference.Id, XPlatform.Common.EarSide.Both);
                    await _SessionHandler.SynchronizeWithDevice();
                }
            }
        }

        /// <summary>
        /// Shows no second dialog if a MessageView is already open. Closing the dialog also runs
        /// the revert, so the selection never stays on the blocked level.
        /// </summary>
        private async Task TurnOffSatisfyForExperienceLevel()
        {
            var existingDialog = await CyveZoDialogService.IsDialogOpenAsync("MessageView");
            if (!existingDialog)
            {
                var message = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.SatisfyWillBeTurnedOff),
                    Thumbnail = ProgressStates.Information,
                    PositiveLabel = GetString(RunTimeStringIDs.OKText),
                    PositiveAction = RevertExperienceLevelSetting,
                    IsPositiveActionTriggeredOnCloseAction = true
                };
                DialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.PatientExperienceLevelText) },
                    { "MessageViewParameter", message }
                };
                if (CyveZoDialogService != null)
                    await CyveZoDialogService.ShowDialogAsync("MessageView", dialogParameters);
            }
        }

        /// <summary>
        /// Finds the revert target by Name rather than Id. The selection command is detached while
        /// the item is set, so the revert does not run ExperienceLevelChanged again, and a new
        /// command is attached afterwards.
        /// </summary>
        private Task RevertExperienceLevelSetting()
        {
            var revertToThis = _ExperienceLevelSetting.ComboBox.ItemsSource.FirstOrDefault(x => x.Content.Name == _PreviousExperienceLevel?.Name);

            // Need to remove setting of the gain level here
            _ExperienceLevelSetting.ComboBox.SelectionChangedCommand = null;
            _ExperienceLevelSetting.ComboBox.SelectedItem = revertToThis;
            ExperienceLevelSetting.ComboBox.SelectionChangedCommand = new Fuse3.Presentation.Commands.AnalyticsDelegateCommand(() => ExperienceLevelChanged().Await(), ExperienceLevelSetting.ComboBox.AutomationId);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Switching to ComfortUser selects the comfort gain preference, or Seventy when it is
        /// absent. Leaving ComfortUser selects the PercentGain preference, or OneHundred. If both
        /// levels are ComfortUser, both branches run and the second selection wins.
        /// </summary>
        private void UpdateGainLevelBasedOnExperienceLevelChange(ExperienceLevels oldExperienceLevel, ExperienceLevels newExperienceLevel)
        {
            if (newExperienceLevel == ExperienceLevels.ComfortUser)
            {
                SetGainLevel("PercentGainForComfortUser", GainPercentageStringIDs.Seventy);
            }

            if (oldExperienceLevel == ExperienceLevels.ComfortUser)
            {
                SetGainLevel("PercentGain", GainPercentageStringIDs.OneHundred);
            }
        }

        /// <summary>
        /// The preference's current value name is parsed as a gain ID. When it is missing or not
        /// numeric, the default ID is used instead. If no item matches, the selection becomes null.
        /// </summary>
        private void SetGainLevel(string preferenceID, long defaultGainPercentID)
        {
            Preference preference = null;
            preference = _PreferenceService.GetPreference(preferenceID);

            long gainPercentID = long.TryParse(preference?.GetPreferenceValue()?.Name, out long gainPercentageID) ? gainPercentageID : defaultGainPercentID;
            var gainLevel = GainLevelSetting.ComboBox.ItemsSource.FirstOrDefault(v => long.Parse(v.Content.Name) == gainPercentID);
            GainLevelSetting.ComboBox.SelectedItem = gainLevel;
        }

        /// <summary>
        /// Any level not listed leaves the description null.
        /// </summary>
        private void UpdateExperienceLevelDescription(ExperienceLevels experienceLevel)
        {
            ObjectName description = null;

            switch (experienceLevel)
            {
                case ExperienceLevels.ComfortUser:
                    description = GetString(RunTimeStringIDs.ComfortUserDescription);
                    break;
                case ExperienceLevels.FirstTimeUser:
                    description = GetString(RunTimeStringIDs.FirstTimeUserDescription);
                    break;
                case ExperienceLevels.ExperienceNonLinear:
                    description = GetString(RunTimeStringIDs.ExperienceNonLinearUserDescription);
                    break;
                case ExperienceLevels.ExperienceLinear:
                    description = GetString(RunTimeStringIDs.ExperienceLinearUserDescription);
                    break;
                default:
                    break;
            }
            _ExperienceLevelSetting.Description = description;
        }

        private void InitializeGainLevelSettingComboBox()
        {
            GainLevelSetting.ComboBox = InitializeGainsPercentComboBox();
        }

        /// <summary>
        /// Builds a new gain combo box each time it is called. Each item's display text is the
        /// resolved string for the value's name followed by a percent sign. The item whose name
        /// parses to the session's current percentage ID is selected and becomes both the previous
        /// and the cached gain.
        /// </summary>
        private IBindableComboBoxViewModel<IBindableContentControlViewModel<PreferenceValue>> InitializeGainsPercentComboBox()
        {
            Preference preferenceGroup = _PreferenceService.GetPreference("PercentGain");
            var currentPercID = GetTargetPercentageStringID(_SessionHandler?.TargetPercentageValue ?? default);

            var gainsComboBox = _BindableFactory.CreateBindableComboBoxViewModel<IBindableContentControlViewModel<PreferenceValue>>();
            gainsComboBox.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<IBindableContentControlViewModel<PreferenceValue>>();
            gainsComboBox.AutomationId = ProfileAutomationIds.GainsPercentageAutomationIDs;
            gainsComboBox.SelectionChangedCommand = new Fuse3.Presentation.Commands.AnalyticsDelegateCommand(() => GainLevelChanged().Await(), gainsComboBox.AutomationId);

            foreach (var gainValue in preferenceGroup.Values)
            {
                var gains = _BindableFactory.CreateBindableContentControlViewModel<PreferenceValue>();
                gains.Content = gainValue;
                gains.DisplayContent = GetString(gainValue.Name).StringValue + "%";
                gainsComboBox.ItemsSource.Add(gains);

                long percent = (long)currentPercID;
                // Every gain preference value name must parse as a long, or long.Parse throws
                // here.
                if (percent == long.Parse(gainValue.Name))
                {
                    gainsComboBox.SelectedItem = gains;
                    _PreviousGains = _CachedSessionSavedOrDefaultGains = gains.Content;
                }
            }

            return gainsComboBox;
        }

        /// <summary>
        /// With Satisfy on and no initial-fit reset running, the warning dialog appears only when
        /// the selection's name differs from the last applied gain, so reverting to it shows
        /// nothing. Otherwise the gain is applied.
        /// </summary>
        private async Task GainLevelChanged()
        {
            if (GainLevelSetting.ComboBox != null && _HandlePercetageGainChange)
            {
                if (IsSatisfyEnabled() && !_IsResetToInitialFitInProgress)
                {
                    var selectedPreference = GainLevelSetting?.ComboBox?.SelectedItem?.Content;
                    if (_PreviousGains?.Name != selectedPreference?.Name)
                    {
                        await ShowCannotChangeIfSatisfyEnabledDialogBox();
                    }
                }
                else
                {
                    await ApplyPercentageGain();
                }
            }
        }

        /// <summary>
        /// The selected item's name is converted to a TargetPercentage and applied. Dirty tracking
        /// runs only after async initialization, so selections made while loading are not counted
        /// as user edits.
        /// </summary>
        private async Task ApplyPercentageGain()
        {
            XPlatform.FittingRules.Interfaces.TargetPercentage percentage = GetTargetPercentage(long.Parse(GainLevelSetting.ComboBox.SelectedItem.Content.Name));
            await _FittingGainHndler.ApplyPercentageGain(percentage);

            if (IsInitializedAsync)
            {
                EvaluateDataEvents(PrescribedFirstFit_DataEvents.GAINS_SetByResetToDefault, PrescribedFirstFit_DataEvents.GAINS_SetByUser, PrescribedFirstFit_Data.GainsData);
            }

            CanResetToDefault = IsDirty();
            _PreviousGains = GainLevelSetting.ComboBox.SelectedItem.Content;
            await _SessionHandler.SynchronizeWithDevice();
        }

        /// <summary>
        /// Uses the requested rule, or else the fitting handler's rule, the preference value or the
        /// first rule. The as-cast turns a value that is not a RulePrefValue into null. Items are
        /// rebuilt and matched by Id ignoring case, and a rule absent from the list is appended.
        /// </summary>
        private void InitializeTargetRuleBindable(RulePrefValue requestedRule)
        {
            Preference preferenceGroup = GetTargetRules();
            if (preferenceGroup == null) { return; }

            RulePrefValue selectedTargetRule = requestedRule ?? GetSelectedTargetRule(preferenceGroup) as RulePrefValue;

            // A refresh that does not request a rule, or a first load with no cached rule, makes
            // the chosen rule the new baseline.
            if (requestedRule == null || _CachedSessionSavedOrDefaultTargetRule == null)
            {
                ResetCachedAndPreviousTargetRule(selectedTargetRule);
            }

            TargetRuleSettings.ComboBox.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<IBindableContentControlViewModel<PreferenceValue>>();
            foreach (var preference in preferenceGroup.Values)
            {
                var comboBoxItem = _BindableFactory.CreateBindableContentControlViewModel<PreferenceValue>();
                comboBoxItem.Content = preference;
                if (!String.IsNullOrEmpty(preference.Name))
                    comboBoxItem.DisplayContent = GetString(preference.Name);
                else
                    comboBoxItem.DisplayContent = preference.NameId?.DefaultValue;
                TargetRuleSettings.ComboBox.ItemsSource.Add(comboBoxItem);

                if (string.Equals(preference.Id, selectedTargetRule.Id, StringComparison.InvariantCultureIgnoreCase))
                {
                    TargetRuleSettings.ComboBox.SelectedItem = comboBoxItem;
                }
            }
            if (TargetRuleSettings.ComboBox.SelectedItem == null)
            {
                TargetRuleSettings.ComboBox.SelectedItem = GetAddedSelectedRule(selectedTargetRule);
            }
        }

        /// <summary>
        /// Returns null when the rule or its Name is null. Otherwise it appends an item for the
        /// rule and selects it; an empty Name falls back to the NameId default text.
        /// </summary>
        private IBindableContentControlViewModel<PreferenceValue> GetAddedSelectedRule(PreferenceValue selectedTargetRule)
        {
            if (selectedTargetRule?.Name == null)
            {
                return null;
            }
            var comboBoxItem = _BindableFactory.CreateBindableContentControlViewModel<PreferenceValue>();
            comboBoxItem.Content = selectedTargetRule;

            if (!String.IsNullOrEmpty(selectedTargetRule.Name))
                comboBoxItem.DisplayContent = GetString(selectedTargetRule.Name);
            else
                comboBoxItem.DisplayContent = selectedTargetRule?.NameId?.DefaultValue;

            TargetRuleSettings.ComboBox.ItemsSource.Add(comboBoxItem);
            TargetRuleSettings.ComboBox.SelectedItem = comboBoxItem;
            return comboBoxItem;
        }

        /// <summary>
        /// The fitting handler's current rule takes priority, then the preference's current value,
        /// then the first rule in the list. A null preference group gives null.
        /// </summary>
        private PreferenceValue GetSelectedTargetRule(Preference targetRules)
        {
            if (targetRules == null)
            {
                return null;
            }

            PreferenceValue selectedRule = null;
            var targetRule = _FittingRules.TargetRule;
            if (targetRule != null)
            {
                selectedRule = targetRule;
            }
            else if (targetRules.GetPreferenceValue() != null)
            {
                selectedRule = targetRules.GetPreferenceValue();
            }
            else
            {
                selectedRule = targetRules?.Values?.FirstOrDefault();
            }

            return selectedRule;
        }

        /// <summary>
        /// Pediatric fittings read their rules from a separate preference group.
        /// </summary>
        private Preference GetTargetRules()
        {
            Preference preferenceGroup = null;
            if (_SessionHandler.IsPediatricFitting)
            {
                preferenceGroup = _PreferenceService.GetPreference("PediatricTargetRule");
            }
            else
            {
                preferenceGroup = _PreferenceService.GetPreference("TargetRule");
            }

            return preferenceGroup;
        }

        /// <summary>
        /// _RecalculateTargetsOnly starts from the checkbox's initial IsChecked value.
        /// </summary>
        private void InitializeRecalculateTargetCurvesBindable()
        {
            RecalculateTargetCurvesBindableCheckBoxViewModel = _BindableFactory.CreateBindableCheckBoxViewModel<IBindableContentControlViewModel<ObjectName>>();
            RecalculateTargetCurvesBindableCheckBoxViewModel.AutomationId = ProfileAutomationIds.RecalculateTargetCurvesAutomationID;
            RecalculateTargetCurvesBindableCheckBoxViewModel.Command = new Fuse3.Presentation.Commands.AnalyticsDelegateCommand(RecalculateTargetCurvesCheckedCommandEX, RecalculateTargetCurvesBindableCheckBoxViewModel.AutomationId);
            var content = _BindableFactory.CreateBindableContentControlViewModel<ObjectName>();
            content.Content = GetString(RunTimeStringIDs.RecalculateTargetCurvesLabel);
            RecalculateTargetCurvesBindableCheckBoxViewModel.Content = content;
            _RecalculateTargetsOnly = RecalculateTargetCurvesBindableCheckBoxViewModel.IsChecked;
        }

        /// <summary>
        /// Unsubscribes every event handler before the base class disposes, so no handler runs on a
        /// disposed instance.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromEvents();

            base.Dispose();
        }

        /// <summary>
        /// A rule coming from elsewhere with a different Id becomes the new baseline and clears the
        /// session-change flag, so it is not offered for saving. The combo box is then refreshed to
        /// show it.
        /// </summary>
        private void HandleTargetRuleChangedEvent(Fuse3.Shared.Common.EventArgs<RulePrefValue> obj)
        {
            if (TargetRuleSettings?.ComboBox == null)
                return;

            RulePrefValue requestedRule = obj.Value;
            if (requestedRule?.Id != _PreviousTargetRule?.Id)
            {
                _TargetRuleChangedDuringSession = false;
                ResetCachedAndPreviousTargetRule(requestedRule);
            }

            RefreshForChangedTargetRule(obj.Value);
        }

        private void ResetCachedAndPreviousTargetRule(RulePrefValue requestedRule)
        {
            _PreviousTargetRule = _CachedSessionSavedOrDefaultTargetRule = requestedRule;
        }
        
        /// <summary>
        /// The handler is unsubscribed while the combo box is rebuilt, so the rebuild cannot
        /// re-enter it, and every branch below subscribes it again. When the rebuilt selection does
        /// not match the requested rule but an item with its Id exists, that item is selected.
        /// </summary>
        private void RefreshForChangedTargetRule(RulePrefValue requestedRule)
        {
            if (requestedRule == null)
                return;

            _EventAggregator.GetEvent<TargetRuleChangedEvent>().Unsubscribe(HandleTargetRuleChangedEvent);
            InitializeTargetRuleBindable(requestedRule);
            // With no selection, the selected rule is null and the handler is subscribed again
            // below.
            RulePrefValue selectedTargetRule = TargetRuleSettings?.ComboBox?.SelectedItem?.Content as RulePrefValue;
            if (requestedRule.Id == selectedTargetRule?.Id)
            {
                _EventAggregator.GetEvent<TargetRuleChangedEvent>().Subscribe(HandleTargetRuleChangedEvent);
            }
            else
            {
                var comboboxItem = TargetRuleSettings?.ComboBox?.ItemsSource?.FirstOrDefault(x => x.Content.Id == requestedRule.Id);
                if (comboboxItem == null)
                {
                    _EventAggregator.GetEvent<TargetRuleChangedEvent>().Subscribe(HandleTargetRuleChangedEvent);
                }
                else
                {
                    TargetRuleSettings.ComboBox.SelectedItem = comboboxItem;
                    _EventAggregator.GetEvent<TargetRuleChangedEvent>().Subscribe(HandleTargetRuleChangedEvent);
                }
            }
        }

        /// <summary>
        /// Acts only when the selection differs from the fitting handler's rule. With Satisfy on
        /// and not loading, it shows the dialog and returns before CanResetToDefault is updated.
        /// Otherwise the change is recorded for saving and recalculation, and the rule is applied.
        /// </summary>
        private async Task TargetRuleChanged()
        {
            RulePrefValue selectedTarget = TargetRuleSettings.ComboBox.SelectedItem?.Content as RulePrefValue;
            if (selectedTarget != null && selectedTarget.Id != _FittingRules.TargetRule.Id)
            {
                if (IsSatisfyEnabled() && !IsLoading)
                {
                    await TurnOffSatisfyForTargetRule();
                    return;
                }
                else
                {
                    _HasSavedData = false;
                    _TargetRuleChangedDuringSession = true;
                    _PreviousTargetRule = selectedTarget;
                    _TargetRuleChanged = true;
                    await SetTargetRule(selectedTarget);
                }
            }

            CanResetToDefault = IsDirty();
        }

        /// <summary>
        /// Follows the same pattern as the experience level dialog: no second dialog is shown, and
        /// closing the dialog also runs RevertTargetRuleSetting.
        /// </summary>
        private async Task TurnOffSatisfyForTargetRule()
        {
            var existingDialog = await CyveZoDialogService.IsDialogOpenAsync("MessageView");
            if (!existingDialog)
            {
                var message = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.SatisfyShouldBeTurnedOffFittingRules),
                    Thumbnail = ProgressStates.Information,
                    PositiveLabel = GetString(RunTimeStringIDs.OKText),
                    PositiveAction = RevertTargetRuleSetting,
                    IsPositiveActionTriggeredOnCloseAction = true
                };
                DialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.ChangeTargetRule) },
                    { "MessageViewParameter", message }
                };
                if (CyveZoDialogService != null)
                    await CyveZoDialogService.ShowDialogAsync("MessageView", dialogParameters);
            }
        }

        /// <summary>
        /// Matches the revert target by Name. The resulting selection change leads back to
        /// TargetRuleChanged, which finds no difference if the fitting handler still holds that
        /// rule.
        /// </summary>
        private Task RevertTargetRuleSetting()
        {
            var revertToThis = TargetRuleSettings.ComboBox.ItemsSource.FirstOrDefault(x => x.Content.Name == _PreviousTargetRule?.Name);
            TargetRuleSettings.ComboBox.SelectedItem = revertToThis;
            return Task.CompletedTask;
        }

        private Task DisableSatisfy()
        {
            return _SatisfyHandler.DisableSatisfyAsync(XPlatform.Common.EarSide.Both);
        }

        /// <summary>
        /// Regenerates targets for both ears only when the rule's Id differs ordinally from the
        /// current one. A checked recalculate box passes false to RegenerateTargetsAsync.
        /// </summary>
        private async Task SetTargetRule(RulePrefValue rule)
        {
            if (rule == null) { return; }
            if (!_FittingRules.TargetRule.Id.Equals(rule.Id, StringComparison.Ordinal))
            {
                _FittingRules.TargetRule = rule;
                await _FittingRules.RegenerateTargetsAsync(XPlatform.Common.EarSide.Both, !_RecalculateTargetsOnly.GetValueOrDefault());
                await _SessionHandler.SynchronizeWithDevice();
            }
        }

        #region Save and Recalaulate stuff
        /// <summary>
        /// Resets the experience level first, then the gains, and clears the recalculate option.
        /// The target rule is not touched here.
        /// </summary>
        private async Task ResetPrefCommandEX()
        {
            CanResetToDefault = false;
            _ShouldContinueNavigation = true;
            await SetDefaultExperienceLevel();
            SetDefaultPercGains();
            RecalculateTargetCurvesBindableCheckBoxViewModel.IsChecked = false;
            _PFFDataToProcess[PrescribedFirstFit_Data.RecalculateTargetCurves] = false;
        }

        /// <summary>
        /// The positive action of the save dialog. It recalculates, marks the data saved, and makes
        /// the last chosen target rule the baseline. The cached gains and experience level are left
        /// as they were.
        /// </summary>
        private async Task SaveDataEX()
        {
            await OnRecalculateRequest();
            _HasSavedData = true;
            _TargetRuleChangedDuringSession = false;
            _CachedSessionSavedOrDefaultTargetRule = _PreviousTargetRule;
            await _SessionHandler.SynchronizeWithDevice();
        }

        private async Task UsePreviousSettingsEX()
        {
            await ResetPrefCommandEX();
            _ShouldContinueNavigation = true;
        }
        /// <summary>
        /// The neutral action of the save dialog, which also runs when the dialog is closed. It
        /// restores the baseline and then marks the data saved, so the next prompt finds nothing to
        /// save.
        /// </summary>
        private async Task CancelNavigationEX()
        {
            await ApplySavedOrDefault();
            _TargetRuleChangedDuringSession = false;
            _HasSavedData = true;
        }

        /// <summary>
        /// The target rule is restored first, then the experience level, then the gain, with a
        /// device sync at the end.
        /// </summary>
        private async Task ApplySavedOrDefault()
        {
            await SetSavedOrDefaultTargetRules();
            await SetSavedOrDefaultExperienceLevel();
            await SetSavedOrDefaultGainLevel();
            await _SessionHandler.SynchronizeWithDevice();
        }

        /// <summary>
        /// Uses the cached gain, or the previous gain when nothing is cached, matched by Name. The
        /// percentage is applied directly instead of relying on the selection handler.
        /// </summary>
        private async Task SetSavedOrDefaultGainLevel()
        {
            PreferenceValue gainLevel = _CachedSessionSavedOrDefaultGains ?? _PreviousGains;
            var originalGainLevel = GainLevelSetting.ComboBox.ItemsSource.FirstOrDefault(x => x.Content.Name == gainLevel?.Name);
            GainLevelSetting.ComboBox.SelectedItem = originalGainLevel;
            XPlatform.FittingRules.Interfaces.TargetPercentage percentage = GetTargetPercentage(long.Parse(originalGainLevel.Content.Name));
            await _FittingGainHndler.ApplyPercentageGain(percentage);
            _PreviousGains = gainLevel;
        }

        /// <summary>
        /// Uses the cached level, or the previous level, matched by Name. The patient level is set
        /// only when the Id parses to ExperienceLevels, but the change is published in either case.
        /// </summary>
        private async Task SetSavedOrDefaultExperienceLevel()
        {
            PreferenceValue expLevel = _CachedSessionSavedOrDefaultExperienceLevel ?? _PreviousExperienceLevel;
            var originalExpLevel = _ExperienceLevelSetting.ComboBox.ItemsSource.FirstOrDefault(x => x.Content.Name == expLevel?.Name);
            _ExperienceLevelSetting.ComboBox.SelectedItem = originalExpLevel;

            var selectedPreference = originalExpLevel.Content;
            if (_SessionHandler?.Patient != null && selectedPreference != null)
            {
                if (Enum.TryParse(selectedPreference.Id, out ExperienceLevels experienceLevel))
                {
                    _SessionHandler.Patient.ExperienceLevel = experienceLevel;
                }
                _PreviousExperienceLevel = selectedPreference;
                _EventAggregator.GetEvent<PatientExperienceLevelChangedEvent>().Publish(new Fuse3.Shared.Common.EventArgs<PreferenceValue>(selectedPreference));
            }

            await ShiftINRandNoiseTrackerBasedOnExperienceLevel(selectedPreference.Id, XPlatform.Common.EarSide.Both);
            await _SessionHandler.SynchronizeWithDevice();
        }

        /// <summary>
        /// A null IsChecked stores false in the dirty map.
        /// </summary>
        private void RecalculateTargetCurvesCheckedCommandEX()
        {
            _RecalculateTargetsOnly = RecalculateTargetCurvesBindableCheckBoxViewModel.IsChecked;
            _PFFDataToProcess[PrescribedFirstFit_Data.RecalculateTargetCurves] = _RecalculateTargetsOnly.GetValueOrDefault();
        }

        /// <summary>
        /// With unsaved changes, the save dialog is shown. None or Cancel keeps the user on the
        /// page, Yes continues, and any other result leaves navigation allowed. A missing dialog
        /// service counts as None. Without changes, the method raises RequestClose. When navigation
        /// continues, gain handling is switched off until OnNavigatedTo switches it back on.
        /// </summary>
        public async Task<bool> ShouldPromptToSaveData()
        {
            _ShouldContinueNavigation = true;
            if (HasChangedData())
            {
                var message = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.SaveChangesDialogBody),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = GetString(RunTimeStringIDs.ApplyChanges),
                    PositiveAction = SaveDataEX,
                    NeutralLabel = GetString(RunTimeStringIDs.Cancel),
                    NeutralAction = CancelNavigationEX,
                    IsNeutralActionTriggeredOnCloseAction = true
                };
                DialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.SaveChangesDialogTitle) },
                    { "MessageViewParameter", message }
                };

                var dialogResult = await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters)
                                                  ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

                switch (dialogResult.Result)
                {
                    case ButtonResult.None:
                    case ButtonResult.Cancel:
                        _ShouldContinueNavigation = false;
                        break;
                    case ButtonResult.Yes:
                        _ShouldContinueNavigation = true;
                        break;
                }
            }
            else
            {
                await RaiseRequestClose(null, null);
            }
            if (_ShouldContinueNavigation)
            {
                _HandlePercetageGainChange = false;
            }
            return _ShouldContinueNavigation;
        }

        /// <summary>
        /// Shows the dialog only if Satisfy is still on. Closing it also reverts the selection.
        /// </summary>
        private async Task ShowCannotChangeIfSatisfyEnabledDialogBox()
        {
            if (_SatisfyHandler?.IsSatisfyEnabled(EarSide.Both) ?? false)
            {
                var message = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.GainLevelPercentageNotAvailable),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = GetString(RunTimeStringIDs.OKText),
                    PositiveAction = RevertGainLevelSetting,
                    IsPositiveActionTriggeredOnCloseAction = true
                };
                DialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.ApplyPercentageWarningTitle) },
                    { "MessageViewParameter", message }
                };
                await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.CompletedTask);
            }
        }

        /// <summary>
        /// Reselects the last applied gain, matched by Name. If no item matches, the selection
        /// becomes null.
        /// </summary>
        private Task RevertGainLevelSetting()
        {
            var revertToThis = _GainLevelSetting.ComboBox?.ItemsSource.FirstOrDefault(x => x.Content.Name == _PreviousGains?.Name);
            _GainLevelSetting.ComboBox.SelectedItem = revertToThis;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing without a programs handler. Recalculation and device sync run only when
        /// HasChangedData is true, but the current values always become the saved baseline and gain
        /// handling is switched off.
        /// </summary>
        public async Task ApplyPrescribedFirstFitChanges()
        {
            if (_ProgramsHandler == null) { return; }

            if (HasChangedData())
            {
                await OnRecalculateRequest();
                await _SessionHandler.SynchronizeWithDevice();
            }
            _TargetRuleChangedDuringSession = false;

            SetAppliedSavedData();

            _HandlePercetageGainChange = false;
        }

        private void SetAppliedSavedData()
        {
            _HasSavedData = true;
            _CachedSessionSavedOrDefaultGains = _PreviousGains;
            _CachedSessionSavedOrDefaultExperienceLevel = _PreviousExperienceLevel;
            _CachedSessionSavedOrDefaultTargetRule = _PreviousTargetRule;
        }

        /// <summary>
        /// Unsaved target rule or dirty-map changes count only while no save has been recorded. For
        /// example, a rule change followed by a save gives false.
        /// </summary>
        private bool HasChangedData()
        {
            return (_TargetRuleChangedDuringSession || IsDirty()) && !_HasSavedData;
        }

        private Task OnRecalculateRequest()
        {
            return Recalculate();
        }

        /// <summary>
        /// Undo/redo is suspended around the recalculation and resumed even when it reports
        /// failure, which is logged. A level Id that does not parse to ExperienceLevels skips the
        /// recalculation.
        /// </summary>
        private async Task Recalculate()
        {
            if (ExperienceLevelSetting != null)
            {
                var experienceLevel = ExperienceLevelSetting?.ComboBox.SelectedItem.Content;
                if (Enum.TryParse(experienceLevel.Id, out ExperienceLevels experienceLevels))
                {
                    _UndoRedoService?.Suspend(false);
                    bool recalculateComplete = await _ProgramsHandler.ReCalculateExperienceLevel(experienceLevels,
                            !_RecalculateTargetsOnly.GetValueOrDefault(), _TargetRuleChanged).ConfigureAwait(true);
                    if (!recalculateComplete)
                    {
                        _Logger.Log("Couldn`t recalculate experience level", XPlatform.Logging.Interfaces.Category.Error);
                    }
                    _UndoRedoService?.Resume();
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Each of these 14 subscriptions has a matching Unsubscribe in UnsubscribeFromEvents.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Subscribe(HandleResponsesChanged);
                _EventAggregator.GetEvent<HostDataProcessedEvent>().Subscribe(HandleHostDataProcessed);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(HandleInstrumentReadCompleted);
                _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Subscribe(HandleDomainLoaded);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionChanged);
                _EventAggregator.GetEvent<TargetRuleChangedEvent>().Subscribe(HandleTargetRuleChangedEvent);
                _EventAggregator.GetEvent<InitialFitStartedEvent>().Subscribe(HandleInitialFitStartedEvent);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(HandleInitialFitCompletedEvent);
                _EventAggregator.GetEvent<CustomTargetRuleDeleteEvent>().Subscribe(HandleCustomTargetRuleDeleteEvent);
                _EventAggregator.GetEvent<CustomTargetRuleAddedEvent>().Subscribe(HandleCustomTargetRuleAddedEvent);
                _EventAggregator.GetEvent<ProgramFittedEvent>().Subscribe(HandleProgramFittedEvent);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(HandleProductActivatedEvent);
                _EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(OnSaveCompleted);
                _EventAggregator.GetEvent<PageExitRequestedEvent>().Subscribe(OnPageExitRequested);
            }
        }

        /// <summary>
        /// The event carries the side in Value and the program index in OldValue. Defaults are
        /// applied only for a real side and an index above 0.
        /// </summary>
        private void HandleProgramFittedEvent(Fuse3.Shared.Common.EventArgs<XPlatform.Common.EarSide, int> obj)
        {
            if (obj != null)
            {
                XPlatform.Common.EarSide side = obj.Value;
                int programIndex = obj.OldValue;
                if (side != XPlatform.Common.EarSide.None && programIndex > 0)
                {
                    _SessionHandler.ApplyPrescribedFirstFitOnInitialFit(side, programIndex).Await();
                }
            }
        }

        private void OnSaveCompleted(EventArgs obj)
        {
            SetSavedOrDefault();
        }
        /// <summary>
        /// Reports the prompt's result back with the page key from Value and the callback from
        /// OldValue, so the requester can finish or cancel its exit.
        /// </summary>
        private void OnPageExitRequested(Fuse3.Shared.Common.EventArgs<string, Action> args)
        {
            ShouldPromptToSaveData().ContinueWith(x =>
            {
                _EventAggregator.GetEvent<PageExitResponseEvent>()
                                .Publish(new Fuse3.Shared.Common.GenericEventArgs<string, bool, Action>(args.Value, x.Result, args.OldValue));
            }).Await();
        }

        /// <summary>
        /// Takes the current combo box selections as the restore baseline. A missing selection
        /// stores null.
        /// </summary>
        private void SetSavedOrDefault()
        {
            _CachedSessionSavedOrDefaultExperienceLevel = ExperienceLevelSetting?.ComboBox?.SelectedItem?.Content;
            _CachedSessionSavedOrDefaultGains = GainLevelSetting?.ComboBox?.SelectedItem?.Content;
            _CachedSessionSavedOrDefaultTargetRule = TargetRuleSettings.ComboBox?.SelectedItem?.Content as RulePrefValue;
        }

        /// <summary>
        /// Same steps as HandleHostDataProcessed, except that IsLoading is not touched.
        /// </summary>
        private async void HandleInstrumentReadCompleted(EventArgs obj)
        {
            CanResetToDefault = false;
            IsPFFCardEnabled = await CanModifyPFFCard();

            await InitializePFFControls();
            _TargetRuleChangedDuringSession = false;
            _HasSavedData = true;
            SetSavedOrDefault();
        }

        /// <summary>
        /// Rebuilds the rule list so the added custom rule appears.
        /// </summary>
        private void HandleCustomTargetRuleAddedEvent(EventArgs obj)
        {
            InitializeTargetRuleBindable(null);
        }

        /// <summary>
        /// Rebuilds the rule list. If the deleted rule was selected, the selection falls back as
        /// described in GetSelectedTargetRule.
        /// </summary>
        private void HandleCustomTargetRuleDeleteEvent(EventArgs obj)
        {
            InitializeTargetRuleBindable(null);
        }

        /// <summary>
        /// Always re-syncs the rule combo box with the fitting handler. First-fit defaults are
        /// applied only for a monaural side in initial fit that is not being reconfigured.
        /// </summary>
        private void HandleProductActivatedEvent(Fuse3.Shared.Common.EventArgs<XPlatform.Common.EarSide> obj)
        {
            RulePrefValue requestedRule = _FittingRules.TargetRule;
            RefreshForChangedTargetRule(requestedRule);
            if (obj != null)
            {
                XPlatform.Common.EarSide side = obj.Value;
                if (!(_ReconfigurationHandler?.GetIsReconfiguring(side) ?? false) && IsInitialFitSelected(side))
                {
                    ApplyPFFDefaultsForActivatedSide(side).Await();
                }
            }
        }

        /// <summary>
        /// Updates the noise tracker for both products, then applies the audiogram and the selected
        /// experience level to the given side only. This method does no device sync.
        /// </summary>
        private async Task ApplyPFFDefaultsForActivatedSide(XPlatform.Common.EarSide side)
        {
            await InitializeEVFTDefault();
            await CheckAudiogramForAdvancedFeatureModification(side);
            await ShiftINRandNoiseTrackerBasedOnExperienceLevel(_ExperienceLevelSetting.ComboBox.SelectedItem.Content.Id, side);
        }

        /// <summary>
        /// True only for a single side whose connection status has the InitialFit flag set.
        /// </summary>
        private bool IsInitialFitSelected(XPlatform.Common.EarSide side)
        {
            return side.IsMonaural() && _SessionHandler.GetInstrumentConnectionStatus(side).HasFlag(Fuse3.Shared.Common.InstrumentConnectionStatus.InitialFit);
        }

        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Unsubscribe(HandleResponsesChanged);
                _EventAggregator.GetEvent<HostDataProcessedEvent>().Unsubscribe(HandleHostDataProcessed);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(HandleInstrumentReadCompleted);
                _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Unsubscribe(HandleDomainLoaded);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionChanged);
                _EventAggregator.GetEvent<TargetRuleChangedEvent>().Unsubscribe(HandleTargetRuleChangedEvent);
                _EventAggregator.GetEvent<InitialFitStartedEvent>().Unsubscribe(HandleInitialFitStartedEvent);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(HandleInitialFitCompletedEvent);
                _EventAggregator.GetEvent<CustomTargetRuleDeleteEvent>().Unsubscribe(HandleCustomTargetRuleDeleteEvent);
                _EventAggregator.GetEvent<CustomTargetRuleAddedEvent>().Unsubscribe(HandleCustomTargetRuleAddedEvent);
                _EventAggregator.GetEvent<ProgramFittedEvent>().Unsubscribe(HandleProgramFittedEvent);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(HandleProductActivatedEvent);
                _EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSaveCompleted);
                _EventAggregator.GetEvent<PageExitRequestedEvent>().Unsubscribe(OnPageExitRequested);
            }
        }

        /// <summary>
        /// Switches gain change handling back on and clears the target-rule-changed flag for the
        /// new visit.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _HandlePercetageGainChange = true;
            _TargetRuleChanged = false;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// The keys of the dirty map. Every value starts false after InitializePFFDataLookup.
        /// </summary>
        private enum PrescribedFirstFit_Data
        {
            ExperienceLevelData,
            GainsData,
            AcceptableNoiseLevelData,
            RecalculateTargetCurves
        }

        /// <summary>
        /// The markers kept in _DataEvents, one user marker and one reset marker for each of
        /// experience level and gains.
        /// </summary>
        private enum PrescribedFirstFit_DataEvents
        {
            EXPLVL_SetByUser,
            EXPLVL_SetByResetToDefault,
            GAINS_SetByUser,
            GAINS_SetByResetToDefault
        }

        /// <summary>
        /// Gain preference value names hold these IDs. GetTargetPercentage and
        /// GetTargetPercentageStringID map between them and TargetPercentage.
        /// </summary>
        internal static class GainPercentageStringIDs
        {
            public const long Sixty = 7678L; // 60%
            public const long Seventy = 7729L; // 70%
            public const long Eighty = 8013L; // 80%
            public const long Ninety = 3500L; // 90%
            public const long OneHundred = 9554L; // 100%
            public const long OneHundredTen = 9555L; // 110%
        }
        /// <summary>
        /// Registered instead of RunTimeStringIDs when IsInDesignMode is true. Each entry pairs a
        /// key with an ObjectName built from the same text.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> PrescribedFirstFitLabel =
                Tuple.Create<string, ObjectName>("PrescribedFirstFitLabel", new ObjectName(-1, "PrescribedFirstFitLabel"));
            public static readonly Tuple<string, ObjectName> TargetRuleLabel =
                Tuple.Create<string, ObjectName>("TargetRuleLabel", new ObjectName(-1, "TargetRuleLabel"));
            public static readonly Tuple<string, ObjectName> PersonalizedSettingsLabel =
                Tuple.Create<string, ObjectName>("PersonalizedSettingsLabel", new ObjectName(-1, "PersonalizedSettingsLabel"));
            public static readonly Tuple<string, ObjectName> ResetToDefaultLabel =
                Tuple.Create<string, ObjectName>("ResetToDefaultLabel", new ObjectName(-1, "ResetToDefaultLabel"));
            public static readonly Tuple<string, ObjectName> PersonalizedSettingsText =
                Tuple.Create<string, ObjectName>("PersonalizedSettingsText", new ObjectName(-1, "PersonalizedSettingsText"));
            public static readonly Tuple<string, ObjectName> ExperienceLevelLabel =
                Tuple.Create<string, ObjectName>("ExperienceLevelLabel", new ObjectName(-1, "ExperienceLevelLabel"));
            public static readonly Tuple<string, ObjectName> PercentGainLabel =
                Tuple.Create<string, ObjectName>("PercentGainLabel", new ObjectName(-1, "PercentGainLabel"));
            public static readonly Tuple<string, ObjectName> AcceptableNoiseLevelLabel =
                Tuple.Create<string, ObjectName>("AcceptableNoiseLevelLabel", new ObjectName(-1, "AcceptableNoiseLevelLabel"));
            public static readonly Tuple<string, ObjectName> RecalculateTargetCurvesLabel =
                Tuple.Create<string, ObjectName>("RecalculateTargetCurvesLabel", new ObjectName(-1, "RecalculateTargetCurvesLabel"));
            public static readonly Tuple<string, ObjectName> RecalculateTargetInfoText =
                 Tuple.Create<string, ObjectName>("RecalculateTargetInfoText", new ObjectName(-1, "RecalculateTargetInfoText"));
            public static readonly Tuple<string, ObjectName> ResetToDefaultMessage =
                Tuple.Create<string, ObjectName>("ResetToDefaultMessage", new ObjectName(-1, "ResetToDefaultMessage"));
        }

        /// <summary>
        /// Registered through AddStrings at construction, so GetString can resolve these IDs when
        /// labels, dialog texts and descriptions are built.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string PrescribedFirstFitLabel = "10520";
            public const string TargetRuleLabel = "10521";
            public const string PersonalizedSettingsLabel = "10522";
            public const string ResetToDefaultLabel = "10523";
            public const string PersonalizedSettingsText = "10524";
            public const string ExperienceLevelLabel = "10525";
            public const string PercentGainLabel = "10526";
            public const string AcceptableNoiseLevelLabel = "10527";
            public const string RecalculateTargetCurvesLabel = "10528";
            public const string RecalculateTargetInfoText = "10529";
            public const string ExperienceLevelLabelToolTip = "10980";
            public const string PercentageGainLabelToolTip = "10533";
            public const string AcceptableNoiseLevelLabelToolTip = "10534";
            public const string ComfortUser = "846";
            public const string ResetToDefaultMessage = "10542";
            public const string ResetToDefaultCaption = "10531";
            public const string ApplyChanges = "10538";
            public const string UsePreviousSettings = "10539";
            public const string SaveChangesDialogTitle = "10540";
            public const string SaveChangesDialogBody = "10541";
            public const string ApplyPercentageWarningMessage = "9679";
            public const string ApplyPercentageWarningTitle = "9678";
            public const string Yes = "843";
            public const string No = "841";
            public const string PatientExperienceLevelText = "3291";
            public const string SatisfyWillBeTurnedOff = "8033";
            public const string OKText = "2197";
            public const string GainLevelPercentageNotAvailable = "9879";
            public const string SatisfyInProgress = "8031";
            public const string ChangeTargetRule = "8030";
            public const string Continue = "4135";
            public const string Cancel = "2190";
            public const string SatisfyShouldBeTurnedOffFittingRules = "10879";
            public const string ComfortUserDescription = "10966";
            public const string FirstTimeUserDescription = "10967";
            public const string ExperienceNonLinearUserDescription = "10968";
            public const string ExperienceLinearUserDescription = "10969";
        }
    }
}
