/*
 * Backs a WPF dialog for creating, editing, resetting, saving and deleting custom fitting rules.
 * CustomRule, a dependency property, holds the rule chosen in the dialog, while edits go to
 * WorkingCopy, a clone, until Save copies them back and writes the user preferences. Every
 * assignment to WorkingCopy re-derives the edit mode (Add when the source rule is dirty, Edit
 * otherwise) and redraws the EditableGainGridControl, which becomes reachable only once its Loaded
 * event hands it over. Commands bound in the view route UI events into the Execute methods. Those
 * that switch away from a rule or close first ask ContinueIfDirty and then call CancelAdd, so an
 * unsaved added rule is removed before anything else changes.
 */
namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.CustomControls;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;
    using CyveZo.Fuse.UI.FittingControls.Views;
    using CyveZo.Fuse.UI.Support;

    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.DeviceManager.UI.ViewModels;
    using CyveZo.Fuse.DomainSupport;

    public partial class CustomRuleViewModel
        : BaseViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Rule currently chosen in the dialog; it receives edits only when Save copies WorkingCopy
        /// into it with CopyRule.
        /// </summary>
        public static DependencyProperty CustomRuleProperty = DependencyProperty.Register("CustomRule", typeof(RulePreferenceValue), typeof(CustomRuleViewModel));
        /// <summary>
        /// Defaults to true; deleting the last custom rule turns it off, and a completed new-rule
        /// dialog turns it back on.
        /// </summary>
        public static DependencyProperty IsEnabledControlsProperty = DependencyProperty.Register("IsEnabledControls", typeof(bool), typeof(CustomRuleViewModel), new PropertyMetadata(true));      
        /// <summary>
        /// Owner for the message boxes and the new-rule dialog, and the window whose opacity is
        /// reset when that dialog loads.
        /// </summary>
        private readonly CustomRuleWin _ParentWin;
        private readonly ISession _Session;
        private readonly IStringServiceManager _StrService;
        /// <summary>
        /// Backs both CanRuleDeleted and the DeleteRuleCommand predicate; it is set false whenever
        /// the shown rule is the session's target rule.
        /// </summary>
        private bool _CanRuleDeleted;
        /// <summary>
        /// Null until the grid's Loaded event arrives through GainGridLoadedCommand; every grid
        /// call checks for that first.
        /// </summary>
        private EditableGainGridControl _GainGrid;
        /// <summary>
        /// Edited clone of CustomRule, written through the WorkingCopy setter except in
        /// UpdateGridCurves, which stores a blank rule here directly.
        /// </summary>
        private RulePreferenceValue _WorkingCopy;       
        /// <summary>
        /// Set only by the WorkingCopy setter; CancelAdd reads it to decide whether the working
        /// rule is an unsaved addition to remove.
        /// </summary>
        private CustomRuleViewModel.Modes _Mode = CustomRuleViewModel.Modes.Add;

        #region Public Members

        /// <summary>
        /// Raised through NotifyChange, which this class calls only for BaseRule; the dependency
        /// properties notify bindings on their own.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged; 

        public DelegateCommand NewRuleCommand { get; private set; }

        public DelegateCommand CloseDialogCommand { get; private set; }

        public DelegateCommand DeleteRuleCommand { get; private set; }
        public DelegateCommand ResetRuleCommand { get; private set; }
        public DelegateCommand SaveRuleCommand { get; private set; }
        public DelegateCommand<string> AdjustGainsCommand { get; private set; }
        public DelegateCommand<RoutedEventArgs> GainGridLoadedCommand { get; private set; }
        public DelegateCommand<SelectionChangedEventArgs> BaseTypeSelectionChangeCommand { get; private set; }
        public DelegateCommand<SelectionChangedEventArgs> CustomRuleSelectionChangeCommand { get; private set; }
        public DelegateCommand<DataTransferEventArgs> CustomRuleSourceUpdatedCommand { get; private set; }

        public RulePreferenceValue CustomRule
        {
            get
            {
                return this.GetValue(CustomRuleProperty) as RulePreferenceValue;
            }

            set
            {
                this.SetValue(CustomRuleProperty, value);
            }
        }

        public bool IsEnabledControls
        {
            get
            {
                return (bool)GetValue(IsEnabledControlsProperty);
            }

            set
            {
                SetValue(IsEnabledControlsProperty, value);
            }
        }

        /// <summary>
        /// Setting stores a clone rather than the value itself, so edits go to a separate object
        /// until Save. The clone keeps the source's IsDirty, and that flag picks the mode: a clean
        /// rule is being edited, while a dirty one is treated as a new rule not yet saved. Null
        /// leaves the mode unchanged. In every case the grid is redrawn, and a null value is
        /// replaced by a blank rule in UpdateGridCurves, so the getter is null only before the
        /// first assignment.
        /// </summary>
        public RulePreferenceValue WorkingCopy
        {
            get
            {
                return _WorkingCopy;
            }

            set
            {
                if (value != null)
                {
                    _WorkingCopy = value.Clone() as RulePreferenceValue;

                    _WorkingCopy.IsDirty = value.IsDirty;
                    if (!value.IsDirty)
                    {
                        _Mode = Modes.Edit;
                    }
                    else
                    {
                        _Mode = Modes.Add;
                    }
      
                }
                else
                {
                    _WorkingCopy = null;
                }
              
                UpdateGridCurves();
            }
        }

        /// <summary>
        /// Reading returns the entry of CustomBaseRules whose Type matches the working copy. It
        /// returns null when there is no working copy or no match. Writing only uses the value's
        /// Type: when it differs from the working copy's, the copy is retyped and marked dirty. The
        /// change notification is raised every time, so the base-rule combo re-reads the getter.
        /// </summary>
        public RulePreferenceValue BaseRule
        {
            get
            {
                if (WorkingCopy != null)
                {
                    return this.CustomBaseRules.Find(pv => pv.Type == this.WorkingCopy.Type);
                }

                return null;
            }

            set
            {
                if (WorkingCopy != null && WorkingCopy.Type != value.Type)
                {
                    WorkingCopy.Type = value.Type;
                    WorkingCopy.IsDirty = true;
                }

                this.NotifyChange("BaseRule");
            }
        }

        public FittingRuleManager RuleManager
        {
            get
            {
                return _Session.FittingRuleManager;
            }
        }

        /// <summary>
        /// Returns the rule manager's base rules, dropping the two pediatric types when the
        /// ShowPediatricFittingRules preference exists and is false. If that preference is missing
        /// or is not a PreferenceBool, both types stay. When a pediatric type is absent, Find
        /// yields null and that Remove has no rule to take out.
        /// </summary>
        public List<RulePreferenceValue> CustomBaseRules
        {
            get
            {
                var rules = _Session.FittingRuleManager.CustomBaseRules;
                var currentPreference = _Session.FindPreference("ShowPediatricFittingRules") as PreferenceBool; 
                
                if (currentPreference != null && !currentPreference.Value)
                {
                    rules.Remove(rules.Find(p => p.Type == FittingRuleTypes.DSLV5_Pediatric));
                    rules.Remove(rules.Find(p => p.Type == FittingRuleTypes.NAL_NL2_Pediatric));
                }

                return rules;
            }
        }

        public bool CanRuleDeleted
        {
            get
            {
                return _CanRuleDeleted;
            }

            set
            {
                this._CanRuleDeleted = value;
            }
        }

        /// <summary>
        /// Set only by ExecuteCloseWindowCommand, just before it closes the window.
        /// </summary>
        public bool IsCloseCommandCalled { get; private set; }
        #endregion Public Members

        #region Constructors    
        /// <summary>
        /// Parameterless form for the designer; outside design mode the null session makes the
        /// other constructor throw.
        /// </summary>
        public CustomRuleViewModel()
            : this(null, null, null, null)
        {
        }

        public CustomRuleViewModel(ISession session, IStringServiceManager stringService, CustomRuleWin parentWin, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            this._Session = session;
            this._StrService = stringService;    
            this._ParentWin = parentWin;

            // In design mode only the placeholder strings are loaded and no session is touched;
            // commands are created in both modes.
            if (this.IsInDesignMode)
            {
                this.InitializeDesignFields();
            }
            else
            {
                if (this._Session == null)
                {
                    throw new ArgumentNullException("session", "ISession cannot be null");
                }

                if (this._StrService == null)
                {
                    throw new ArgumentNullException("strManager", "String Manager cannot be null");
                }

                // Picks the initial rule and assigns WorkingCopy; no grid exists yet, so the
                // drawing waits for the grid's Loaded event.
                this.InitializeRunTimeFields();
            }

            this.InitializeCommands();
        }
        #endregion Constructors

        #region Command Execution Methods   
        /// <summary>
        /// Captures the grid from the event source and fills it at once. WorkingCopy was already
        /// set in the constructor, before any grid existed, so that earlier redraw found _GainGrid
        /// null.
        /// </summary>
        private void ExecuteGainGridLoaded(RoutedEventArgs args)
        {
            if (args != null)
            {
                _GainGrid = args.Source as EditableGainGridControl;
                InitializeEditableGainGrid();
            }
        }
        
        /// <summary>
        /// RemovedItems is empty on a first selection, so only a real change of base type acts. It
        /// passes the working copy to InitializeOffsetCurves and then redraws the grid from it.
        /// </summary>
        private void ExecuteBaseTypeSelectionChangeCommand(SelectionChangedEventArgs args)
        {
            if (args != null && (args.RemovedItems.Count != 0) && (this.WorkingCopy != null))
            {  
                this.InitializeOffsetCurves(this.WorkingCopy);       
                this.UpdateGridCurves();
            }
        }

        private void ExecuteCustomRuleSelectionChangeCommand(SelectionChangedEventArgs args)
        {
            // If the selected item in the combo is different from the editing target rule and it exists in Session, load that target rule.
            if (args != null && this.CustomRule != null && WorkingCopy != null && this.CustomRule.ID != WorkingCopy.ID && this.RuleManager.Rules.Exists(r => r.ID == WorkingCopy.ID))
            {    
                // The IDs still differ when WorkingCopy was not switched to the newly bound rule,
                // as happens when the discard prompt in the source-updated handler is cancelled;
                // pointing CustomRule back keeps the combo on the rule actually being edited.
                this.CustomRule = this.RuleManager.Rules.Find(r => r.ID == WorkingCopy.ID);  
            }
        }

        /// <summary>
        /// Runs after the binding has written the combo's choice into CustomRule. Only if the user
        /// agrees to drop unsaved edits does it discard a pending addition, align the base rule
        /// with the new rule's type, decide whether the rule may be deleted and clone it into
        /// WorkingCopy. BaseRule is assigned before WorkingCopy, so its setter compares against the
        /// previous copy, which is replaced right after.
        /// </summary>
        private void ExecuteCustomRuleSourceUpdatedCommand(DataTransferEventArgs args)
        {
            if (this.CustomRule != null && ContinueIfDirty())
            {
                CancelAdd();            

                // Updated the base rule to the custom rule base type selected, if it's diferrent than the one currently in effect
                if (this.BaseRule == null || this.BaseRule.Type != this.CustomRule.Type)
                {             
                    this.BaseRule = this.RuleManager.StandardRules.Find(r => r.Type == this.CustomRule.Type);
                }

                this.CanRuleDeleted = !this.IsCurrentFittingRule(this.CustomRule);

                this.WorkingCopy = this.CustomRule;
            }
        }
       
        /// <summary>
        /// Closing with pending edits needs confirmation; a cancelled prompt keeps the dialog open
        /// with nothing changed.
        /// </summary>
        private void ExecuteCloseWindowCommand()
        {
            // If the working copy is dirty ask wether the changes shoud be discarded or not
            if (ContinueIfDirty())
            {
                CancelAdd();

                this.IsCloseCommandCalled = true;

                // Paraneter "null" is used to prevent calls to ApplySettings
                // and the clean up object and recycling process
                base.CloseWindow(null);
            }
        }

        /// <summary>
        /// After the discard check and CancelAdd, WorkingCopy is cleared, so the grid shows the
        /// blank flat rule while the modal new-rule dialog is open.
        /// </summary>
        public void ExecuteNewRuleCreateCommand()
        {
            // If the working copy is dirty ask wether the changes shoud be discarded or not
            if (ContinueIfDirty())
            {
                CancelAdd();

                // Clear the current WorkingCopy
                this.WorkingCopy = null;

                // The dialog gets the same session and string service, and ShowDialog blocks until
                // it closes.
                NewCustomRuleWin window = new NewCustomRuleWin(_Session, _StrService);

                if (window != null)
                {
                    // Set the window owner
                    window.Owner = _ParentWin;

                    // Sets the Dialog opacity on Loaded
                    window.Loaded += (c, d) =>
                    {
                        this._ParentWin.Opacity = 1;
                    };

                    window.ShowDialog();

                    // A true DialogResult means a rule was created: it becomes CustomRule, gets
                    // its offset curves and is cloned into WorkingCopy, in Add mode if the new
                    // rule is dirty. False or null restores the working copy from the unchanged
                    // CustomRule.
                    if (window.DialogResult != null)
                    {
                        if ((bool)window.DialogResult)
                        {
                            this.CustomRule = window.NewCustomRuleViewModel.NewRule;
                            this.InitializeOffsetCurves(CustomRule);

                            this.WorkingCopy = this.CustomRule;
                        }
                        else
                        {
                            this.WorkingCopy = this.CustomRule;
                        }
                    }
                    else
                    {
                        this.WorkingCopy = this.CustomRule;
                    }

                    // CustomRule is still null only when there were no custom rules and none was
                    // created; the editor then closes because there is nothing to edit.
                    if (this.CustomRule == null)
                    {                      
                        base.CloseWindow(null);
                        return;
                    }

                    // Matches the base-rule combo to the rule's type, blocks deleting the
                    // session's target rule and re-enables the controls that deleting the last
                    // rule switched off.
                    this.BaseRule = this.RuleManager.StandardRules.Find(r => r.Type == this.CustomRule.Type);

                    this.CanRuleDeleted = !this.IsCurrentFittingRule(this.CustomRule);

                    this.NotifyChange("BaseRule");

                    IsEnabledControls = true;
                }

                return;
            }
        }
        /// <summary>
        /// Does nothing before the grid has loaded.
        /// </summary>
        private void ClearGainGridSelection()
        {
            if (_GainGrid != null)
            {
                _GainGrid.ClearSelection();
            }
        }

        /// <summary>
        /// Reset, Save and AdjustGains stay disabled while no custom rule is selected.
        /// </summary>
        private bool CanExecuteButtonActions()
        {
            return this.CustomRule != null;
        }

        private bool CanExecuteDeleteRule()
        {
            return this._CanRuleDeleted;
        }

        /// <summary>
        /// Confirms with the DeleteTargetRuleConfirmation text (3007) under the dialog caption
        /// (3008). The rule is looked up by the working copy's ID, and the manager's IsRemovable
        /// has the final say. A No answer, a missing rule or a rule that is not removable ends the
        /// command without a message.
        /// </summary>
        private void ExecuteDeleteRuleCommand()
        {
            var result = this.ShowMessageBox(this._StrService.GetString("3007"), this._StrService.GetString("3008"), null, MessageBoxButtonOptions.YesNo, DialogImages.Question);

            // Delete the target rule only if the user selects to
            if (result == MessageBoxButtonOptions.Yes)
            {
                var targetRule = this._Session.FittingRuleManager.Rules.Find(r => r.ID == WorkingCopy.ID);

                if (targetRule != null)
                {
                    var canDelete = this._Session.FittingRuleManager.IsRemovable(targetRule);

                    // Only a custom rule the session does not fit with may be removed.
                    if (canDelete)
                    {
                        try
                        {
                            // Now remove it
                            this.RemoveCurrentRule();

                            // Clear the GainGrid                 
                            ClearGainGridSelection();

                            if (this.CustomRule == null)
                            {
                                IsEnabledControls = false;
                            }
                        }
                        catch (Exception exception)
                        {
                            // The exception's Message is looked up through the string service like
                            // a string id.
                            this.ShowMessageBox(this._StrService.GetString(exception.Message), this._StrService.GetString("3008"), null, MessageBoxButtonOptions.OK, DialogImages.Error);
                        }

                        return;
                    }

                }
            }
        }

        /// <summary>
        /// Discards edits. BaseRule is set from the standard rule of CustomRule's type while the
        /// edited copy is still current. WorkingCopy then becomes a fresh clone of CustomRule,
        /// which also redraws the grid. This needs a non-null CustomRule, which the command's
        /// predicate checks.
        /// </summary>
        private void ExecuteResetRuleCommand()
        {
            // Reset the base type used for the default offsets
            this.BaseRule = this._Session.FittingRuleManager.StandardRules.Find(r => r.Type == this.CustomRule.Type);

            this.WorkingCopy = this.CustomRule;         

            ClearGainGridSelection();
        }

        /// <summary>
        /// When the copy is dirty, it falls back to CustomRule if the copy has no name and copies
        /// the edits into CustomRule. It then restores Source from OriginalSource, persists user
        /// preferences, clears the dirty flag and resets. After the reset, WorkingCopy is a clean
        /// clone in Edit mode, and the TargetRuleSaved message (6249) confirms the save.
        /// </summary>
        private void ExecuteSaveRuleCommand()
        {
            // Only save if the WorkingCopy is dirty.
            if (this.WorkingCopy.IsDirty)
            {
                try
                {                    
                    // A nameless copy is replaced by a clone of CustomRule, so CopyRule then
                    // writes CustomRule's own values back to it.
                    if (this.WorkingCopy.Name == null)
                    {
                        this.WorkingCopy = this.CustomRule;    
                    }

                    // CopyRule assigns the Offsets reference, so CustomRule takes over the working
                    // copy's offsets object itself.
                    CopyRule(this.WorkingCopy, this.CustomRule);

                    ((RulePreferenceValue)this.CustomRule).Source = ((RulePreferenceValue)this.CustomRule).OriginalSource;     
                    // Saving runs before the dirty flag is cleared, so if it throws, CustomRule
                    // stays dirty and the error box is shown.
                    CyveZo.Fuse.Config.ConfigMan.Instance.SavePreferences(SourcePreference.User);
                    this.CustomRule.IsDirty = false;

                    this.ExecuteResetRuleCommand();


                    this.ShowMessageBox(this._StrService.GetString("6249"), this._StrService.GetString("3008"), null, MessageBoxButtonOptions.OK, DialogImages.Information);
                }
                catch (Exception exception)
                {
                    // Both message and caption go through the string service, with the exception's
                    // Message and its type name used as ids.
                    this.ShowMessageBox(this._StrService.GetString(exception.Message), this._StrService.GetString(exception.GetType().Name), null, MessageBoxButtonOptions.OK, DialogImages.Error);
                }
            }
        }

        /// <summary>
        /// The text is parsed with the invariant culture, so "1.5" means 1.5 whatever the user's
        /// locale. The value goes to every selected grid cell, and the working copy is marked
        /// dirty, which lets Save proceed and makes switching or closing prompt first.
        /// </summary>
        private void ExecuteAdjustGainsCommand(string value)
        {
            if (_GainGrid != null && !String.IsNullOrWhiteSpace(value))
            {
                var newGain = Double.Parse(value, CultureInfo.InvariantCulture);      
                _GainGrid.UpdateSelectedCells(newGain);
                this.WorkingCopy.IsDirty = true;
            }
        }
        #endregion Command Execution Methods  

        #region Private Methods
        /// <summary>
        /// Delete is enabled by CanRuleDeleted, and Reset, Save and AdjustGains need a selected
        /// custom rule; the remaining commands have no predicate. Each lambda only forwards to its
        /// Execute method.
        /// </summary>
        private void InitializeCommands()
        {
            this.GainGridLoadedCommand = new DelegateCommand<RoutedEventArgs>(
                c =>
                {
                    this.ExecuteGainGridLoaded(c);
                });

            this.BaseTypeSelectionChangeCommand = new DelegateCommand<SelectionChangedEventArgs>(
                c =>
                {
                    this.ExecuteBaseTypeSelectionChangeCommand(c);
                });      

            this.CustomRuleSelectionChangeCommand = new DelegateCommand<SelectionChangedEventArgs>(
                c =>
                {
                    this.ExecuteCustomRuleSelectionChangeCommand(c);
                });

            this.CustomRuleSourceUpdatedCommand = new DelegateCommand<DataTransferEventArgs>(
                c =>
                {
                    this.ExecuteCustomRuleSourceUpdatedCommand(c);
                });

            this.NewRuleCommand = new DelegateCommand(
                c =>
                {
                    this.ExecuteNewRuleCreateCommand();
                });

            this.CloseDialogCommand = new DelegateCommand(
                c =>
                {
                    this.ExecuteCloseWindowCommand();
                });

            this.DeleteRuleCommand = new DelegateCommand(
                c =>
                {
                    this.ExecuteDeleteRuleCommand();
                },
                c =>
                {
                    return this.CanExecuteDeleteRule();
                });

            this.ResetRuleCommand = new DelegateCommand(
                c =>
                {
                    this.ExecuteResetRuleCommand();
                },
                c =>
                {
                    return this.CanExecuteButtonActions();
                });

            this.SaveRuleCommand = new DelegateCommand(
                c =>
                {
                    this.ExecuteSaveRuleCommand();
                },
                c =>
                {
                    return this.CanExecuteButtonActions();
                });

            this.AdjustGainsCommand = new DelegateCommand<string>(
                 c =>
                 {
                     this.ExecuteAdjustGainsCommand(c);
                 },
                 c =>
                 {
                     return this.CanExecuteButtonActions();
                 });
        }

        /// <summary>
        /// Called by the WorkingCopy setter and the base-type handler; once it returns, WorkingCopy
        /// is never null.
        /// </summary>
        private void UpdateGridCurves()
        {
            if (WorkingCopy == null)
            {
                // Init the gain grid with flat at 0 curve if the working copy is null
                var rule = new RulePreferenceValue(SourcePreference.User);
                this.InitializeOffsetCurves(rule);
                // Assigned to the field, not the property, so _Mode keeps its value and the setter
                // does not call back into this method.
                this._WorkingCopy = new RulePreferenceValue();
                CopyRule(rule, this._WorkingCopy);
            }
            else
            {
                this.InitializeOffsetCurves(WorkingCopy);
            }

            // The gaingrid is shared amongst different windows,
            // so always update it regardless of the change, since we don't know when a window
            // was just opened and the gain grid is in its future state.
            this.InitializeEditableGainGrid();
        }

        /// <summary>
        /// Rebuilds the grid's curve list from scratch, with one entry per offset keyed by its
        /// SoundInputLevel and labelled with that level as text. For example, offsets at 50, 65 and
        /// 80 give three curves labelled "50", "65" and "80". Frequencies come from the first
        /// offset; with no offsets the list stays empty and nothing is drawn. WorkingCopy must be
        /// set whenever the grid exists.
        /// </summary>
        private void InitializeEditableGainGrid()
        {
            if (_GainGrid != null)
            {
                _GainGrid.CurveTypesList.Clear();

                for (int i = 0; i < WorkingCopy.Offsets.Count; i++)
                {
                    _GainGrid.CurveTypesList.Add(new CurveTypeName(WorkingCopy.Offsets[i].SoundInputLevel, WorkingCopy.Offsets[i], WorkingCopy.Offsets[i].SoundInputLevel.ToString()));
                }

                if (WorkingCopy.Offsets.Count > 0)
                {
                    _GainGrid.DisplayableFrequencies = WorkingCopy.Offsets[0].AssignedFrequencies; // The grids get initialized from a common set of frequencies.

                    _GainGrid.Draw();
                }
            }
        }

        /// <summary>
        /// Removes the pending added working copy
        /// </summary>
        private void CancelAdd()
        {
            // If we're adding, and there's one not saved, we need to cancel it
            if (this._Mode == Modes.Add && this.WorkingCopy != null)
            {
                // Mode is Add whenever WorkingCopy was last assigned from a rule whose IsDirty was
                // true.
                this.RemoveCurrentRule();
            }
        }

        private void InitializeDesignFields()
        {
            this.AddStrings(typeof(DesignTimeStringIDs));
        }

        /// <summary>
        /// Prefers the session's target rule when it is custom, otherwise the first custom rule, or
        /// null when none exist. Deleting is allowed only for a rule that is not the target rule.
        /// Assigning WorkingCopy last creates the working clone and sets the mode.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            this.AddStrings(typeof(RunTimeStringIDs));

            if (this._Session.TargetRule.IsCustom)
            {
                this.CustomRule = this._Session.FittingRuleManager.CustomRules.Find(r => r.ID == this._Session.TargetRule.ID);
            }
            else
            {
                this.CustomRule = this._Session.FittingRuleManager.CustomRules.FirstOrDefault();
            }

            this.CanRuleDeleted = this.CustomRule != null && !this.IsCurrentFittingRule(this.CustomRule);

            this.WorkingCopy = this.CustomRule;
        }

        /// <summary>
        /// Compares by ID, not by reference; returns false when either the rule or the session's
        /// target rule is null.
        /// </summary>
        private bool IsCurrentFittingRule(RulePreferenceValue rule)
        {
            var result = false;

            if (rule != null && (this._Session.TargetRule != null))
            {
                result = rule.ID == this._Session.TargetRule.ID;
            }

            return result;
        }

        private void RemoveCurrentRule()
        {
            // Clears the dirty flag first, so later ContinueIfDirty checks do not prompt for the
            // removed rule. It then removes the rule with the working copy's ID from the values of
            // the TargetRule preference, if that preference is a PreferenceEnum.
            WorkingCopy.IsDirty = false;

            (this._Session.FindPreference(PreferenceKeyNames.TargetRule) as PreferenceEnum)?.Values.Remove(this._Session.FittingRuleManager.Rules.Find(r => r.ID == WorkingCopy.ID));

            // Go back to share active fitting rule
            if (this.CustomRule == null)
            {
                // The fallback runs only when CustomRule is null at this point. It takes the first
                // custom rule; with none left, the session's target rule becomes the base and
                // deletion is turned off. WorkingCopy then follows, becoming the blank rule when
                // CustomRule is null.
                this.CustomRule = this._Session.FittingRuleManager.CustomRules.FirstOrDefault();
                if (this.CustomRule == null)
                {
                    this.BaseRule = this._Session.TargetRule;
                    this.CanRuleDeleted = false;
                }
                else
                {
                    this.BaseRule = this._Session.FittingRuleManager.StandardRules.Find(r => r.Type == this.CustomRule.Type);
                    this.CanRuleDeleted = !this.IsCurrentFittingRule(this.CustomRule);                  
                }

                this.WorkingCopy = this.CustomRule;
            }
        }

        /// <summary>
        /// Returns true without asking when nothing is dirty; otherwise it returns true only if the
        /// user picks OK on the LostChangesConfirmation prompt (3006).
        /// </summary>
        private bool ContinueIfDirty()
        {
            var result = true;
            if (WorkingCopy != null && WorkingCopy.IsDirty)
            {
                result = this.ShowMessageBox(this._StrService.GetString("3006"), this._StrService.GetString("3008"), null, MessageBoxButtonOptions.OKCancel, DialogImages.Question) == MessageBoxButtonOptions.OK;
            }

            return result;
        }

        /// <summary>
        /// Reorders the arguments for ShowGeneralMessage and passes the editor window as the owner
        /// of every box.
        /// </summary>
        private MessageBoxButtonOptions ShowMessageBox(object msg, object capt, object details, MessageBoxButtonOptions buttons, DialogImages icon)
        {
            return MessageBoxDialog.ShowGeneralMessage(
                        msg,
                        capt,
                        buttons,
                        icon,
                        details,
                        null,
                        null,
                        null,
                        this._ParentWin);
        }

        private void NotifyChange(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Field-by-field copy used both to save and to build the blank rule. Offsets is assigned
        /// by reference, and ID is written only when it differs.
        /// </summary>
        private static void CopyRule(RulePreferenceValue source, RulePreferenceValue target)
        {
            // Copy all properties.
            target.Name = source.Name;
            target.Offsets = source.Offsets;
            target.Source = source.Source;
            target.IsDirty = source.IsDirty;

            if (target.ID != source.ID)
            {
                target.ID = source.ID;
            }

            target.Type = source.Type;
        }
        #endregion

        #region String IDs
        /// <summary>
        /// Each entry pairs a key with an ObjectName holding display text; InitializeDesignFields
        /// passes this type to AddStrings in design mode.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> CustomRuleCaption = new Tuple<string, ObjectName>("CustomRuleCaption", new ObjectName(-1, "Custom Rule"));
            public static readonly Tuple<string, ObjectName> Save = new Tuple<string, ObjectName>("Save", new ObjectName(-1, "Save"));
            public static readonly Tuple<string, ObjectName> Close = new Tuple<string, ObjectName>("Close", new ObjectName(-1, "Close"));
            public static readonly Tuple<string, ObjectName> Reset = new Tuple<string, ObjectName>("Reset", new ObjectName(-1, "Reset"));
            public static readonly Tuple<string, ObjectName> Delete = new Tuple<string, ObjectName>("Delete", new ObjectName(-1, "Delete"));
            public static readonly Tuple<string, ObjectName> New = new Tuple<string, ObjectName>("New", new ObjectName(-1, "New"));
            public static readonly Tuple<string, ObjectName> All = new Tuple<string, ObjectName>("All", new ObjectName(-1, "All"));
            public static readonly Tuple<string, ObjectName> Name = new Tuple<string, ObjectName>("Name", new ObjectName(-1, "Name"));
            public static readonly Tuple<string, ObjectName> BaseRule = new Tuple<string, ObjectName>("BaseRule", new ObjectName(-1, "BaseRule"));
            public static readonly Tuple<string, ObjectName> TargetRuleSaved = new Tuple<string, ObjectName>("TargetRuleSaved", new ObjectName(-1, "Target rule saved successfully"));
            public static readonly Tuple<string, ObjectName> NewTargetRuleDescription = new Tuple<string, ObjectName>("NewTargetRuleDescription", new ObjectName(-1, "Enter the name of the new target rule"));
            public static readonly Tuple<string, ObjectName> LostChangesConfirmation = new Tuple<string, ObjectName>("LostChangesConfirmation", new ObjectName(-1, "Any changes not saved will be lost. Continue?"));
            public static readonly Tuple<string, ObjectName> DeleteTargetRuleConfirmation = new Tuple<string, ObjectName>("DeleteTargetRuleConfirmation", new ObjectName(-1, "Are you sure you want to delete this target rule?"));
        }

        /// <summary>
        /// String IDs used at Runtime.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// Ids resolved through the string service at run time; the names match
            /// DesignTimeStringIDs. Several of them (3006, 3007, 3008, 6249) also appear as
            /// literals in the message boxes above.
            /// </summary>
            public const string Close = "2874";
            public const string New = "3001";
            public const string All = "3002";
            public const string Name = "3003";
            public const string BaseRule = "3004";
            public const string NewTargetRuleDescription = "3005";
            public const string LostChangesConfirmation = "3006";
            public const string DeleteTargetRuleConfirmation = "3007";
            public const string CustomRuleCaption = "3008";
            public const string Delete = "3000";
            public const string Reset = "2891";
            public const string Save = "2184";
            public const string TargetRuleSaved = "6249";
        }

        /// <summary>
        /// Add marks the working copy as an unsaved new rule for CancelAdd to remove; Edit marks a
        /// rule that was clean when loaded.
        /// </summary>
        public enum Modes { Add, Edit }
        #endregion
    }
}
