using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Preferences.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.Fitting.ViewModels
{
    /// <summary>
    /// This view model is the dialog view model for the Target Rule and changes its UI based on what type of
    /// Target Rule it represents. This view model will be used throughout the life cycle of the session.
    /// </summary>
    public class FittingRuleParameterViewModel : BaseViewModel
    {
        #region Private fields

        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;
        private readonly IUndoRedoService _UndoRedoService;

        /// <summary>
        /// Holds RuleID parsed as FittingRuleTypes, while _BaseType holds the context's RuleType.
        /// Both are passed to every parameter view model.
        /// </summary>
        private FittingRuleTypes _Type;

        private FittingRuleTypes _BaseType;

        /// <summary>
        /// True when the parsed RuleID is not a named FittingRuleTypes member, for example a
        /// numeric RuleID with no matching member.
        /// </summary>
        private bool _IsCustom = false;

        private bool _IsPreferenceDialog = false;
        private FittingRuleParameterRecalculateDialogContext _RecalculateDialogContext;
        private bool _SaveRuleToPref = false;
        private bool _SaveParamToPref = false;
        private ObjectName _RuleName;

        #endregion

        #region Strings

        internal static class RunTimeStringIDs
        {
            public const string SaveParamToPref = "5822";
            public const string SetAsDefaultTargetRule = "5823";
            public const string ABOUT_NAL = "6761";
            public const string HIDE_NAL = "6763";
            public const string NAL_NL1 = "838";
            public const string NAL_NL2 = "5805";
            public const string NAL_NL2_Pediatric = "6839";
            public const string Parameters = "5806";
            public const string Save = "2184";
            public const string Cancel = "2190";
            public const string RESET = "2891";
            public const string NAL_COPYRIGHT = "6809";
            public const string NAL_LEGAL_1 = "6810";
            public const string NAL_LEGAL_2 = "6811";
            public const string NAL_LEGAL_3 = "6812";
            public const string NAL_LEGAL_4 = "11443";
            public const string RecalculateTitle = "10196";
            public const string Ok = "2197";
        }
        #endregion

        #region Properties
        public bool IsPreferenceDialog
        {
            get
            {
                return _IsPreferenceDialog;
            }
            set
            {
                this.SetProperty(ref _IsPreferenceDialog, value);
            }
        }

        public bool SaveRuleToPref
        {
            get
            {
                return _SaveRuleToPref;
            }

            set
            {
                this.SetProperty(ref _SaveRuleToPref, value);
            }
        }

        public bool SaveParamToPref
        {
            get
            {
                return _SaveParamToPref;
            }

            set
            {
                this.SetProperty(ref _SaveParamToPref, value);
            }
        }

        public ObjectName RuleName
        {
            get
            {
                return _RuleName;
            }

            set
            {
                this.SetProperty(ref _RuleName, value);
            }
        }

        // The parameters have their own viewmodel, which is used by a ListView in FittingRuleParameterView. 
        public ObservableCollection<PreferenceParameterViewModel> PreferenceParameters { get; set; }

        /// <summary>
        /// Returns the Specific Context type.
        /// So Instead of getting back a BaseDialogContext, Clients will get the context based on the type of VM.
        /// </summary>
        private TargetRuleParameterDlgContext Context
        {
            get
            {
                // Any read of Context throws unless a TargetRuleParameterDlgContext was supplied.
                // Initialize, the parameter filters and the session get and set paths all depend
                // on it.
                if (!(DialogContext is TargetRuleParameterDlgContext))
                {
                    throw new ArgumentException("Invalid Target Rule Parameter Dialog Context");
                }

                return DialogContext as TargetRuleParameterDlgContext;
            }
        }

        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        // Check if any parameter value has been modified
        private bool AreParameterValuesModified =>
            PreferenceParameters.Any(pref => pref?.IsModified ?? false);

        #endregion //Properties

        #region Constructors

        /// <summary> 
        /// Constructor
        /// </summary>
        public FittingRuleParameterViewModel(
            IStringServiceManager stringService,
            IPreferenceService preferenceService,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPIFittingRuleHandler fittingRuleHandler,
            ICyveZoDialogService cyvezoDialogService,
            IUndoRedoService undoRedoService) :
            base(stringService, cyvezoDialogService)
        {
            _PreferenceService = preferenceService;  
            _FittingRuleHandler = fittingRuleHandler;
            _UndoRedoService = undoRedoService;
            _SessionProperties = sessionProperties;
            
            //If user has configured preferences to be included in the dialog, create
            //viewmodels for the presentation of the parameters in the listview
            PreferenceParameters = new ObservableCollection<PreferenceParameterViewModel>();

            AddStrings(typeof(RunTimeStringIDs));

            // Save is only executable while CanSave holds. Cancel has no condition.
            SaveCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand(
                () => OnSave().Await(), 
                CanSave));
            CancelCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand(() => OnCancel().Await()));
        }

        #endregion //Constructors

        #region IDialog Aware
        /// <summary>
        /// When the dialog is initialized, the dialog service should call this method.
        /// Note, this method is called more than once, if the view  is hidden, but the view model and view
        /// are not disposed. I.e. if a dialog is closed, but not completely disposed. If another dialog is set
        /// as visible, the first one should still be able to receive the initialize() call.
        /// </summary>
        public override void Initialize()
        {
            // This Initialize has no IsInitialized guard. Each call re-reads the context and
            // rebuilds the parameter list.
            base.Initialize(); // That is done in the baseviewmodel and is here to show we are fully aware of it.

            // Only a Preferences launch selects editor mode. Every other source is treated as a
            // fitting session.
            IsPreferenceDialog = (Context.FromSource == TargetRuleLaunchFromOption.Preferences);
            _BaseType = Context.RuleType;

            // TryParse accepts numeric strings, so it can produce a value with no named member. If
            // parsing fails, _Type keeps the enum's default value.
            Enum.TryParse(Context.RuleID, out _Type);
            _IsCustom = !Enum.IsDefined(typeof(FittingRuleTypes), _Type);
            RuleName = Context.RuleName;

            // Must run after IsPreferenceDialog, _Type and _BaseType are set, because each
            // parameter view model is built from them.
            PopulatePreferenceList();
        }
        private void AddPreferenceParameter(string id)
        {
            PreferenceParameterViewModel viewModel = new PreferenceParameterViewModel(
                _PreferenceService, _Type, _BaseType, id, IsPreferenceDialog, StringService);
            // Currently this parameterview is dependent on the targetruleview and will not exist without it.
            // It is fetched in the targetruleview, so we don't need to update it based on ruletype.

            if (viewModel.IsValid)
            {
                //Initialize session preference values if the dialog is invoked from the session
                if (!IsPreferenceDialog)
                {
                    // In a session a parameter starts from the current handler value, not the
                    // stored preference. GetSessionPrefValue returns null when the ID does not
                    // apply to the rule type.
                    viewModel.Initialize(GetSessionPrefValue(viewModel.BaseID));
                }

                // Parameters that report themselves invalid are silently left out of the list.
                PreferenceParameters.Add(viewModel);
            }
        }

        // The configuration of the preference parameters DataTemplates are made in _PresenterFactory
        private void PopulatePreferenceList()
        {
            // Clearing first lets a repeated Initialize rebuild the list instead of appending
            // duplicates.
            PreferenceParameters.Clear();
            // The row order follows the service's ID order. IDs without a case below never get a
            // row.
            var paramIds = _PreferenceService.TargetRuleParametersPreferencesIDs;
            foreach(var id in paramIds)
            {
                switch (id)
                {
                    case "NL2Language":
                        // Shown only for NAL-NL1 and NAL-NL2, including the pediatric variants,
                        // and not for NAL_BTECommon.
                        if (Context.RuleType == FittingRuleTypes.NalNl2 ||
                           Context.RuleType == FittingRuleTypes.NalPediatric ||
                           Context.RuleType == FittingRuleTypes.NalNl1 ||
                           Context.RuleType == FittingRuleTypes.NalPediatric)
                        {
                            AddPreferenceParameter(id);
                        }
                        break;

                    case "Depth":
                        if (Context.RuleType == FittingRuleTypes.NalNl2 ||
                           Context.RuleType == FittingRuleTypes.NalPediatric ||
                           Context.RuleType == FittingRuleTypes.NalNl1 ||
                           Context.RuleType == FittingRuleTypes.NalPediatric)
                        {
                            AddPreferenceParameter(id);
                        }
                        break;

                    case "Limiting":
                    case "MicPosition":
                    case "Orientation":
                        // These three are also shown for NAL_BTECommon, unlike NL2Language and
                        // Depth.
                        if (Context.RuleType == FittingRuleTypes.NalNl2 ||
                            Context.RuleType == FittingRuleTypes.NalNl2Ns ||
                            Context.RuleType == FittingRuleTypes.NalPediatric ||
                            Context.RuleType == FittingRuleTypes.NalNl1 ||
                            Context.RuleType == FittingRuleTypes.NalPediatric)
                        {
                            AddPreferenceParameter(id);
                        }
                        break;

                    case "Channels":
                        // Channels appears only for NAL_BTECommon.
                        if (Context.RuleType == FittingRuleTypes.NalNl2Ns)
                        {
                            AddPreferenceParameter(id);
                        }
                        break;
                }
            }
        }
        #endregion //IDialogAware

        #region IRequestClose
        /// <summary>
        /// Close the dialog when the user selects the cancel button.
        /// </summary>
        /// <returns></returns>
        private Task OnCancel()
        {
            // A null result leaves Context.IsSaved unchanged, so in preference mode the outcome
            // counts as not saved.
            return RaiseRequestClose(null);
        }

        /// <summary>
        /// Close the dialog when the user selects the Save button and perform all operations required for the save.
        /// </summary>
        private async Task OnSave()
        {
            var savePreferencesIDs = new List<string>();
            PreferenceParameters.ToList().ForEach(prefViewModel =>
            {
                // ApplyChanges is called for every parameter. Only those returning true are
                // collected and written to the session.
                if (prefViewModel.ApplyChanges(SaveParamToPref))
                {
                    if (IsPreferenceDialog || SaveParamToPref) //Only save if in preference editor or save to preferences checbox is checked
                    {
                        savePreferencesIDs.Add(prefViewModel.ID);
                    }

                    // This runs in both modes, so handler values change even when the dialog was
                    // opened from preferences. A null or blank value is ignored.
                    SetSessionPrefValue(prefViewModel.BaseID, prefViewModel.Value?.PreferenceValue?.Id); //Set the value of the gui element to the suitable class member
                }
            });

            if (IsPreferenceDialog)
            {
                Context.IsSaved = true; //Flag to FittingRuleParameterDlgCommandWrapper that parameters have been saved, so the settings are to be used.
                // On this path the collected IDs are not written here. Only IsSaved reports the
                // outcome.
                await RaiseRequestClose(null); // The dialog is instructed to close itself.
                // The parent viewmodel will handle the dialogresult we return, when the dialogs close method ends.
                return;
            }
            else // In Session mode we may have to recalculate.
            {
                // The recalculation prompt appears only when a parameter reports a change. Ticking
                // only the checkboxes skips it.
                if (AreParameterValuesModified)
                {
                    _RecalculateDialogContext = new FittingRuleParameterRecalculateDialogContext
                    {
                        RecalculateOption = FittingRuleParameterRecalculateOption.TargetsAndGains
                    };

                    var dlgParams = new DialogParameters
                    {
                        { "Title", GetString(RunTimeStringIDs.RecalculateTitle) },
                        { "DialogContext", _RecalculateDialogContext }
                    };
                    // Without a dialog service the prompt is skipped and a completed None result
                    // is used. The returned result is not read.
                    var result = await (CyveZoDialogService?.ShowDialogAsync(
                                            "FittingRuleParameterRecalculateView",
                                            dlgParams, true)
                                        ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));
                    // Recalculation runs whichever way the prompt closed. Only RecalculateOption
                    // decides whether fine-tuning is reset.
                    await Recalculate(savePreferencesIDs);
                }

                // The clear must come before the default-rule ID is added below. Otherwise
                // unticking the parameter box would also drop the rule preference.
                if (!SaveParamToPref)
                {
                    savePreferencesIDs.Clear();
                }

                if (SaveRuleToPref)
                {
                    // Returns an empty string when the preference cannot be found, and then
                    // nothing is added.
                    string preferenceId = SetAsDefaultTargetRule();

                    if (!string.IsNullOrEmpty(preferenceId))
                    {
                        savePreferencesIDs.Add(preferenceId);
                    }
                }



                // Preferences are written only when an ID was collected. A plain recalculation
                // saves nothing.
                if (savePreferencesIDs.Any())
                {
                    // Runs before SavePreferences so the values copied onto parameter preferences
                    // are included in the save.
                    UpdatePreferences(savePreferencesIDs);
                    await _PreferenceService.SavePreferences();
                }

                // Closes only after recalculation and saving have been awaited, so an error in
                // either leaves the dialog open.
                await RaiseRequestClose(null); // The dialog is instructed to close itself.
            }

        }

        private Task Recalculate(List<string> savePreferencesIDs)
        {
            bool resetFinetuneAdjustments = false;

            // Any option other than Yes keeps the fine-tuning adjustments.
            if (_RecalculateDialogContext?.RecalculateOption == FittingRuleParameterRecalculateOption.TargetsAndGains)
            {
                // The undo history is cleared before targets are regenerated with the reset.
                _UndoRedoService?.Clear(); // To clear out the off stack if ResetFineTune.
                resetFinetuneAdjustments = true;
            }

            // Called before regeneration, after SetSessionPrefValue has written the new values to
            // the handler.
            _FittingRuleHandler?.UpdateNalNlParameters(); // Save parameters in session
            // The regeneration task is not awaited. Recalculate completes as soon as regeneration
            // has started.
            _FittingRuleHandler?.RegenerateTargetsAsync(
                EarSide.Both, 
                resetFinetuneAdjustments);
            // Recalculate changed parameters
            return Task.CompletedTask;
        }

        private string SetAsDefaultTargetRule()
        {
            // The pediatric flag of the current rule selects which preference stores the default
            // rule.
            string prefId = _FittingRuleHandler.TargetRule.IsPediatricRuleValue ? "PediatricTargetRule" : "TargetRule";
            // A null service or an unknown preference yields an empty ID, which OnSave ignores.
            Preference preference = _PreferenceService?.GetPreference(prefId);

            if (preference != null)
            {
                if (prefId == "PediatricTargetRule")
                {
                    var v = preference.Values.FirstOrDefault(v => v.Id == _FittingRuleHandler.TargetRule.Id);
                    if (v != null)
                    {
                        preference.EditValue = v.Id;
                    }
                    else
                    {
                        preference.EditValue = _FittingRuleHandler.TargetRule.Id;
                    }
                }
                else
                {
                    preference.EditValue = _FittingRuleHandler.TargetRule.Id;
                }
                
                // Only EditValue is set here. The change is persisted when OnSave calls
                // SavePreferences with this ID in the list.
                return prefId;
            }

            return string.Empty;
        }

        #endregion //IRequestClose

        #region Setting and Getting Session preference values

        /// <summary>
        /// Enum values are returned by name via ToString, which SetSessionPrefValue parses back.
        /// Limiting, MicPosition and Orientation are read for any rule type, and unhandled IDs
        /// return null.
        /// </summary>
        private string GetSessionPrefValue(string id)
        {
            string result = null;
            switch (id)
            {
                case "NL2Language":
                    if (Context.RuleType == FittingRuleTypes.NalNl2 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric ||
                        Context.RuleType == FittingRuleTypes.NalNl1 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric)
                    {
                        result = _FittingRuleHandler.LanguageOption.ToString();
                    }
                    break;
                case "Gender":
                    if (Context.RuleType == FittingRuleTypes.NalNl2 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric ||
                        Context.RuleType == FittingRuleTypes.NalNl1 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric)
                    {
                        result = _FittingRuleHandler.NAL_NL2ParamGender.ToString();
                    }
                    break;
                case "Depth":
                    if (Context.RuleType == FittingRuleTypes.NalNl2 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric ||
                        Context.RuleType == FittingRuleTypes.NalNl1 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric)
                    {
                        result = _FittingRuleHandler.Depth.ToString();
                    }
                    break;
                case "Limiting":
                    result = _FittingRuleHandler.Limit.ToString();
                    break;
                case "MicPosition":
                    result = _FittingRuleHandler.MicDirection.ToString();
                    break;
                case "Orientation":
                    result = _FittingRuleHandler.Orientation.ToString();
                    break;
                case "Channels":
                    if (Context.RuleType == FittingRuleTypes.NalNl2Ns)
                    {
                        result = _FittingRuleHandler.Channels.ToString();
                    }
                    break;
            }

            return result;
        }

        private void SetSessionPrefValue(string id, string value)
        {
            // A null or blank value leaves the handler unchanged. A value that fails to parse in a
            // case below is also ignored.
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }
     
            switch (id)
            {
                case "NL2Language":
                    if (Context.RuleType == FittingRuleTypes.NalNl2 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric ||
                        Context.RuleType == FittingRuleTypes.NalNl1 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric)
                    {
                        if (Enum.TryParse(value, out NAL_Language result))
                        {
                            _FittingRuleHandler.LanguageOption = result;
                        }
                    }
                    break;
                case "Gender":
                    if (Context.RuleType == FittingRuleTypes.NalNl2 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric ||
                        Context.RuleType == FittingRuleTypes.NalNl1 ||
                        Context.RuleType == FittingRuleTypes.NalPediatric)
                    {
                        if (Enum.TryParse(value, out NAL_Gender result))
                        {
                            _FittingRuleHandler.NAL_NL2ParamGender = result;
                        }
                    }
                    break;
                case "Depth":
                    // Depth is written for any rule type, although GetSessionPrefValue reads it
                    // only for NAL rules.
                    if (Enum.TryParse(value, out FittingDepth depth))
                    {
                        _FittingRuleHandler.Depth = depth;
                    }
                    break;
                case "Limiting":
                    if (Enum.TryParse(value, out Limits limit))
                    {
                        _FittingRuleHandler.Limit = limit;
                    }
                    break;
                case "MicPosition":
                    if (Enum.TryParse(value, out MicPositions micDirection))
                    {
                        _FittingRuleHandler.MicDirection = micDirection;
                    }
                    break;
                case "Orientation":
                    if (Enum.TryParse(value, out Orientations orientation))
                    {
                        _FittingRuleHandler.Orientation = orientation;
                    }
                    break;
                case "Channels":
                    if (Context.RuleType == FittingRuleTypes.NalNl2Ns)
                    {
                        // For example, "12" sets 12 channels, while "40000" exceeds the short
                        // range and leaves Channels unchanged.
                        if (short.TryParse(value, out short channels))
                        {
                            _FittingRuleHandler.Channels = channels;
                        }
                    }
                    break;

            }

        }
        #endregion //Setting and Getting Session preference values

        #region Command Related

        //Control the Activation of the SaveCommand
        private bool CanSave()
        {
            // With neither checkbox ticked and no modified parameter, Save stays disabled.
            return (SaveRuleToPref || SaveParamToPref || AreParameterValuesModified);
        }

        #endregion //Command Related

        #region Preferences Related
        
        //This method will update the Preferences
        private void UpdatePreferences(List<string> savePreferencesIDs)
        {
            // Base preferences are matched to parameter BaseIDs ignoring case. Parameter
            // preferences must match an ID exactly, with case.
            List<Preference> allPreferences = _PreferenceService.GetPreferences();
            IEnumerable<string> parameterBasePreferenceIds = PreferenceParameters.Select(pvm => pvm.BaseID);


            //Get the Base Preferences
            List<Preference> basePreferences = allPreferences.Where(p => parameterBasePreferenceIds.Any(i => p.Id.Equals(i, StringComparison.OrdinalIgnoreCase))).ToList();

            // Get parameter preferences, which are child preferences of the parameter base preferences.
            var parameterPreferenceIds = PreferenceParameters.Select(pvm => pvm.ID);
            List<Preference> parameterPreferences = allPreferences.Where(p => parameterPreferenceIds.Any(i => p.Id.Equals(i, StringComparison.Ordinal))).ToList();

            //Copy base preferences to parameter preferences. It guarantees the correct pref. structure is made, if something got wrong.
            foreach (var basePref in basePreferences)
            {
                // The first parameter preference whose ID contains the base ID, case-sensitively,
                // receives the values. Other containing IDs are left as they are.
                var parameterPreference = parameterPreferences.FirstOrDefault(p => p.Id.Contains(basePref.Id));
                if (parameterPreference != null)
                {
                    parameterPreference.Values = basePref.Values;
                }
            }
        }

        private void DiscardNullPreferences()
        {
            // Remove the parameterpreferences that have no value (i.e not used this time)
            List<Preference> allPreferences = _PreferenceService.GetPreferences();
             
            // Get parameter preferences, which are child preferences of the parameter base preferences.
            var parameterPreferenceIds = PreferenceParameters.Select(pvm => pvm.ID);
            // Matching here is by substring, so any preference whose ID contains a parameter ID is
            // a candidate.
            List<Preference> parameterPreferences = allPreferences.Where(p => parameterPreferenceIds.Any(i => p.Id.Contains(i))).ToList();
            // Only candidates whose Value is null remain, and these are removed from the service.
            parameterPreferences.RemoveAll(p => p.Value != null);
            parameterPreferences.ForEach(p => _PreferenceService.RemovePreference(p.Id));

            allPreferences = _PreferenceService.GetPreferences();
        }
        #endregion //Preferences Related

        #region IDispose
        /// <summary>
        /// Dispose is called by the parent vm (the FittingRuleParmeterDlgCommandWrapper) when the Dialog is about to
        /// close. We are then supposed to tell the Command wrapper that we have the end result, through the DialogCOntext.
        /// We are also to cleanup event _PreferenceService.PreferenceChanged
        /// </summary>
        public override void Dispose()
        {
            // Commands are disposed first so they stop evaluating CanExecute on a view model being
            // torn down.
            DiscardCommands();
            // Runs on every Dispose, whether or not Save was pressed.
            DiscardNullPreferences();
            base.Dispose();
            //tell the GC that dispose has already been called
            GC.SuppressFinalize(this);
        }

        private void DiscardCommands()
        {
            (SaveCommand as AutoCanExecuteCommandWrapper)?.Dispose();
            (CancelCommand as AutoCanExecuteCommandWrapper)?.Dispose();
        }
        #endregion //IDistpose
    }
}
