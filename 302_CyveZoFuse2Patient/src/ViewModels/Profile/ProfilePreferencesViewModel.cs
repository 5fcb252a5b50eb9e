/*
 * Lets the user pick one frequent environment for each of four program slots and a patient
 * experience level from preference lists, mirrors those picks into the fitting session, and
 * decides through dialogs whether a refit is needed. Initialize builds the option lists and
 * selects the session's current environments, and InitializeAsync then works out which controls
 * are enabled and selects the patient's experience level; InitializeAsync reads ExperienceLevel,
 * so Initialize has to run first. Setters record edits in shared flags
 * (IsFrequentEnvironmentsChanged, _IsPatientPreferenceChanged), and a "None" in slot 2 or 3
 * cascades to the later slots. PromptForFitting reads those flags, shows the recalculate or
 * experience-level dialogs and clears the flags when it returns true. Host, domain and connection
 * events re-run the loading steps, and Dispose removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Controls.Navigation;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;

namespace CyveZo.Fuse2.Patient.ViewModels.Profile;

/// <summary>
/// Relies on BaseViewModel for the string table, GetString, the dialog service, CanModify and the
/// IsLoading and IsLoadingAsync flags.
/// </summary>
public class ProfilePreferencesViewModel : BaseViewModel
{
    private readonly IPreferenceService _PreferenceService;
    private readonly ICyveZoLogger _Logger;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly IFittingAPIProgramsHandler _ProgramsHandler;
    private readonly IFittingAPIFittingRuleHandler _FittingRules;
    private readonly IFittingAPISatisfyHandler _SatisfyHandler;
    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly IEventAggregator _EventAggregator;
    /// <summary>
    /// Built by SetFrequentEnvironments in slot order 1 to 4 and handed to the session handler; an
    /// entry is null when its slot has no selection.
    /// </summary>
    private List<PreferenceValue> _FrequentEnvironments;
    private readonly global::CyveZo.Fuse3.Domain.Interfaces.IPatient _Patient;
    /// <summary>
    /// Passed to the ConfirmRecalculateWindow dialog; its ShouldRecalculate is read afterwards by
    /// SetFrequentEnvironments and by PromptForFitting.
    /// </summary>
    private readonly ConfirmRecalculateDialogContext _RecalculateContext = new ConfirmRecalculateDialogContext();
    /// <summary>
    /// Filled by PromptForFitting just before the ConfirmExperienceLevel dialog; its OriginalValue
    /// is later compared with the level the session patient ends up with.
    /// </summary>
    private readonly ConfirmRecalculateExperienceLevelDialogContext _ExperienceLevelContext = new ConfirmRecalculateExperienceLevelDialogContext();
    /// <summary>
    /// Cached result of CanEnableFrequentEnvironments, so SetFrequentEnvironment3 and
    /// SetFrequentEnvironment4 can re-enable slots without querying the host again.
    /// </summary>
    private bool _IsFirstFit;
    /// <summary>
    /// Starts true, so PromptForFitting skips its program-by-program comparison; it becomes false
    /// when the user confirms the recalculate dialog with ShouldRecalculate off, and later calls
    /// then compare the selections against the products' programs.
    /// </summary>
    private bool _IsFrequentEnvironmentsMatchSession = true;
    /// <summary>
    /// Set by the SelectedExperienceLevel setter and cleared by InitializeAsync, by a successful
    /// SetFrequentEnvironments, by ReturnToOriginalExperienceLevel and when PromptForFitting
    /// returns true.
    /// </summary>
    private bool _IsPatientPreferenceChanged;
    /// <summary>
    /// Baseline experience level that PromptForFitting compares the current selection against; it
    /// moves forward only when a new level is kept.
    /// </summary>
    private PreferenceValue _OriginalExperienceLevel;

    /// <summary>
    /// Chooses the design-time or run-time string table, takes the handlers from the framework, and
    /// subscribes to host, domain and connection events.
    /// </summary>
    public ProfilePreferencesViewModel(IFittingFrameWorkAPI framework,
        ICyveZoDialogService cyvezoDialogService,
        IStringServiceManager stringService,
        IPreferenceService preferenceService,
        ICyveZoLogger logger,
        IFittingAPIFittingRuleHandler fittingRuleHandler,
        IEventAggregator eventAggregator)
        : base(stringService, cyvezoDialogService)
    {
        if (IsInDesignMode)
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }
        else
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        // The handlers are taken from the framework only when one is supplied.
        if (framework != null)
        {
            _SessionHandler = framework.SessionProperties;
            _ProgramsHandler = framework.Programs;
            _SatisfyHandler = framework.Satisfy;
            _FittingRules = framework.FittingRuleHandler;
            _HostHandler = framework.HostHandler;
        }

        _EventAggregator = eventAggregator;
        _Patient = _SessionHandler.Patient;
        _PreferenceService = preferenceService;
        _Logger = logger;
        // This assignment comes after the framework's FittingRuleHandler, so the injected
        // fittingRuleHandler is the one kept.
        _FittingRules = fittingRuleHandler;

        // Dispose unsubscribes these same three handlers.
        if (_EventAggregator != null)
        {
            _EventAggregator.GetEvent<HostDataProcessedEvent>().Subscribe(HandleHostDataProcessed);
            _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Subscribe(HandleDomainLoaded);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionChanged);
        }
    }

    /// <summary>
    /// Set by any slot setter whose value changes, and by PromptForFitting when a selection no
    /// longer matches a product's programs.
    /// </summary>
    internal bool IsFrequentEnvironmentsChanged { get; set; }


    /// <summary>
    /// Option lists for the four slots, rebuilt by each Initialize call from the
    /// "FrequentEnvironments1" to "FrequentEnvironments4" preferences.
    /// </summary>
    public PreferenceWithName FrequentEnvironments1
    {
        get => _FrequentEnvironments1;
        set => SetProperty(ref _FrequentEnvironments1, value);
    }
    public PreferenceWithName FrequentEnvironments2
    {
        get => _FrequentEnvironments2;
        set => SetProperty(ref _FrequentEnvironments2, value);
    }
    public PreferenceWithName FrequentEnvironments3
    {
        get => _FrequentEnvironments3;
        set => SetProperty(ref _FrequentEnvironments3, value);
    }
    public PreferenceWithName FrequentEnvironments4
    {
        get => _FrequentEnvironments4;
        set => SetProperty(ref _FrequentEnvironments4, value);
    }
    public PreferenceWithName ExperienceLevel
    {
        get => _ExperienceLevel;
        set => SetProperty(ref _ExperienceLevel, value);
    }

    /// <summary>
    /// Finds the feature with ID "TSG.Enabled". It returns false when the program, its features,
    /// that feature or its value is null; otherwise the cast expects a boxed bool.
    /// </summary>
    private static bool IsTsgEnabled(IUIProgram program)
    {
        var tsgEnabledFeature = program?.Features?.FirstOrDefault(f => f?.FeatureID == "TSG.Enabled")?.FeatureValue;

        return tsgEnabledFeature != null && (bool)tsgEnabledFeature;
    }

    public PreferenceValueWithName SelectedFrequentEnvironment1
    {
        get => _SelectedFrequentEnvironment1;
        set
        {
            if (SetProperty(ref _SelectedFrequentEnvironment1, value))
            {
                IsFrequentEnvironmentsChanged = true;
            }
        }
    }
    /// <summary>
    /// Beyond marking the change, this cascades: a "None" here forces slots 3 and 4 to "None" and
    /// disables them, and any other value re-enables slot 3.
    /// </summary>
    public PreferenceValueWithName SelectedFrequentEnvironment2
    {
        get => _SelectedFrequentEnvironment2;
        set
        {
            if (SetProperty(ref _SelectedFrequentEnvironment2, value))
            {
                IsFrequentEnvironmentsChanged = true;
                SetFrequentEnvironment3(_SelectedFrequentEnvironment2?.PreferenceValue);
            }
        }
    }
    /// <summary>
    /// Cascades to slot 4 in the same way slot 2 cascades to slot 3.
    /// </summary>
    public PreferenceValueWithName SelectedFrequentEnvironment3
    {
        get => _SelectedFrequentEnvironment3;
        set
        {
            if (SetProperty(ref _SelectedFrequentEnvironment3, value))
            {
                IsFrequentEnvironmentsChanged = true;
                SetFrequentEnvironment4(_SelectedFrequentEnvironment3?.PreferenceValue); 
            }
        }
    }
    public PreferenceValueWithName SelectedFrequentEnvironment4
    {
        get => _SelectedFrequentEnvironment4;
        set
        {
            if (SetProperty(ref _SelectedFrequentEnvironment4, value))
            {
                IsFrequentEnvironmentsChanged = true;
            }
        }
    }
    /// <summary>
    /// When the value changes, the setter marks the patient preference as changed and writes the
    /// parsed level into the session patient. Enum.TryParse here is case-sensitive, and an Id that
    /// doesn't parse leaves the patient unchanged. The changed event is published on every
    /// assignment, even an unchanged one, and may carry null.
    /// </summary>
    public PreferenceValueWithName SelectedExperienceLevel
    {
        get => _SelectedExperienceLevel;
        set
        {
            if (SetProperty(ref _SelectedExperienceLevel, value))
            {
                _IsPatientPreferenceChanged = true;

                if (_SessionHandler?.Patient != null && _SelectedExperienceLevel != null &&
                    Enum.TryParse(_SelectedExperienceLevel.PreferenceValue.Id, out ExperienceLevels experienceLevel))
                {
                    _SessionHandler.Patient.ExperienceLevel = experienceLevel;
                }
            }

            _EventAggregator.GetEvent<PatientExperienceLevelChangedEvent>().Publish(new EventArgs<PreferenceValue>(_SelectedExperienceLevel?.PreferenceValue));
        }
    }

    public bool FrequentEnvironment1Enabled
    {
        get => _FrequentEnvironment1Enabled;
        set
        {
            SetProperty(ref _FrequentEnvironment1Enabled, value);
        }
    }

    public bool FrequentEnvironment2Enabled
    {
        get => _FrequentEnvironment2Enabled;
        set
        {
            SetProperty(ref _FrequentEnvironment2Enabled, value);
        }
    }

    public bool FrequentEnvironment3Enabled
    {
        get => _FrequentEnvironment3Enabled;
        set
        {
            SetProperty(ref _FrequentEnvironment3Enabled, value);
        }
    }

    public bool FrequentEnvironment4Enabled
    {
        get => _FrequentEnvironment4Enabled;
        set
        {
            SetProperty(ref _FrequentEnvironment4Enabled, value);
        }
    }

    /// <summary>
    /// Written together with ExperienceLevelToolTip by UpdateExperienceLevelEnabledStatus.
    /// </summary>
    public bool IsExperienceLevelEnabled
    {
        get => _IsExperienceLevelEnabled;
        set
        {
            SetProperty(ref _IsExperienceLevelEnabled, value);
        }
    }

    public string ExperienceLevelToolTip
    {
        get => _ExperienceLevelToolTip;
        set
        {
            SetProperty(ref _ExperienceLevelToolTip, value);
        }
    }

    /// <summary>
    /// Every control starts enabled until UpdateFrequentEnvironmentsDisabledState computes the real
    /// state.
    /// </summary>
    private bool _FrequentEnvironment1Enabled = true;
    private bool _FrequentEnvironment2Enabled = true;
    private bool _FrequentEnvironment3Enabled = true;
    private bool _FrequentEnvironment4Enabled = true;
    private bool _IsExperienceLevelEnabled = true;
    private PreferenceWithName _FrequentEnvironments1;
    private PreferenceWithName _FrequentEnvironments2;
    private PreferenceWithName _FrequentEnvironments3;
    private PreferenceWithName _FrequentEnvironments4;
    private PreferenceWithName _ExperienceLevel;
    private PreferenceValueWithName _SelectedFrequentEnvironment1;
    private PreferenceValueWithName _SelectedFrequentEnvironment2;
    private PreferenceValueWithName _SelectedFrequentEnvironment3;
    private PreferenceValueWithName _SelectedFrequentEnvironment4;
    private PreferenceValueWithName _SelectedExperienceLevel;
    private string _ExperienceLevelToolTip;

    /// <summary>
    /// Rebuilds all five option lists and selects, for each slot, the item whose Id equals the
    /// session's environment Id; FirstOrDefault yields null when a slot has no match. These
    /// assignments go through the setters, so they raise the change flags and run the cascades, and
    /// only InitializeAsync resets the flags afterwards.
    /// </summary>
    public override void Initialize()
    {
        var frequentEnvironments = _SessionHandler.GetFrequentEnviornments();

        FrequentEnvironments1 = new PreferenceWithName(_PreferenceService.GetPreference("FrequentEnvironments1"), StringService);
        FrequentEnvironments2 = new PreferenceWithName(_PreferenceService.GetPreference("FrequentEnvironments2"), StringService);
        FrequentEnvironments3 = new PreferenceWithName(_PreferenceService.GetPreference("FrequentEnvironments3"), StringService);
        FrequentEnvironments4 = new PreferenceWithName(_PreferenceService.GetPreference("FrequentEnvironments4"), StringService);

        ExperienceLevel = new PreferenceWithName(_PreferenceService.GetPreference("ExperienceLevel"), StringService);

        // Exactly four entries are required, one per slot at indexes 0 to 3; a null list or any
        // other count logs an error and leaves the previous selections in place.
        if (frequentEnvironments != null && frequentEnvironments.Count == 4)
        {
            SelectedFrequentEnvironment1 = FrequentEnvironments1
                ?.PreferenceValuesWithNames.FirstOrDefault(pref => pref.PreferenceValue.Id == frequentEnvironments[0].Id);
            SelectedFrequentEnvironment2 = FrequentEnvironments2
                ?.PreferenceValuesWithNames.FirstOrDefault(pref => pref.PreferenceValue.Id == frequentEnvironments[1].Id);
            SelectedFrequentEnvironment3 = FrequentEnvironments3
                ?.PreferenceValuesWithNames.FirstOrDefault(pref => pref.PreferenceValue.Id == frequentEnvironments[2].Id);
            SelectedFrequentEnvironment4 = FrequentEnvironments4
                ?.PreferenceValuesWithNames.FirstOrDefault(pref => pref.PreferenceValue.Id == frequentEnvironments[3].Id);

            _Logger.Log("Frequent Environment preferences loaded.", CyveZo.XPlatform.Logging.Interfaces.Category.Trace);
        }
        else
        {
            _Logger.Log("Frequent Environments preferences failed to load.", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
        }

        // Cleared even when loading failed, so the view stops showing progress either way.
        IsLoading = false;
    }

    /// <summary>
    /// Order matters: the enabled states are computed before the experience level is selected, and
    /// the flags are reset last because the selections made here and in Initialize set them through
    /// the setters.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await UpdateFrequentEnvironmentsDisabledState();

        // Matches the patient's level by name, ignoring case. The next line requires a match,
        // because Find returns null when no entry is named after the level.
        SelectedExperienceLevel = ExperienceLevel.PreferenceValuesWithNames
            .Find((x) => string.Equals(x.PreferenceValue.Id, _SessionHandler?.Patient?.ExperienceLevel.ToString(), StringComparison.OrdinalIgnoreCase));
        _OriginalExperienceLevel = SelectedExperienceLevel.PreferenceValue;
        IsFrequentEnvironmentsChanged = false;
        _IsPatientPreferenceChanged = false;

        CanModify = _SessionHandler?.CanModifySession ?? false;

        IsLoadingAsync = false;
    }

    /// <summary>
    /// Returns false when the recalculate dialog is shown and not confirmed with OK, or when the
    /// experience level ends up back at its original value; otherwise it returns true and clears
    /// both change flags. With nothing changed it returns true without showing any dialog.
    /// </summary>
    public async Task<bool> PromptForFitting()
    {
        // The flag is copied first because a successful SetFrequentEnvironments clears the field,
        // and the experience-level check below must still see the earlier edit.
        var isPatientPreferenceChanged = _IsPatientPreferenceChanged;
        var shouldPrompt = true;

        // Runs only when the user hasn't edited the slots, the last confirmation turned
        // recalculation off, and slot 1 has a selection. For example, if slot 2's environment has
        // ID 7 in the product but the left product's program 2 has EnvironmentId 5, the loop stops
        // and marks the slots as changed, so the dialog appears again.
        if (!IsFrequentEnvironmentsChanged && !_IsFrequentEnvironmentsMatchSession && SelectedFrequentEnvironment1 != null)
        {
            for (var i = 1; i <= 4; i++)
            {
                var prefEnv = i switch
                {
                    4 => SelectedFrequentEnvironment4.PreferenceValue,
                    3 => SelectedFrequentEnvironment3.PreferenceValue,
                    2 => SelectedFrequentEnvironment2.PreferenceValue,
                    _ => SelectedFrequentEnvironment1.PreferenceValue
                };

                if (!CheckEnvironmentMatch(_SessionHandler?.LeftActiveProduct, prefEnv, i) ||
                    !CheckEnvironmentMatch(_SessionHandler?.RightActiveProduct, prefEnv, i))
                {
                    IsFrequentEnvironmentsChanged = true;
                    break;
                }
            }
        }

        if (IsFrequentEnvironmentsChanged)
        {
            shouldPrompt = false;

            var messageViewParams = new MessageViewParameter
            {
                PositiveLabel = GetString(RunTimeStringIDs.OKText)
            };

            var dialogParams = new DialogParameters
            {
                { "Title", GetString(RunTimeStringIDs.RefitProgramsText) },
                { "DialogContext", _RecalculateContext }
            };

            // Without a dialog service a None result stands in, which is handled like a cancel:
            // shouldPrompt stays false and the experience-level block below is skipped.
            var dialogClosed = await (CyveZoDialogService?.ShowDialogAsync("ConfirmRecalculateWindow", dialogParams) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

            if (dialogClosed is { Result: ButtonResult.OK })
            {
                // Runs on a thread-pool thread and is awaited, so the flags it clears are already
                // settled before the next step.
                await Task.Run(SetFrequentEnvironments);
                shouldPrompt = true;
            }

            //Once the user has confirmed they want to return to the original values and recalculate, do not prompt for this in the future
            //as long as Frequent Environments remains unchanged
            if (shouldPrompt)
            {
                _IsFrequentEnvironmentsMatchSession = _RecalculateContext.ShouldRecalculate;
            }
        }

        // Only reached when the environments step didn't end in a cancel, the level was edited,
        // and the selection differs from the baseline.
        if (shouldPrompt && isPatientPreferenceChanged && _OriginalExperienceLevel != _SelectedExperienceLevel.PreferenceValue)
        {
            // This can be used both:
            //  1) if Frequent Environments isn't triggering a fitting recalculation.
            //  2) if the user opts out of the recalculation after the Frequent Environments dialog appears,
            //     but Experience Level warrants a recalculation.
            _ExperienceLevelContext.NewValue = (ExperienceLevels)Enum.Parse(typeof(ExperienceLevels), SelectedExperienceLevel.PreferenceValue.Id);
            _ExperienceLevelContext.OriginalValue = (ExperienceLevels)Enum.Parse(typeof(ExperienceLevels), _OriginalExperienceLevel.Id);
            // Lets the confirm dialog revert the selection, which also writes the original level
            // back to the session patient.
            _ExperienceLevelContext.ReturnToOriginalValue = ReturnToOriginalExperienceLevel;

            // With Satisfy enabled, the user only sees a notice and the level is reverted. The
            // patient's level then equals OriginalValue, so shouldPrompt below becomes false and
            // the UI shows the original value.
            if (_SatisfyHandler.IsSatisfyEnabled(EarSide.Both))
            {
                //if Satisfy is enabled, Satisfy will be turned off
                var messageViewParams = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.SatisfyWillBeTurnedOff),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = GetString(RunTimeStringIDs.OKText)
                };

                var dialogParams = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.PatientExperienceLevelText) },
                    { "MessageViewParameter", messageViewParams }
                };

                await (CyveZoDialogService?.ShowDialogAsync(nameof(Fuse3.Material.Views.Dialogs.MessageView), dialogParams) ?? Task.CompletedTask);

                //because of Satisfy, we are ignoring fitting rules and confirmations
                ReturnToOriginalExperienceLevel((ExperienceLevels)Enum.Parse(typeof(ExperienceLevels), _OriginalExperienceLevel.Id));
            }
            else
            {
                // When the current fitting rule doesn't depend on experience level, no dialog is
                // shown and the new level stays, which makes shouldPrompt true below.
                if (_FittingRules.IsCurrentFittingRuleAffectedByExperienceLevel())
                {
                    var messageViewParams = new MessageViewParameter
                    {
                        PositiveLabel = GetString(RunTimeStringIDs.OKText)
                    };

                    var dialogParams = new DialogParameters
                    {
                        { "Title", GetString(RunTimeStringIDs.PatientExperienceLevelText) },
                        { "DialogContext", _ExperienceLevelContext }
                    };

                    await (CyveZoDialogService?.ShowDialogAsync("ConfirmExperienceLevel", dialogParams) ?? Task.CompletedTask);
                }
            }

            // Reads the level the session patient now holds, after any revert by the dialog, and
            // finds its preference value; frequentEnvironmentValue holds an experience-level value
            // despite its name. A null result counts as different from the original, so
            // shouldPrompt becomes true.
            var frequentEnvironmentValue = ExperienceLevel.Preference.Values
                .Find(x => string.Equals(x.Id, _SessionHandler.Patient.ExperienceLevel.ToString(), StringComparison.OrdinalIgnoreCase));
            shouldPrompt = !string.Equals(frequentEnvironmentValue?.Id, _ExperienceLevelContext.OriginalValue.ToString(), StringComparison.OrdinalIgnoreCase);

            if (!shouldPrompt)
            {
                // Return to original Experience Level value displayed in UI
                SelectedExperienceLevel = ExperienceLevel.PreferenceValuesWithNames
                    .Find(x => string.Equals(x.PreferenceValue.Id, _ExperienceLevelContext.OriginalValue.ToString(), StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                // Keep showing new Experience Level value in UI
                _OriginalExperienceLevel = SelectedExperienceLevel.PreferenceValue;
            }
        }

        // Both edits are settled, so the flags are cleared and the next call starts fresh.
        if (shouldPrompt)
        {
            _IsPatientPreferenceChanged = false;
            IsFrequentEnvironmentsChanged = false;
        }

        return shouldPrompt;
    }

    /// <summary>
    /// A null product counts as a match. Otherwise it finds the product's supported environment
    /// whose XML_NAME_ID equals the preference Id, and the product program at programIndex. It
    /// reports a mismatch when only one of the two exists or when both exist with different
    /// environment IDs; when neither exists the slot matches.
    /// </summary>
    private bool CheckEnvironmentMatch(IActiveProduct product, PreferenceValue prefEnv, int programIndex)
    {
        var environmentMatch = true;
        // (When left or right side is selected, we need to check the domain Environment of the corresponding product)
        if (product != null)
        {
            var prefEnvironment = prefEnv != null ? product.SupportedEnvironments?.FirstOrDefault(e => e.XML_NAME_ID == prefEnv.Id) : null;
            var programEnvironment = product.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == programIndex);

            if (prefEnvironment != null && programEnvironment == null ||
                prefEnvironment == null && programEnvironment != null ||
                programEnvironment != null && programEnvironment.EnvironmentId != prefEnvironment.EnvironmentID)
            {
                environmentMatch = false;
            }
        }

        return environmentMatch;
    }

    /// <summary>
    /// Assigning the selection runs the setter, which writes the level to the patient, publishes
    /// the event and sets the changed flag; the flag is therefore cleared afterwards, not before.
    /// </summary>
    private void ReturnToOriginalExperienceLevel(ExperienceLevels originalExperienceLevel)
    {
        SelectedExperienceLevel = ExperienceLevel.PreferenceValuesWithNames
            .Find((x) => string.Equals(x.PreferenceValue.Id, originalExperienceLevel.ToString(), StringComparison.OrdinalIgnoreCase));
        _IsPatientPreferenceChanged = false;
    }

    /// <summary>
    /// Decides from each side's product state whether the slots may be edited. When the present
    /// sides are all simulated, it allows editing on a first fit or when the host has no data to
    /// load. When they are all connected, it allows editing only when the host has no data. Any
    /// disabled side blocks editing. Other combinations, such as one simulated and one connected
    /// side, are allowed only when a side is virgin and this is a first fit.
    /// </summary>
    private async Task<bool> CanEnableFrequentEnvironments()
    {
        var leftSideState = _SessionHandler.GetActiveProductState(EarSide.Left);
        var rightSideState = _SessionHandler.GetActiveProductState(EarSide.Right);

        if ((leftSideState == ActiveProductState.Simulated && rightSideState == ActiveProductState.Simulated)
            || (leftSideState == ActiveProductState.Simulated && rightSideState == ActiveProductState.None)
            || (rightSideState == ActiveProductState.Simulated && leftSideState == ActiveProductState.None))
        {
            var isFirstFit = _SessionHandler.IsFirstFit(EarSide.Both);
            return isFirstFit || await _HostHandler.CanLoadFromHost() == HostLoadData.NoDataToLoad;
        }

        if ((leftSideState == ActiveProductState.Connected && rightSideState == ActiveProductState.Connected)
            || (leftSideState == ActiveProductState.Connected && rightSideState == ActiveProductState.None)
            || (rightSideState == ActiveProductState.Connected && leftSideState == ActiveProductState.None))
        {
            return await _HostHandler.CanLoadFromHost() == HostLoadData.NoDataToLoad;
        }

        if (leftSideState == ActiveProductState.Disabled || rightSideState == ActiveProductState.Disabled)
        {
            return false;
        }

        return (leftSideState == ActiveProductState.Virgin || rightSideState == ActiveProductState.Virgin) &&
               _SessionHandler.IsFirstFit(EarSide.Both);
    }

    /// <summary>
    /// All four slots are enabled only when the session can be modified and
    /// CanEnableFrequentEnvironments allowed it; the experience-level status is refreshed
    /// afterwards.
    /// </summary>
    private async Task UpdateFrequentEnvironmentsDisabledState()
    {
        _IsFirstFit = await CanEnableFrequentEnvironments();
        FrequentEnvironment3Enabled = FrequentEnvironment4Enabled = FrequentEnvironment2Enabled = FrequentEnvironment1Enabled =
            _SessionHandler.CanModifySession && _IsFirstFit;

        // Reapplying the cascades keeps a slot that follows a "None" disabled after the blanket
        // enable above.
        if (_IsFirstFit)
        {
            // Avoid setting FrequentEnvironment3 & 4 to None when Disabled.
            SetFrequentEnvironment3(_SelectedFrequentEnvironment2?.PreferenceValue);
            SetFrequentEnvironment4(_SelectedFrequentEnvironment3?.PreferenceValue);
        }

        await UpdateExperienceLevelEnabledStatus();
    }

    /// <summary>
    /// Both ears are treated as true when either side has any program slot with the feature
    /// enabled; a single ear checks its own program slots, and any other side value gives false.
    /// </summary>
    private async Task<bool> IsTsgEnabled(EarSide side = EarSide.Both)
    {
        var tsgEnabled = false;

        if (side.IsBinaural())
        {
            tsgEnabled = await IsTsgEnabled(EarSide.Left) || await IsTsgEnabled(EarSide.Right);
        }
        else if (side.IsMonaural())
        {
            var product = side == EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;
            var slots = await _ProgramsHandler.GetProgramsSlots(side);
            tsgEnabled = slots?.Any(slot => slot != null && IsTsgEnabled(slot.UIProgram)) ?? false;
        }

        return tsgEnabled;
    }


    /// <summary>
    /// Editing is turned off whenever CanModify is false. When modification is allowed, it is
    /// turned off, with an explanatory tooltip, only if the session restricts TSG editing and some
    /// program has it enabled. The restriction is checked first, so program slots are queried only
    /// when it applies.
    /// </summary>
    private async Task UpdateExperienceLevelEnabledStatus()
    {
        string tooltip = null;
        var status = true;

        if (CanModify)
        {
            var restricted = _SessionHandler.IsTsgEditingRestricted();

            if (restricted && await IsTsgEnabled())
            {
                tooltip = "Cannot change Experience Level because it will change TSG settings. Please change Experience Level in an office visit with the patient present.";
                status = false;
            }
        }
        else
        {
            status = false;
        }

        IsExperienceLevelEnabled = status;
        ExperienceLevelToolTip = tooltip;
    }

    /// <summary>
    /// Nulls are kept in the list so each entry stays at its slot's position. On failure it logs
    /// and leaves both flags set, so a later PromptForFitting still treats the edits as pending;
    /// success clears them.
    /// </summary>
    public async Task SetFrequentEnvironments()
    {
        _FrequentEnvironments = new List<PreferenceValue>
        {
            SelectedFrequentEnvironment1?.PreferenceValue,
            SelectedFrequentEnvironment2?.PreferenceValue,
            SelectedFrequentEnvironment3?.PreferenceValue,
            SelectedFrequentEnvironment4?.PreferenceValue
        };

        // ConfigureAwait(false) means the flag updates below can run off the calling thread.
        var recalculateBinauralModel = await _SessionHandler.SetFrequentEnvironments(_FrequentEnvironments, _RecalculateContext.ShouldRecalculate).ConfigureAwait(false);

        if (!recalculateBinauralModel)
        {
            _Logger.Log("Couldn`t recalculate environments with new selected frequent environments", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
        }
        else
        {
            IsFrequentEnvironmentsChanged = false;
            _IsPatientPreferenceChanged = false;
        }
    }

    /// <summary>
    /// When slot 2 becomes "None", slot 3's "None" option is selected and disabled. Its setter
    /// cascades to slot 4 only if the value actually changed, so the explicit
    /// SetFrequentEnvironment4 call covers a slot 3 that was already "None". If the list has no
    /// "None" option, nothing changes. Any other value re-enables slot 3 under the same rule as
    /// UpdateFrequentEnvironmentsDisabledState and re-evaluates slot 4 from slot 3's current value.
    /// </summary>
    private void SetFrequentEnvironment3(PreferenceValue prefValue)
    {
        if (prefValue != null && prefValue.Id == "None")
        {
            var disabled = FrequentEnvironments3
                ?.PreferenceValuesWithNames.FirstOrDefault(
                    pref => pref.PreferenceValue.Id == "None");

            if (disabled != null)
            {
                SelectedFrequentEnvironment3 = disabled;
                FrequentEnvironment3Enabled = false;
                SetFrequentEnvironment4(prefValue);
            }
        }
        else
        {
            FrequentEnvironment3Enabled = _SessionHandler.CanModifySession && _IsFirstFit;
            SetFrequentEnvironment4(SelectedFrequentEnvironment3?.PreferenceValue);
        }
    }

    /// <summary>
    /// Ends the cascade: a "None" in slot 3 selects and disables slot 4's "None" option, and any
    /// other value re-enables slot 4 under the usual rule.
    /// </summary>
    private void SetFrequentEnvironment4(PreferenceValue prefValue)
    {
        // when FrequentEnvironment3 is set to None, enforce Frequent Env 4 is set to none
        if (prefValue != null && prefValue.Id == "None")
        {
            var disabled = FrequentEnvironments4
                ?.PreferenceValuesWithNames.FirstOrDefault(
                    pref => pref.PreferenceValue.Id == "None");

            if (disabled != null)
            {
                SelectedFrequentEnvironment4 = disabled;
                FrequentEnvironment4Enabled = false;
            }
        }
        else
        {
            FrequentEnvironment4Enabled = _SessionHandler.CanModifySession && _IsFirstFit;
        }
    }

    /// <summary>
    /// Host and domain loads replace the session's environments, so the lists and selections are
    /// rebuilt; the flag reset in InitializeAsync doesn't run here.
    /// </summary>
    private void HandleHostDataProcessed(System.EventArgs obj)
    {
        Initialize();
    }

    private void HandleDomainLoaded(EventArgs<EarSide> obj)
    {
        Initialize();
    }

    /// <summary>
    /// Connection changes alter the product states that CanEnableFrequentEnvironments reads, so the
    /// enabled states are recomputed.
    /// </summary>
    private void OnConnectionChanged(EarSide obj)
    {
        UpdateFrequentEnvironmentsDisabledState().Await();
    }

    /// <summary>
    /// Removes the three subscriptions added in the constructor, so the aggregator no longer calls
    /// back into a disposed instance.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        _EventAggregator.GetEvent<HostDataProcessedEvent>().Unsubscribe(HandleHostDataProcessed);
        _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Unsubscribe(HandleDomainLoaded);
        _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionChanged);
    }

    /// <summary>
    /// Used in design mode in place of RunTimeStringIDs and shares most of its names; each entry
    /// pairs a name with an ObjectName built from -1 and that same name.
    /// </summary>
    internal static class DesignTimeStringIDs
    {
        public static readonly Tuple<string, ObjectName> AudiogramText = new (nameof(AudiogramText), new ObjectName(-1, nameof(AudiogramText)));
        public static readonly Tuple<string, ObjectName> FrequentEnvironmentsText = new (nameof(FrequentEnvironmentsText), new ObjectName(-1, nameof(FrequentEnvironmentsText)));
        public static readonly Tuple<string, ObjectName> Program1Text = new (nameof(Program1Text), new ObjectName(-1, nameof(Program1Text)));
        public static readonly Tuple<string, ObjectName> Program2Text = new (nameof(Program2Text), new ObjectName(-1, nameof(Program2Text)));
        public static readonly Tuple<string, ObjectName> Program3Text = new (nameof(Program3Text), new ObjectName(-1, nameof(Program3Text)));
        public static readonly Tuple<string, ObjectName> Program4Text = new (nameof(Program4Text), new ObjectName(-1, nameof(Program4Text)));
        public static readonly Tuple<string, ObjectName> ExperienceWithHearingInstrumentsText = new (nameof(ExperienceWithHearingInstrumentsText), new ObjectName(-1, nameof(ExperienceWithHearingInstrumentsText)));
        public static readonly Tuple<string, ObjectName> SelectionDeterminesText = new (nameof(SelectionDeterminesText), new ObjectName(-1, nameof(SelectionDeterminesText)));
        public static readonly Tuple<string, ObjectName> OKText = new (nameof(OKText), new ObjectName(-1, nameof(OKText)));
        public static readonly Tuple<string, ObjectName> RefitProgramsText = new (nameof(RefitProgramsText), new ObjectName(-1, nameof(RefitProgramsText)));
    }

    /// <summary>
    /// IDs looked up through GetString at run time; the dialog titles, labels and the Satisfy
    /// notice come from here.
    /// </summary>
    internal static class RunTimeStringIDs
    {
        public const string PatientExperienceLevelText = "3291";
        public const string FrequentEnvironmentsText = "9631";
        public const string Program1Text = "6786";
        public const string Program2Text = "6787";
        public const string Program3Text = "6788";
        public const string Program4Text = "6789";
        public const string ExperienceWithHearingInstrumentsText = "3303";
        public const string SelectionDeterminesText = "3633";
        public const string OKText = "2197";
        public const string RefitProgramsText = "9761";
        public const string InitialFitText = "9570";
        public const string SatisfyWillBeTurnedOff = "8033";
    }
}
