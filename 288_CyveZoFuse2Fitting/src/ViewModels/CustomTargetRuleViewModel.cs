/*
 * Lets the user create, edit, save and delete custom target rules, each an offset curve per input
 * level over the gain frequencies. Choosing a rule in UICustomRule goes through a check for
 * unsaved changes before CustomRule changes. Setting CustomRule discards any unsaved new rule and
 * resets, which picks the matching base rule and builds WorkingCopy. WorkingCopy is a separate
 * RulePrefValue whose offsets back a grid of cells, and each cell edit writes into it and marks it
 * dirty. Saving sends the working copy to the fitting-rule handler and rebuilds a clean copy. The
 * constructor builds an empty grid, and Initialize must then run once to fill the rule lists and
 * select a rule.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.CurveAdjustmentControl;
using CyveZo.Fuse2.Fitting.Support;
using CyveZo.Fuse2.Fitting.ViewModels.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Menu;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CyveZoDialogNames = CyveZo.Fuse3.Dialogs.Interfaces.DialogNames;

namespace CyveZo.Fuse2.Fitting.ViewModels
{
    public partial class CustomTargetRuleViewModel : BaseViewModel
    {
        #region Fields

        private readonly IPreferenceService _PreferenceService;
        private readonly IConfigMan _ConfigMan;
        private readonly IFittingAPISessionPropertiesHandler _FittingAPISessionHandler;
        private readonly IFittingAPIFittingRuleHandler _FittingAPIFittingRuleHandler;
        private readonly IFittingAPIGainHandler _FittingAPIGainHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IBindableFactory _BindableFactory;
        /// <summary>
        /// Holds the context handed to the new-rule dialog; ShowNewRuleDialog reads NewRuleName
        /// from it after the dialog closes, and NewRuleCreated reads it again.
        /// </summary>
        private NewCustomRuleContext _Context;
        private bool _IsSelectedCustomRuleTemp;
        private List<ICurveCell> _SelectedCells;
        /// <summary>
        /// The rule bound to the rule selector; it can briefly differ from _CustomRule until the
        /// unsaved-changes check accepts or reverts the choice.
        /// </summary>
        private RulePrefValue _UICustomRule;
        /// <summary>
        /// The committed current rule, normally an entry of TargetRules; edits never touch it
        /// directly and reach it only through CopyRule on save.
        /// </summary>
        private RulePrefValue _CustomRule;
        /// <summary>
        /// The copy that the grid edits. Cells write their values into its Offsets.
        /// </summary>
        private RulePrefValue _WorkingCopy;
        private RulePrefValue _SelectedBaseRule;
        private ObjectName _SelectedBaseRuleName;
        private ObservableCollection<ICurveCell> _CurveCells;
        private int _Columns;
        private int _Rows;
        private bool _IsSelectedCustomRuleDefaultRule;
        #endregion

        #region Properties

        /// <summary>
        /// Dirty when the working copy has unsaved edits, or when the chosen base rule's base type
        /// differs from the current rule's. With no working copy this is false, so dialogs asking
        /// about lost changes are skipped.
        /// </summary>
        private bool IsDirty => WorkingCopy != null && (WorkingCopy.IsDirty || (CustomRule != null && CustomRule.GetBaseTypeEnum() != BaseRule.GetBaseTypeEnum()));

        public bool IsSelectedCustomRuleTemp
        {
            get => _IsSelectedCustomRuleTemp;
            set => SetProperty(ref _IsSelectedCustomRuleTemp, value);
        }
        public List<ICurveCell> SelectedCells
        {
            get => _SelectedCells;
            set => SetProperty(ref _SelectedCells, value);
        }
        public ObservableCollection<RulePrefValue> BaseRules { get; private set; }
        /// <summary>
        /// Display names built from BaseRules in the same order; SelectedBaseRuleName maps back to
        /// a rule by comparing the name's StringID with the rule's Name, not by position.
        /// </summary>
        public ObservableCollection<ObjectName> BaseRulesNames { get; private set; }
        public ObservableCollection<RulePrefValue> TargetRules { get; private set; }
        public RulePrefValue UICustomRule
        {
            get => _UICustomRule;
            set
            {
                // SetProperty returns false when the same rule is chosen again, so no check runs;
                // null selections, such as while the list is being refilled, are ignored.
                if (SetProperty(ref _UICustomRule, value))
                {
                    if (value != null)
                        UpdateCustomRule().Await();
                }
            }
        }
        public RulePrefValue CustomRule
        {
            get => _CustomRule;
            set
            {
                // On a real change, the old working copy's unsaved new rule is dropped first,
                // because DiscardCurrentRuleChanges reads IsDirty from the old copy. OnResetRule
                // then builds a fresh working copy for the new rule.
                if (SetProperty(ref _CustomRule, value))
                {
                    DiscardCurrentRuleChanges();
                    OnResetRule();
                }
            }
        }

        public RulePrefValue WorkingCopy
        {
            get => _WorkingCopy;
            set
            {
                // The grid edits a new RulePrefValue built from the value, not the value itself.
                // IsDirty is carried over explicitly, so a new unsaved rule stays savable.
                if (value != null)
                {
                    _WorkingCopy = new RulePrefValue(value) { IsDirty = value.IsDirty };
                }
                else
                {
                    _WorkingCopy = null;
                }

                RaisePropertyChanged(nameof(WorkingCopy));
                RaisePropertyChanged(nameof(IsDirty));
                // Rebuilds the offset curves and the cell grid for the new copy, including when it
                // becomes null.
                OnWorkingCopyChanged();
            }
        }

        public RulePrefValue BaseRule
        {
            get => _SelectedBaseRule;
            // Not guarded by SetProperty, so assigning the same rule again still rewrites the
            // working copy's base type and marks it dirty.
            set
            {
                _SelectedBaseRule = value;

                if (value != null)
                    UpdateWorkingCopyType(value.BaseType);

                RaisePropertyChanged(nameof(BaseRule));
            }
        }
        public ObjectName SelectedBaseRuleName
        {
            get => _SelectedBaseRuleName;
            set
            {
                _SelectedBaseRuleName = value;
                // Relies on the rule's Name equalling the string ID of the display name. A null
                // value or an unmatched name leaves BaseRule null.
                BaseRule = value == null ? null : BaseRules.FirstOrDefault(r => r.Name == value.StringID.ToString());
                RaisePropertyChanged(nameof(SelectedBaseRuleName));
            }
        }
        public ObservableCollection<ICurveCell> CurveCells
        {
            get => _CurveCells;
            private set => SetProperty(ref _CurveCells, value);
        }
        public int Columns
        {
            get => _Columns;
            private set => SetProperty(ref _Columns, value);
        }
        public int Rows
        {
            get => _Rows;
            private set => SetProperty(ref _Rows, value);
        }

        public IBindableButtonViewModel<Geometries> IncrementButton { get; }
        public IBindableButtonViewModel<Geometries> DecrementButton { get; }
        public IBindableButtonViewModel<ObjectName> ResetButton { get; }

        /// <summary>
        /// Uses the longer frequency list of the two ears. Example: right has 12 entries and left
        /// has 16, so left is returned. Equal lengths give right, one null list gives the other,
        /// and both null give null.
        /// </summary>
        private short[] GainFrequencies
        {
            get
            {
                var gainFrequenciesRight = _FittingAPISessionHandler.GainFrequencies(EarSide.Right);
                var gainFrequenciesLeft = _FittingAPISessionHandler.GainFrequencies(EarSide.Left);

                if (gainFrequenciesRight != null)
                {
                    if (gainFrequenciesLeft != null)
                    {
                        if (gainFrequenciesRight.Length < gainFrequenciesLeft.Length)
                        {
                            return gainFrequenciesLeft;
                        }
                        else
                        {
                            return gainFrequenciesRight;
                        }
                    }
                    else
                    {
                        return gainFrequenciesRight;
                    }
                }
                else
                {
                    return gainFrequenciesLeft;
                }
            }
        }
        public bool IsSelectedCustomRuleDefaultRule
        {
            get => _IsSelectedCustomRuleDefaultRule;
            set => SetProperty(ref _IsSelectedCustomRuleDefaultRule, value);
        }

        #region Commands

        /// <summary>
        /// The parameter is the step added to each selected cell: +1 from IncrementButton and -1
        /// from DecrementButton.
        /// </summary>
        public DelegateCommand<int?> UpdateOffsetsCommand { get; set; }


        public ICommand ResetRuleCommand { get; set; }

        public ICommand CreateNewRuleCommand { get; set; }

        public ICommand SaveRuleCommand { get; set; }

        public DelegateCommand DeleteRuleCommand { get; set; }

        public ICommand CellsSelectionCommand { get; private set; }

        public ICommand CloseCommand { get; set; }
        #endregion

        #endregion Properties

        #region Constructor
        /// <summary>
        /// Creates the buttons and registers RunTimeStringIDs. It builds a grid with no working
        /// copy, so the view has cells before Initialize loads any rule. Commands are created here
        /// because InitializeButtons, run later from Initialize, binds them to the buttons.
        /// </summary>
        public CustomTargetRuleViewModel(ICyveZoDialogService cyvezoDialogService, IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPIFittingRuleHandler fittingRuleHandler, IFittingAPIGainHandler fittingAPIGainHandler, IEventAggregator eventAggregator, IConfigMan configMan, IPreferenceService preferenceService, IBindableFactory bindableFactory)
            : base(configMan?.StrServiceManager, cyvezoDialogService)
        {
            _PreferenceService = preferenceService;
            _FittingAPISessionHandler = sessionProperties;
            _FittingAPIFittingRuleHandler = fittingRuleHandler;
            _FittingAPIGainHandler = fittingAPIGainHandler;
            _EventAggregator = eventAggregator;
            _ConfigMan = configMan;
            _BindableFactory = bindableFactory;

            IncrementButton = _BindableFactory.CreateBindableButtonViewModel<Geometries>();
            DecrementButton = _BindableFactory.CreateBindableButtonViewModel<Geometries>();
            ResetButton = _BindableFactory.CreateBindableButtonViewModel<ObjectName>();

            AddStrings(typeof(RunTimeStringIDs));

            BaseRulesNames = new ObservableCollection<ObjectName>();
            BaseRules = new ObservableCollection<RulePrefValue>();
            TargetRules = new ObservableCollection<RulePrefValue>();
            InitializeCurveCells();
            InitializeCommands();
        }
        #endregion Constructor

        #region Initializations

        /// <summary>
        /// Runs its body only once. Base rules must be loaded before a target rule is selected,
        /// because selection reaches SetBaseRule, which looks up both base lists.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                IsInitialized = true;

                InitializeButtons();
                InitializeRules();
            }
        }

        /// <summary>
        /// Starts the new-rule flow when no custom rules exist; cancelling that dialog with no
        /// rules closes this view.
        /// </summary>
        public async Task CheckAndShowIfNewRuleDialogIsNeeded()
        {
            if (!TargetRules.Any())
                await OnNewRule();
        }

        /// <summary>
        /// The command parameters 1 and -1 reach OnUpdateOffsets as the step applied to the
        /// selected cells.
        /// </summary>
        private void InitializeButtons()
        {
            IncrementButton.Content = Geometries.ArrowUp;
            IncrementButton.DisplayContent = IncrementButton.Content;
            IncrementButton.Command = UpdateOffsetsCommand;
            IncrementButton.CommandParameter = 1;
            IncrementButton.AutomationId = TargetRuleAutomationIds.UpArrowUpdateOffsetsAction;

            DecrementButton.Content = Geometries.ArrowDown;
            DecrementButton.DisplayContent = DecrementButton.Content;
            DecrementButton.Command = UpdateOffsetsCommand;
            DecrementButton.CommandParameter = -1;
            DecrementButton.AutomationId = TargetRuleAutomationIds.DownArrowUpdateOffsetsAction;

            ResetButton.Content = GetString(RunTimeStringIDs.Reset);
            ResetButton.DisplayContent = ResetButton.Content;
            ResetButton.Command = ResetRuleCommand;
            ResetButton.AutomationId = TargetRuleAutomationIds.ResetRuleAction;
        }

        private void InitializeRules()
        {
            BaseRules.Clear();
            BaseRules.AddRange(_FittingAPIFittingRuleHandler.GetCustomBaseFittingRules());
            BaseRulesNames.Clear();
            // Display names come from StringService for each rule's Name; SetBaseRule later finds
            // them again by StringID text.
            BaseRulesNames.AddRange(BaseRules.Select(r=> StringService.GetString(r.Name)));
            RefreshTargetRules();

            // With no rules this assigns null over null, so SetProperty reports no change and no
            // reset runs.
            CustomRule = TargetRules.FirstOrDefault();
        }

        private void InitializeCommands()
        {
            UpdateOffsetsCommand = new DelegateCommand<int?>(OnUpdateOffsets);
            ResetRuleCommand = new DelegateCommand(OnResetRule);
            CreateNewRuleCommand = new DelegateCommand(() => OnNewRule().Await());
            // Save is wrapped in AutoCanExecuteCommandWrapper, which DiscardCommands disposes.
            // Delete's CanExecute is refreshed by hand in OnResetRule.
            SaveRuleCommand = new AutoCanExecuteCommandWrapper(new DelegateCommand(() => OnSaveRule().Await(), CanSaveRule));
            DeleteRuleCommand = new DelegateCommand(() => OnDeleteRule().Await(), CanDeleteRule);
            CellsSelectionCommand = new DelegateCommand(OnCellSelectionChanged);
            CloseCommand = new DelegateCommand(() => OnClose());
        }

        /// <summary>
        /// Makes the same check as CheckAndShowIfNewRuleDialogIsNeeded.
        /// </summary>
        private async Task OnCreateCustomTargetRuleShown()
        {
            if (!TargetRules.Any())
            {
                await OnNewRule();
            }
        }
        #endregion Initializations

        #region Rule Commands

        private bool CanDeleteRule()
        {
            // Needs a working copy and the handler's approval for its Id.
            return WorkingCopy != null && _FittingAPIFittingRuleHandler.CanDeleteCustomFittingRule(WorkingCopy.Id);
        }

        /// <summary>
        /// Rules that are the session default or the pediatric default only get an information
        /// dialog. Any other rule gets a Yes/No confirmation whose Yes action is DeleteRule, so
        /// nothing is deleted unless Yes is chosen.
        /// </summary>
        private async Task OnDeleteRule()
        {
            if (!CanDeleteRule())
            {
                return;
            }

            if (IsDefaultRule(WorkingCopy))
            {
                IMessageViewParameter messageViewParameter = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.CantDeleteDefaultRule),
                    Thumbnail = ProgressStates.Attention,
                    PositiveLabel = GetString(RunTimeStringIDs.OK)
                };
                IDialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.CustomRuleCaption) },
                    { "MessageViewParameter", messageViewParameter }
                };

                await (CyveZoDialogService?.ShowDialogAsync(CyveZoDialogNames.MessageView, dialogParameters)
                ?? Task.CompletedTask);

            }
            else
            {
                IMessageViewParameter messageViewParameter = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.DeleteTargetRuleConfirmation),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = GetString(RunTimeStringIDs.Yes),
                    PositiveAction = DeleteRule,
                    NegativeLabel = GetString(RunTimeStringIDs.No)
                };
                IDialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.CustomRuleCaption) },
                    { "MessageViewParameter", messageViewParameter }
                };

                await (CyveZoDialogService?.ShowDialogAsync(CyveZoDialogNames.MessageView, dialogParameters)
                       ?? Task.CompletedTask);
            }
        }

        private async Task DeleteRule()
        {
            // Checked again because the rule may have changed while the confirmation dialog was
            // open.
            if (CanDeleteRule())
            {
                _FittingAPIFittingRuleHandler.DeleteCustomFittingRule(WorkingCopy.Id);
                _EventAggregator?.GetEvent<DeleteFittingRuleEvent>().Publish(WorkingCopy.Id);
                _EventAggregator?.GetEvent<CustomTargetRuleDeleteEvent>().Publish(null);
                // Clears the current-rule backing fields and reloads the list. Assigning the first
                // rule afterwards always counts as a change and rebuilds the working copy. An
                // empty list leads straight into creating a new rule.
                RefreshTargetRules();

                if (TargetRules.Any())
                {
                    CustomRule = TargetRules.FirstOrDefault();
                }
                else
                {
                    await OnNewRule();
                }
            }
        }

        private bool CanSaveRule()
        {
            // A rule with no Id is savable even when clean; otherwise only unsaved edits or a
            // changed base type enable Save.
            return IsNewRule() || IsDirty;
        }

        private async Task OnSaveRule()
        {
            if (IsDirty && WorkingCopy != null)
            {
                // Attempts to resolve the base rule from the current rule or the default before
                // its type is read below.
                if (BaseRule == null)
                {
                    SetBaseRule();
                }

                RulePrefValue customFittingRule;
                // New rules are created by the handler from the name, base type and offsets.
                // Existing rules are looked up in TargetRules by Id, and a missing match ends the
                // save silently.
                if (IsNewRule())
                {
                    customFittingRule = await (_FittingAPIFittingRuleHandler?.AddNewCustomFittingRuleAsync(
                        WorkingCopy.NameId.DefaultValue, BaseRule.GetBaseTypeEnum(),
                        WorkingCopy.Offsets));
                }
                else
                {
                    customFittingRule =
                        TargetRules?.FirstOrDefault(r => r?.Id == WorkingCopy.Id);
                }

                if (customFittingRule == null)
                {
                    return;
                }

                CurveCollectionHelpers.ApplyExtendedBandWidth(WorkingCopy.Offsets);
                if (!IsNewRule())
                {
                    await (_FittingAPIFittingRuleHandler?.UpdateCustomFittingRuleAsync(customFittingRule.Id,
                        WorkingCopy.Offsets, WorkingCopy.GetBaseTypeEnum()) ?? Task.CompletedTask);
                }

                // For a new rule the list is reloaded and the handler's returned rule becomes
                // current; RefreshTargetRules nulled the backing fields, so this assignment
                // triggers a full reset. Existing rules get the edited fields copied back instead.
                if (IsNewRule())
                {
                    RefreshTargetRules();
                    CustomRule = customFittingRule;
                    _EventAggregator?.GetEvent<NewFittingRuleEvent>().Publish(customFittingRule);
                    _EventAggregator?.GetEvent<CustomTargetRuleAddedEvent>().Publish(EventArgs.Empty);
                }
                else
                {
                    CopyRule(WorkingCopy, CustomRule);
                }

                // WorkingCopy is rebuilt from the saved rule with the dirty flag cleared, so Save
                // disables and the grid shows the stored values.
                CustomRule.IsDirty = false;
                WorkingCopy = CustomRule;

                IMessageViewParameter messageViewParameter = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.TargetRuleSaved),
                    Thumbnail = ProgressStates.Good,
                    PositiveLabel = GetString(RunTimeStringIDs.OK),
                };
                IDialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.CustomRuleCaption) },
                    { "MessageViewParameter", messageViewParameter }
                };

                await (CyveZoDialogService?.ShowDialogAsync(CyveZoDialogNames.MessageView, dialogParameters)
                       ?? Task.CompletedTask);

            }
        }

        /// <summary>
        /// Copies each edited field back onto the rule held in TargetRules.
        /// </summary>
        private void CopyRule(RulePrefValue source, RulePrefValue target)
        {
            target.NameId = source.NameId;
            target.BaseOffset = source.BaseOffset;
            target.Offsets = source.Offsets;
            target.IsDirty = source.IsDirty;
            if (target.Id != source.Id)
            {
                target.Id = source.Id;
            }

            target.Type = source.Type;
            target.BaseType = source.BaseType;
        }

        private bool IsNewRule()
        {
            // A missing or empty Id marks a rule that exists only in memory. A null working copy
            // also counts as new.
            return string.IsNullOrEmpty(WorkingCopy?.Id);
        }

        /// <summary>
        /// With unsaved edits, the dialog opens only when Yes is chosen on the lost-changes
        /// warning; No keeps the current rule as it is.
        /// </summary>
        private async Task OnNewRule()
        {
            if (IsDirty)
            {
                IMessageViewParameter messageViewParameter = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.LostChangesConfirmation),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = GetString(RunTimeStringIDs.Yes),
                    NegativeLabel = GetString(RunTimeStringIDs.No),
                    PositiveAction = ShowNewRuleDialog,
                };
                IDialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.CustomRuleCaption) },
                    { "MessageViewParameter", messageViewParameter }
                };

                await (CyveZoDialogService?.ShowDialogAsync(CyveZoDialogNames.MessageView, dialogParameters)
                       ?? Task.CompletedTask);
            }
            else
            {
                await ShowNewRuleDialog();
            }
        }

        private async Task ShowNewRuleDialog()
        {
            // Passes the existing rules to the dialog. The dialog returns the chosen name in the
            // same context object.
            _Context = new NewCustomRuleContext
            {
                ExistingRules = TargetRules
            };

            IDialogParameters dialogParameters = new DialogParameters
            {
                { "Title", GetString(RunTimeStringIDs.NewRule) },
                { "DialogContext", _Context }
            };

            await (CyveZoDialogService?.ShowDialogAsync(nameof(Views.NewCustomRuleView), dialogParameters)
                   ?? Task.CompletedTask);

            // An empty name means the dialog was cancelled. With no rules there is nothing to
            // edit, so this view asks to close; otherwise the current rule stays.
            if (string.IsNullOrEmpty(_Context.NewRuleName))
            {
                if (!TargetRules.Any())
                {
                    await RaiseRequestClose(null);
                    return;
                }
            }
            else
            {
                NewRuleCreated();
            }
        }

        /// <summary>
        /// A dirty rule with no Id was only added to TargetRules by NewRuleCreated, so it is
        /// removed by name. The backing fields are cleared directly, without the setters, so
        /// UpdateCustomRule and OnResetRule are not triggered from inside this cleanup.
        /// </summary>
        private void DiscardCurrentRuleChanges()
        {
            // Not saved, remove it
            if (IsDirty && WorkingCopy != null && string.IsNullOrWhiteSpace(WorkingCopy.Id))
            {
                var fittingRule = TargetRules.FirstOrDefault(r => r.Name.Equals(WorkingCopy.Name));
                if (fittingRule != null)
                {
                    if (UICustomRule != null && UICustomRule.Name.Equals(fittingRule.Name))
                    {
                        _UICustomRule = null;
                    }

                    if (CustomRule != null && CustomRule.Name.Equals(fittingRule.Name))
                    {
                        _CustomRule = null;
                    }

                    TargetRules.Remove(fittingRule);
                }
            }

            // Setting null also rebuilds an empty grid and clears the default-rule flag through
            // OnWorkingCopyChanged.
            WorkingCopy = null;
        }

        private void NewRuleCreated()
        {
            // Removes any earlier unsaved new rule first, so at most one unsaved rule sits in the
            // list.
            DiscardCurrentRuleChanges();

            // Starts from the default rule's base type, with IsDirty set so Save is enabled before
            // any edit. The trimmed name from the dialog becomes the rule's name.
            var fittingRule = new RulePrefValue
            {
                Offsets = new CurveCollection(),
                NameId = new NameID { Id = "-1", DefaultValue = _Context.NewRuleName.Trim() },
                BaseType = GetDefaultRuleType(),
                IsDirty = true
            };
            // Fills every input-level curve with 0 at each gain frequency before the rule is
            // listed and selected.
            InitializeOffsetCurves(fittingRule);
            TargetRules.Add(fittingRule);
            CustomRule = fittingRule;
        }

        private Task OnClose()
        {
            // When there are no unsaved edits, or Yes is chosen, unsaved new rules are dropped
            // before the close request; No or closing the warning keeps the view open.
            return CheckIsDirtyAndPerformAction(async () =>
            {
                DiscardCurrentRuleChanges();
                await RaiseRequestClose(null);
            });
        }

        private void OnResetRule()
        {
            // Runs before WorkingCopy is set. Any base-type change this makes to the old copy is
            // thrown away when the copy is rebuilt from CustomRule below.
            SetBaseRule();
            // CompareRules then finds both rules equal, so UpdateCustomRule does nothing and no
            // dialog appears.
            UICustomRule = CustomRule;
            WorkingCopy = CustomRule;
            ClearGainGridSelection();
            DeleteRuleCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Looks up the base rule with the same BaseType as the current rule, or as the session
        /// default when there is none. It sets the display name, whose setter sets BaseRule.
        /// </summary>
        private void SetBaseRule()
        {
            if (CustomRule == null)
            {
                string baseRuleName = BaseRules
                    .FirstOrDefault(r => r.BaseType == GetDefaultRuleType())?.Name;
                SelectedBaseRuleName = BaseRulesNames.FirstOrDefault(r => r.StringID.ToString() == baseRuleName);
            }
            else
            {
                string baseRuleName = BaseRules
                    .FirstOrDefault(r => r.BaseType == CustomRule.BaseType)?.Name;
                SelectedBaseRuleName =
                    BaseRulesNames.FirstOrDefault(r => r.StringID.ToString() == baseRuleName);
                // When the current rule's base type matches no base rule, the default rule's base
                // type is used, but only if that default is itself custom; otherwise BaseRule
                // stays null.
                if (BaseRule == null)
                {
                    var defaultRule = GetDefaultRule();
                    if (defaultRule != null && defaultRule.IsCustom)
                    {
                        baseRuleName = BaseRules
                            .FirstOrDefault(r => r.BaseType == defaultRule.BaseType)?.Name;
                        SelectedBaseRuleName =
                            BaseRulesNames.FirstOrDefault(r => r.StringID.ToString() == baseRuleName);
                    }
                }
            }
        }


        /// <summary>
        /// Returns null when no default rule is found. Any failure is rethrown as a plain Exception
        /// carrying this method's prefix and the original message.
        /// </summary>
        private string GetDefaultRuleType(bool usePediatric = false)
        {
            try
            {
                var defaultRule = GetDefaultRule(usePediatric);
                return defaultRule?.BaseType;
            }
            catch (Exception e)
            {
                throw new Exception("CustomTargetRuleViewModel GetDefaultRuleType Error: " + e.Message);
            }
        }

        private RulePrefValue GetDefaultRule(bool usePediatric = false)
        {
            try
            {
                Preference defaultFittingRule = null;
                // The pediatric default comes from the stored "PediatricTargetRule" preference;
                // the regular default comes from the session.
                if (usePediatric)
                {
                    defaultFittingRule = _PreferenceService.GetPreference("PediatricTargetRule");
                }
                else
                {
                    defaultFittingRule = _FittingAPISessionHandler.GetTargetRulePreference();
                }
                var defaultRule = defaultFittingRule?.GetPreferenceValue() as RulePrefValue;
                if (defaultFittingRule != null)
                {
                    // When the stored Value names no entry of Values, the preference's Value is
                    // set to the first entry's Id.
                    if (defaultFittingRule?.Values != null && 
                        !defaultFittingRule.Values.Any(value => value.Id == defaultFittingRule.Value))
                    {
                        defaultFittingRule.Value = defaultFittingRule.Values[0].Id;
                    }
                }
                return defaultRule;
            }
            catch (Exception e)
            {
                throw new Exception("CustomTargetRuleViewModel GetDefaultRule Error: " + e.Message);
            }
        }

        private void ClearGainGridSelection()
        {
            CurveCells?.ToList().ForEach((x) => { x.IsSelected = false; });
            // After clearing every cell, this yields an empty selection, so the arrow buttons
            // change nothing until cells are selected again.
            SelectedCells = CurveCells.Where(x => x.IsSelected && !x.IsHeader).ToList();
        }

        private void OnUpdateOffsets(int? value)
        {
            if (value != null)
            {
                ModifyCurves((int)value);
            }
        }

        /// <summary>
        /// Adds the step to each selected cell and clamps the result to the range -20 to 20.
        /// Example: 19 + 1 reaches 20 and stays 20; -19 - 1 becomes -20; 5 + 1 becomes 6. Setting
        /// Content raises PropertyChanged, and OnCellContentChanged then writes the value into the
        /// working copy.
        /// </summary>
        private void ModifyCurves(double amount)
        {
            {
                SelectedCells?.ForEach((cell) =>
                {
                    var cellValue = double.Parse(cell.Content.ToString());
                    if (cellValue + amount >= 20) // max gain
                    {
                        cellValue = 20;
                    }
                    else if (cellValue + amount <= -20) //min gain
                    {
                        cellValue = -20;
                    }
                    else //regular case
                    {
                        cellValue += amount;
                    }

                    cell.Content = cellValue;
                });
            }
        }

        private void OnCellSelectionChanged()
        {
            // Header cells are never part of the selection, even when selected in the grid.
            SelectedCells = CurveCells.Where(x => x.IsSelected && !x.IsHeader).ToList();
        }

        /// <summary>
        /// Replaces the whole cell collection each time the working copy changes. The cells are
        /// filled from the working copy's offsets, or from an empty collection when there is no
        /// copy.
        /// </summary>
        private void InitializeCurveCells()
        {
            CurveCells = new ObservableCollection<ICurveCell>();
            var curveCollection = WorkingCopy?.Offsets ?? new CurveCollection();

            var gridProperties = GenerateGainGridProperties();

            Rows = gridProperties.RowsCount;
            Columns = gridProperties.ColumnsCount;

            new CellsCreator().GenerateCurveCells(CurveCells, gridProperties, curveCollection);
            SelectedCells = CurveCells.Where(x => x.IsSelected && !x.IsHeader).ToList();

            // Subscribing after GenerateCurveCells means filling in the cell contents does not
            // mark the working copy dirty; only later edits do.
            ListenToCurveCellChanges();
        }

        private void ListenToCurveCellChanges()
        {
            // Unsubscribes first, so calling this again on the same cells never attaches a second
            // handler.
            StopListeningToCurveCellChanges();

            CurveCells?.Where(x => !x.IsHeader)
                      .ToList()
                      .ForEach((x) => (x as BindableBase).PropertyChanged += OnCellContentChanged);
        }

        private void StopListeningToCurveCellChanges()
        {
            CurveCells?.Where(x => !x.IsHeader)
                      .ToList()
                      .ForEach((x) => (x as BindableBase).PropertyChanged -= OnCellContentChanged);
        }

        private void OnCellContentChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Content changes on CellViewModel cells matter; selection and other property
            // changes are ignored here.
            if (e.PropertyName.Equals(nameof(CellViewModel.Content), StringComparison.Ordinal) &&
                sender is CellViewModel cell)
            {
                IncludeCellContentInCurvePoints(cell);
            }
        }

        /// <summary>
        /// Writes the cell's value into the working copy's curve for the cell's input level.
        /// Example: a Medium-row cell at frequency 1000 with content "6" replaces that curve's
        /// point at 1000 with value 6, or appends it if absent. Blank cells are skipped.
        /// </summary>
        private void IncludeCellContentInCurvePoints(CellViewModel cell)
        {
            if (cell != null && !string.IsNullOrWhiteSpace(cell.Content.ToString()))
            {
                var points = GetCurvePointsForCell(cell, WorkingCopy);
                var index = points?.ToList().FindIndex(p => p.Frequency.Equals(cell.Frequency)) ?? -1;

                // Check if the cell index exists in the rule
                if (index >= 0)
                {
                    // Update the current point to the cell content
                    points[index] = new AudiogramPoint(cell.Frequency, short.Parse(cell.Content.ToString()));
                }
                else
                {
                    // Adding if there wasn't one            
                    points?.Add(new AudiogramPoint(cell.Frequency, short.Parse(cell.Content.ToString())));
                }

                if (WorkingCopy != null)
                {
                    WorkingCopy.IsDirty = true;
                }
            }
        }

        private ObservableCollection<IPoint> GetCurvePointsForCell(CellViewModel cell, RulePrefValue rule)
        {

            // Finds the curve by input level; a missing curve or one that is not an ICurve gives
            // null.
            return (WorkingCopy?.Offsets.FirstOrDefault(c => c.SoundInputLevel == cell.InputLevel) as ICurve)?.CurvePoints;
        }

        /// <summary>
        /// Four rows: the None level, labelled All, then Soft, Medium and Loud. RowTitles is listed
        /// in the same order as InputLevels. Columns come from GainFrequencies.
        /// </summary>
        private GridProperties GenerateGainGridProperties()
        {
            var gridproperties = new GridProperties
            {
                Frequencies = GainFrequencies.ToList(),
                InputLevels = new List<InputLevel>()
                {
                    InputLevel.None,
                    InputLevel.Soft,
                    InputLevel.Medium,
                    InputLevel.Loud
                },
                RowTitles = new List<string>()
                {
                    GetPhysicalString(RunTimeStringIDs.All),
                    GetPhysicalString(RunTimeStringIDs.Soft),
                    GetPhysicalString(RunTimeStringIDs.Medium),
                    GetPhysicalString(RunTimeStringIDs.Loud)
                }
            };

            return gridproperties;
        }

        /// <summary>
        /// Without unsaved edits okAction runs at once. Otherwise a warning shows: Yes runs
        /// okAction, No runs cancelAction, and closing the dialog also runs cancelAction.
        /// </summary>
        private async Task CheckIsDirtyAndPerformAction(Func<Task> okAction, Func<Task> cancelAction = null)
        {
            if (IsDirty)
            {
                IMessageViewParameter messageViewParameter = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.LostChangesConfirmation),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = GetString(RunTimeStringIDs.Yes),
                    NegativeLabel = GetString(RunTimeStringIDs.No),
                    PositiveAction = okAction,
                    NegativeAction = cancelAction,
                    IsNegativeActionTriggeredOnCloseAction = true
                };
                IDialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.CustomRuleCaption) },
                    { "MessageViewParameter", messageViewParameter }
                };

                await (CyveZoDialogService?.ShowDialogAsync(CyveZoDialogNames.MessageView, dialogParameters)
                       ?? Task.CompletedTask);
            }
            else
            {
                await (okAction?.Invoke() ?? Task.CompletedTask);
            }
        }

        /// <summary>
        /// Rules match by ordinal comparison of NameId.DefaultValue, so "Rule A" and "rule a"
        /// differ. Two nulls match; one null never matches.
        /// </summary>
        private bool CompareRules(RulePrefValue rule1, RulePrefValue rule2)
        {
            var ruleNameCompareResult = false;
            if (rule1 != null && rule2 != null)
            {
                ruleNameCompareResult = rule1.NameId.DefaultValue.Equals(rule2.NameId.DefaultValue, StringComparison.Ordinal);
            }
            else
            {
                ruleNameCompareResult = rule1 == null && rule2 == null;
            }
            return ruleNameCompareResult;
        }

        /// <summary>
        /// Runs when a different rule is chosen in the selector. On Yes, or with no unsaved edits,
        /// it becomes the current rule. On No, or when the warning is closed, the selector is set
        /// back to the current rule.
        /// </summary>
        private async Task UpdateCustomRule()
        {
            if (!CompareRules(CustomRule, UICustomRule))
            {
                await CheckIsDirtyAndPerformAction(() =>
                {
                    CustomRule = UICustomRule;
                    return Task.CompletedTask;
                }, async () =>
                {
                    // Posting the revert with BeginInvoke at DataBind priority lets the selector's
                    // pending change finish before the old rule is set back.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UICustomRule = CustomRule;
                    }), DispatcherPriority.DataBind);
                });
            }
        }

        private void RefreshTargetRules()
        {
            // Backing fields are cleared directly, without notifications, so the next CustomRule
            // assignment always counts as a change even for the same rule instance.
            _CustomRule = null;
            _UICustomRule = null;
            _WorkingCopy = null;
            TargetRules.Clear();
            // The list is sorted by each rule's default name.
            TargetRules.AddRange(_FittingAPIFittingRuleHandler.GetCustomFittingRules()
                                                              .OrderBy(x => x.NameId.DefaultValue));
        }

        /// <summary>
        /// Gives the rule an offset curve (0 dB at each gain frequency) for each input level of the
        /// grid that it lacks, so every row of the grid has a curve its cells show and edit.
        /// </summary>
        private void InitializeOffsetCurves(RulePrefValue rule)
        {
            var offsets = rule.Offsets ?? new CurveCollection();
            // The None row has no curve of its own, so only Soft, Medium and Loud curves are
            // created.
            foreach (var inputLevel in GenerateGainGridProperties().InputLevels.Where(l => l != InputLevel.None))
            {
                var curve = offsets.FirstOrDefault(c => c.SoundInputLevel == inputLevel);
                if (curve == null)
                {
                    curve = new DomainCurve { SoundInputLevel = inputLevel };
                    offsets.Add(curve);
                }
                // A NaN value marks a frequency with no point yet. Only those get 0, so existing
                // offsets are kept.
                foreach (var frequency in GainFrequencies.Where(f => double.IsNaN(curve[f])))
                {
                    curve[frequency] = 0;
                }
            }
            rule.Offsets = offsets;
        }

        private void UpdateGridCurves()
        {
            if (WorkingCopy == null)
            {
                return;
            }

            InitializeOffsetCurves(WorkingCopy);
        }

        private void OnWorkingCopyChanged()
        {
            // Curves are completed before the cells are built from them.
            UpdateGridCurves();
            InitializeCurveCells();
            IsSelectedCustomRuleDefaultRule = IsDefaultRule(WorkingCopy);
        }

        /// <summary>
        /// Changing the base type counts as an unsaved edit. The grid is rebuilt and its selection
        /// lost, but the offsets stay.
        /// </summary>
        private void UpdateWorkingCopyType(string fittingRuleType)
        {
            if (WorkingCopy != null)
            {
                WorkingCopy.BaseType = fittingRuleType;
                WorkingCopy.IsDirty = true;
                OnWorkingCopyChanged();
                RaisePropertyChanged(nameof(WorkingCopy));
                RaisePropertyChanged(nameof(IsDirty));
            }
        }

        private void DiscardCommands()
        {
            // Only the save command is wrapped, so it is the only one disposed.
            if (SaveRuleCommand is AutoCanExecuteCommandWrapper autoCanExecuteCommand)
            {
                autoCanExecuteCommand.Dispose();
            }
        }
        /// <summary>
        /// A rule counts as default when its Id equals the session default's or the pediatric
        /// default's Id. A null rule or a null Id gives false. The result blocks deletion and sets
        /// IsSelectedCustomRuleDefaultRule.
        /// </summary>
        private bool IsDefaultRule(RulePrefValue fittingRule)
        {
            bool isDefaultRule = false;
            if (fittingRule != null)
            {
                var defaultFittingRuleId = GetDefaultRule()?.Id;
                var pediatricFittingRuleId = GetDefaultRule(true)?.Id;
                if (fittingRule?.Id?.Equals(defaultFittingRuleId, StringComparison.InvariantCulture) == true ||
                    fittingRule?.Id?.Equals(pediatricFittingRuleId, StringComparison.InvariantCulture) == true)
                {
                    isDefaultRule = true;
                }
            }
            return isDefaultRule;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Removes an unsaved new rule, detaches the cell handlers and disposes the save command
        /// wrapper before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            DiscardCurrentRuleChanges();
            StopListeningToCurveCellChanges();
            DiscardCommands();
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// String IDs registered with AddStrings in the constructor and resolved through GetString
        /// or GetPhysicalString.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string New = "3001";
            public const string All = "3002";
            public const string Name = "3003";
            public const string BaseRule = "3004";
            public const string NewTargetRuleDescription = "3005";
            public const string LostChangesConfirmation = "3006";
            public const string DeleteTargetRuleConfirmation = "3007";
            public const string CustomRuleCaption = "9813";
            public const string Delete = "3000";
            public const string Reset = "2891";
            public const string Save = "2184";
            public const string TargetRuleSaved = "6249";
            public const string NewRule = "3377";
            public const string OK = "2197";
            public const string Cancel = "2190";
            public const string Yes = "843";
            public const string No = "841";
            public const string Close = "2874";
            public const string Update = "6733";
            public const string CantDeleteDefaultRule = "9832";
            public const string Soft = "246";
            public const string Medium = "247";
            public const string Loud = "248";
        }
    }
}
