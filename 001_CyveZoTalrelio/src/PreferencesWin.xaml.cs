/*
 * Code-behind for a modal preferences dialog. It builds a PreferencesViewModel from the session
 * and string service and hands it to the markup through a dependency property, then reacts to
 * events raised by the bound controls. When the window closes without a dialog result, it asks
 * before discarding unsaved changes. Once closed, it disposes the view model and clears the
 * property, so handlers that run afterwards find it null. Other handlers launch device tests, a
 * file picker and the fitting-parameters window, screen keystrokes in numeric text boxes against a
 * validation rule kept in the box's resources, and re-apply program slot rules when a
 * frequent-environment choice changes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;
using CyveZo.Talrelio.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport; 
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.UI.FittingControls.Views;
using CyveZo.Fuse.UI.CommDeviceTestTools.Views;
using CyveZo.Fuse.FrameWorkController.Interfaces;
namespace CyveZo.Talrelio
{
	public partial class PreferencesWin : RoundedDialog
	{
		/// <summary>
		/// Registered as a dependency property so bindings in the markup follow it, including the
		/// switch to null when the window closes.
		/// </summary>
		public static DependencyProperty PreferencesViewModelProperty = DependencyProperty.Register("PreferencesViewModel", typeof(PreferencesViewModel), typeof(PreferencesWin));
		public PreferencesViewModel PreferencesViewModel
        {
            get { return GetValue(PreferencesViewModelProperty) as PreferencesViewModel; }
            set { SetValue(PreferencesViewModelProperty, value); }
        }

        /// <summary>
        /// Resolves the string keys passed to every message box in this window.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;
        private readonly IFrameWorkController _FrameworkController;
        /// <summary>
        /// Session whose preferences are looked up by ID in the enum helpers and the parameter
        /// handler.
        /// </summary>
        private readonly ISession _Session;

        #region --============================ ctor ============================--
        public PreferencesWin(ISession session, IFrameWorkController frameworkController, IStringServiceManager strManager)
		{
            // Only the string manager and the session are checked; the framework controller is
            // stored as given and is only handed on to the dongle test window.
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }
            if (session == null)
            {
                throw new ArgumentNullException("session", "session cannot be null");
            }
            _Session = session;
            _FrameworkController = frameworkController;
            _StringServiceManager = strManager;
            
            // The view model is assigned before InitializeComponent, so the markup already has it
            // when its bindings are first built; it is given the dialog's CloseCommand.
            PreferencesViewModel = new PreferencesViewModel(session, strManager, CloseCommand);
            
            InitializeComponent();

            // Closing carries the unsaved-changes prompt; Closed does the cleanup.
            Closing += new System.ComponentModel.CancelEventHandler(PreferencesWin_Closing);
            Closed += new EventHandler(PreferencesWin_Closed);
		}
        #endregion

        #region --============================ Methods and Functions ============================--
        private void PreferencesWin_Closing(object sender, CancelEventArgs e)
        {
            // Defaults to allowing the close; it changes only when the prompt is shown and
            // answered with Cancel.
            bool result = true;

            // A non-null DialogResult means the close came with an explicit result, so there is no
            // prompt; the null check covers a view model already disposed.
            if (DialogResult == null && PreferencesViewModel != null && PreferencesViewModel.IsDirty)
            {
                result = (MessageBoxDialog.ShowGeneralMessage(_StringServiceManager.GetString("3006"), _StringServiceManager.GetString("3023"), MessageBoxButtonOptions.OKCancel, DialogImages.Warning, this) == MessageBoxButtonOptions.OK);
                if (result)
                {
                    // Answering OK discards the pending edits before the window goes away.
                    PreferencesViewModel.CancelChanges();
                }
            }

            // Cancel on the prompt sets e.Cancel, which keeps the dialog open with its edits.
            e.Cancel = !result;
        }

        private void PreferencesWin_Closed(object sender, System.EventArgs e)
        {
            // Detaches itself so this cleanup runs once.
            Closed -= new System.EventHandler(PreferencesWin_Closed);

            if (PreferencesViewModel != null)
            {
                // Disposing and then nulling the property lets the other handlers' null checks
                // detect that the window is finished.
                PreferencesViewModel.Dispose();
                PreferencesViewModel = null;
            }
        }
        #endregion

        #region --============================ Event Handlers ============================--
        /// <summary>
        /// Only the CommDevices preference has a test, and its current value's ID picks which one
        /// runs. SpeedLink:0 runs a test tool whose path comes from app config, FittingDongle:0
        /// opens the test window modally, and any other ID does nothing.
        /// </summary>
        private void OnTestClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Preference pref = button.DataContext as Preference;
            if (pref.ID == "CommDevices")
            {
                PreferenceValue value = pref.Value as PreferenceValue;
                if (value == null)
                {
                    return;
                }

                ICommunicationDeviceTest commDeviceTest = new CommunicationDeviceTest();
                string testToolPath = string.Empty;
                // Starts true so only a failed SpeedLink run reaches the warning below; the dongle
                // path never sets it.
                bool testResults = true;
            
                if (value.ID == "SpeedLink:0")
                {
                    testToolPath = ConfigMan.Instance.GetAppPreference("SpeedLinkTestToolPath");
                    testResults = commDeviceTest.TestCommDevice(testToolPath);
                }
                else if (value.ID == "FittingDongle:0")
                {
                    AirlinkTestTool testWin = new AirlinkTestTool(_FrameworkController, _Session, _StringServiceManager) { Owner = this };
                    testWin.ShowDialog();
                }

                // The warning detail joins the text for key 3285 with the device ID, as in "<text>
                // : SpeedLink:0".
                if (!testResults)
                {
                    MessageBoxDialog.ShowGeneralMessage(_StringServiceManager.GetString("3286"),
                        _StringServiceManager.GetString(string.Format("{0} : {1}", _StringServiceManager.GetString("3285"), value.ID)),
                        MessageBoxButtonOptions.OK, DialogImages.Warning);
                }
            }
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            // The Browse button's Tag must hold the TextBox whose DataContext is the string
            // preference; the chosen path is written straight into that preference.
            PreferenceString prefStr = ((sender as Button).Tag as TextBox).DataContext as PreferenceString;
            OpenFileDialog dialog = new OpenFileDialog();
            // Restores the current directory after the dialog closes.
            dialog.RestoreDirectory = true;

            // ShowDialog returns a nullable bool, and only an explicit true, meaning a file was
            // picked, updates the value; cancelling leaves it untouched.
            if (dialog.ShowDialog(this) == true)
            {
                prefStr.Value = dialog.FileName;
            }
        }

        private void OnPreferFittingUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            ComboBox cbo = sender as ComboBox;
            if (cbo == null)
            {
                return;
            }
            PreferenceEnum prefEnum = cbo.DataContext as PreferenceEnum;
            // The notice appears only for a preference whose default is ThreePowerBands_506580 and
            // whose value is now TwoPowerBands_5080; any other pair, or a non-enum DataContext,
            // passes silently.
            if(prefEnum != null && prefEnum.DefaultValue.ID == "ThreePowerBands_506580" && prefEnum.Value.ID == "TwoPowerBands_5080" )
            {
                MessageBoxDialog.ShowGeneralMessage(_StringServiceManager.GetString("6290"),
                                                    _StringServiceManager.GetString("6291"), 
                                                    MessageBoxButtonOptions.OK, DialogImages.Information);
            }
        }

        /// <summary>
        /// Determines whether [is preference enum has value] [the specified pref ID].
        /// </summary>
        /// <param name="prefID">The pref ID.</param>
        /// <param name="valueID">The value ID.</param>
        /// <returns>
        ///   <c>true</c> if [is preference enum has value] [the specified pref ID]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsPreferenceEnumHasValue(string prefID, string valueID)
        {
            // Returns false when the ID is unknown or not an enum preference; otherwise it
            // compares the current value with the entry the indexer returns for valueID.
            PreferenceEnum prefEnum = _Session.FindPreference(prefID) as PreferenceEnum;
            return prefEnum != null && prefEnum.Value == prefEnum[valueID];
        }

        /// <summary>
        /// Sets the preference enum value.
        /// </summary>
        /// <param name="prefID">The pref ID.</param>
        /// <param name="valueID">The value ID.</param>
        private void SetPreferenceEnumValue(string prefID, string valueID)
        {
            // An unknown or non-enum ID is ignored; otherwise the value becomes whatever the
            // indexer returns for valueID.
            PreferenceEnum prefEnum = _Session.FindPreference(prefID) as PreferenceEnum;
            if (prefEnum != null)
            {
                prefEnum.Value = prefEnum[valueID];
            }
        }

        /// <summary>
        /// Handles the PreviewTextInput event of the OnExtPLValidation control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TextCompositionEventArgs"/> instance containing the event data.</param>
        private void OnValidatePLCode(object sender, TextCompositionEventArgs e)
        {
            // A keystroke is blocked by setting e.Handled, which stops the text from reaching the
            // box.
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Discard whitespace and all other non-numbers event
                if (string.IsNullOrEmpty(e.Text) || !System.Linq.Enumerable.All(e.Text, Char.IsNumber))
                {
                    e.Handled = true;
                    return;
                }

                // That selected text will be replaced with a new text. behind the scene
                // perform textbox validation
                if (tb.Resources.Contains("TextValidation"))
                {
                    // The rule comes from the box's own resources under TextValidation; a box
                    // without it accepts any digits.
                    SliderTextValidation rule = tb.Resources["TextValidation"] as SliderTextValidation;
                    if (rule != null)
                    {
                        string curTbText = tb.Text;
                        int caretIndex = tb.CaretIndex;

                        string newText = string.Empty;
                        // The candidate is the text the box would hold after this keystroke,
                        // inserted at the caret or replacing the selection; for example, text 12
                        // with the 2 selected and 5 typed gives 15.
                        if (string.IsNullOrEmpty(tb.SelectedText))
                        {
                            newText = curTbText.Insert(caretIndex, e.Text);
                        }
                        else
                        {
                            newText = curTbText.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text);
                        }

                        ValidationResult result = rule.Validate(newText, System.Globalization.CultureInfo.CurrentCulture);
                        if (!result.IsValid)
                        {
                            // A value the rule rejects is still let through when it is longer than
                            // MaxLength, below Min, or inside Min..Max, so only a value above Max,
                            // or one Int32 cannot parse, stays blocked. With Min 10 and Max 50,
                            // typing 5 passes while 55 is blocked.
                            e.Handled = !result.IsValid;
                            if (!string.IsNullOrEmpty(newText))
                            {
                                int number = 0;
                                // Digits that overflow Int32 fail to parse, so such a keystroke
                                // stays blocked.
                                if (Int32.TryParse(newText, out number))
                                {
                                    if (newText.Length > tb.MaxLength || number < rule.Min || (number >= rule.Min && number <= rule.Max))
                                    {
                                        e.Handled = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the PreviewTextInput event of the OnValidateTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TextCompositionEventArgs"/> instance containing the event data.</param>
        private void OnValidateTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same screening as OnValidatePLCode, but with any ValidationRule and no range
            // fallback: the rule's verdict decides, except when the candidate exceeds MaxLength.
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Discard whitespace and all other non-numbers event
                if (string.IsNullOrEmpty(e.Text) || !System.Linq.Enumerable.All(e.Text, Char.IsNumber))
                {
                    e.Handled = true;
                    return;
                }

                // That selected text will be replaced with a new text. behind the scene
                // perform textbox validation
                if (tb.Resources.Contains("TextValidation"))
                {
                    ValidationRule rule = tb.Resources["TextValidation"] as ValidationRule;
                    if (rule != null)
                    {
                        string curTbText = tb.Text;
                        int caretIndex = tb.CaretIndex;

                        string newText = string.Empty;
                        if (string.IsNullOrEmpty(tb.SelectedText))
                        {
                            newText = curTbText.Insert(caretIndex, e.Text);
                        }
                        else
                        {
                            newText = curTbText.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text);
                        }

                        // Over-length text is passed through without validation; with MaxLength at
                        // 0, the WPF default meaning no limit, every nonempty candidate is longer,
                        // so the rule is never consulted.
                        if (newText.Length > tb.MaxLength)
                        {
                            e.Handled = false;
                            return;
                        }

                        // perform validation rule here.
                        ValidationResult result = rule.Validate(newText, System.Globalization.CultureInfo.CurrentCulture);
                        e.Handled = !result.IsValid;
                    }
                }
            }
        }

        private void OnParameter_Click(object sender, RoutedEventArgs e)
        {
            // A missing TargetRule preference, or a value ID that is not a FittingRuleTypes member
            // name, throws here.
            PreferenceEnum ruleEnum = (PreferenceEnum)_Session.Preferences.Find(p => p.ID == "TargetRule");
            FittingRuleTypes ruleType = (FittingRuleTypes)Enum.Parse(typeof(FittingRuleTypes), ruleEnum.Value.ID);
            // The parameters window reads its values from the session for the chosen rule and is
            // shown modally over this dialog.
            FittingParametersWin win = new FittingParametersWin((ISession)Session.Instance, _StringServiceManager, ParameterSource.Session, ruleType);
            win.Owner = this;
            win.ShowDialog();
        }

        private void OnPreferenceEnumSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also guards against selection events that arrive after Closed has nulled the view
            // model.
            if (PreferencesViewModel == null || PreferencesViewModel.EnvironmentsPref == null)
                return;

            if ((sender as ComboBox).DataContext is PreferenceEnum prefEnum)
            {
                string prefId = prefEnum.ID;

                // Only the four frequent-environment slots trigger the rules; other enum combo
                // boxes share this handler without effect.
                if (prefId == "FrequentEnvironments1" ||
                    prefId == "FrequentEnvironments2" ||
                    prefId == "FrequentEnvironments3" ||
                    prefId == "FrequentEnvironments4")
                {
                    PreferencesViewModel.ApplyFrequentEnvironmentsProgramSlotRules();
                }
            }
        }
        #endregion
    }
}
