/*
 * Edits a patient's speech test values for left and right (SNR and WRN) under undo control. On
 * construction it switches the shared UndoRedo stack name to its own and records the four patient
 * properties in one transaction. PerformSave keeps the changes, restores the earlier stack name
 * and closes with true. Cancel, reached from PerformCancel and RevertChanges, undoes the
 * transaction while this stack is still active and then restores the name. ValidateInputs filters
 * keystrokes in the four text boxes, blocking input that is not an integer or lies out of range.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using Cyvezo.Fuse.UI.Popups.ViewModels;

namespace CyveZo.Fuse.UI.Popups.ViewModels
{
    public class SpeechTestResultsViewModel : PopupBaseViewModel
    {
        /// <summary>
        /// RollBackChanges undoes only while the active stack carries this name.
        /// </summary>
        public const string UndoStackName = "SpeechTestResults";

        /// <summary>
        /// These must equal the Name of the text boxes in the view, since ValidateInputs picks the
        /// range by comparing txtbox.Name with them.
        /// </summary>
        private const string RIGHT_SNR_TxtBox = "txtSNRRight";
        private const string LEFT_SNR_TxtBox = "txtSNRLeft";
        private const string RIGHT_WNR_TxtBox = "txtWRNRight";
        private const string LEFT_WNR_TxtBox = "txtWRNLeft";
        /// <summary>
        /// Limits are inclusive: SNR accepts -40 to 40 and WRN accepts 0 to 100.
        /// </summary>
        private const int MAX_SNR = 40;
        private const int MIN_SNR = -40;
        private const int MAX_WNR = 100;
        private const int MIN_WNR = 0;

        private readonly ISession _Session;
        private readonly IStringServiceManager _StringService;

        #region DependencyProperty Declarations

        /// <summary>
        /// CanSave returns this flag, so SaveCommand is enabled only while it is true.
        /// </summary>
        public static DependencyProperty IsDirtyProperty =
            DependencyProperty.Register(nameof(IsDirty), typeof(bool), typeof(SpeechTestResultsViewModel));

        public static DependencyProperty SaveCommandProperty = DependencyProperty.Register(nameof(SaveCommand),
            typeof(DelegateCommand), typeof(SpeechTestResultsViewModel));

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static DependencyProperty IsDescriptionVisibleProperty =
            DependencyProperty.Register(nameof(IsDescriptionVisible), typeof(bool),
                typeof(SpeechTestResultsViewModel), new PropertyMetadata(true));

        public static DependencyProperty CloseDialogCommandProperty =
            DependencyProperty.Register(nameof(CloseDialogCommand), typeof(DelegateCommand),
                typeof(SpeechTestResultsViewModel));

        #endregion

        #region Properties

        public bool IsDirty
        {
            get => (bool)GetValue(IsDirtyProperty);
            set => SetValue(IsDirtyProperty, value);
        }

        public DelegateCommand SaveCommand
        {
            get => (DelegateCommand)GetValue(SaveCommandProperty);
            set => SetValue(SaveCommandProperty, value);
        }

        public bool IsDescriptionVisible
        {
            get => (bool)GetValue(IsDescriptionVisibleProperty);
            set => SetValue(IsDescriptionVisibleProperty, value);
        }

        public DelegateCommand CloseDialogCommand
        {
            get => (DelegateCommand)GetValue(CloseDialogCommandProperty);
            set => SetValue(CloseDialogCommandProperty, value);
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Stack name in effect before the constructor switched it; PerformSave and Cancel put it
        /// back.
        /// </summary>
        private string _SavedStackName = string.Empty;

        #endregion

        #region Constructor

        public SpeechTestResultsViewModel(ISession session, IStringServiceManager strSvcMgr,
            DelegateCommand closeCommand) : base(strSvcMgr, closeCommand)
        {
            _Session = session;
            _StringService = strSvcMgr;

            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }

            // Without a close command no commands are built, and SaveCommand and
            // CloseDialogCommand stay null.
            if (closeCommand != null)
            {
                CreateCommands();
            }

            Initialize();
        }

        #endregion

        #region Initialization

        private void Initialize()
        {
            // The old name is saved before the switch, and the values are recorded only
            // afterwards, so the transaction lands on this dialog's stack.
            _SavedStackName = UndoRedo.StackName;
            UndoRedo.StackName = UndoStackName;

            CacheCurrentSpeechTestValues();
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        private void CreateCommands()
        {
            // Execute runs PerformSave, and CanSave decides whether the command is enabled.
            SaveCommand = new DelegateCommand(
                o => { PerformSave(); },
                o => CanSave(),
                null, null, null
            );

            CloseDialogCommand = new DelegateCommand(
                o => { PerformCancel(); }
            );
        }

        #endregion

        private bool CanSave()
        {
            return IsDirty;
        }

        /// <summary>
        /// Save only closes with true; the typed values were already applied, and the previous undo
        /// stack name is restored.
        /// </summary>
        public void PerformSave()
        {
            UndoRedo.StackName = _SavedStackName;
            CloseWindow(true);
        }

        public void PerformCancel()
        {
            Cancel();

            CloseWindow(false);
        }

        /// <summary>
        /// The finally block restores the stack name whatever happens during the rollback.
        /// </summary>
        private void Cancel()
        {
            try
            {
                RollBackChanges();
            }
            finally
            {
                UndoRedo.StackName = _SavedStackName;
            }
        }

        private void CacheCurrentSpeechTestValues()
        {
            // StartTransaction returns a marker that EndTransaction needs in order to close this
            // same transaction.
            var startedAt = UndoRedo.StartTransaction("Change SpeechTestResults");

            var patient = _Session.Patient;
            UndoRedo.Record(patient, "SNRLeft");
            UndoRedo.Record(patient, "SNRRight");
            UndoRedo.Record(patient, "WRNLeft");
            UndoRedo.Record(patient, "WRNRight");

            UndoRedo.EndTransaction(startedAt);
        }

        private void RollBackChanges()
        {
            try
            {
                // If something else has switched the stack name, the undo is skipped so that it
                // cannot undo a change that is not this dialog's.
                if (UndoRedo.StackName.Equals(UndoStackName))
                {
                    UndoRedo.UndoChange();
                }
            }
            catch (Exception ex)
            {
                // The exception is handled and not rethrown, so Cancel still restores the stack
                // name and PerformCancel still closes the window.
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Setting e.Handled to true blocks the typed text. The checks join the new text onto the
        /// end of the box text, whatever the caret position.
        /// </summary>
        public void ValidateInputs(TextBox txtbox, TextCompositionEventArgs e)
        {
            // An optional leading minus followed by digits only: for example "4a" or "12-" is
            // blocked.
            if (!Regex.IsMatch(txtbox.Text + e.Text, @"^-?\d*$"))
            {
                e.Handled = true;
            }
            else if ((txtbox.Text + e.Text).Length >= 2)
            {
                // Clearing the selection changes txtbox.Text before parsing; for example, with
                // "35" fully selected, typing "7" parses "7" = 7, not 357.
                if (!string.IsNullOrEmpty(txtbox.SelectedText))
                    txtbox.SelectedText = "";

                var value = double.Parse((e.Text.Trim() == "-" ? e.Text + txtbox.Text : txtbox.Text + e.Text),
                    CultureInfo.InvariantCulture);

                // Validate SNR boundaries.
                if (txtbox.Name == RIGHT_SNR_TxtBox || txtbox.Name == LEFT_SNR_TxtBox)
                {
                    // Example: the SNR box holds "-4" and "5" is typed; -45 is below -40, so it is
                    // blocked.
                    if (value < MIN_SNR || value > MAX_SNR)
                    {
                        e.Handled = true;
                    }
                }

                // Validate WNR boundaries.
                if (txtbox.Name != RIGHT_WNR_TxtBox && txtbox.Name != LEFT_WNR_TxtBox) return;
                // Example: "10" plus "0" gives 100, which passes; "10" plus "1" gives 101, which
                // is blocked.
                if (!(value < MIN_WNR) && !(value > MAX_WNR)) return;
                e.Handled = true;
            }
            else e.Handled = false;
        }

        #region Override

        /// <summary>
        /// Reverts the same way as Cancel but does not close the window.
        /// </summary>
        public override void RevertChanges()
        {
            Cancel();
        }

        /// <summary>
        /// Dispose does not restore the undo stack name; only PerformSave and Cancel do that.
        /// </summary>
        public override void Dispose()
        {
            DisposeCommands();

            RemoveStrings(typeof(RunTimeStringIDs));
        }

        private void DisposeCommands()
        {
            SaveCommand = null;
            CloseDialogCommand = null;
        }

        #endregion

        #region String IDs

        /// <summary>
        /// Each entry pairs a key with an ObjectName whose text repeats the key, built with -1L.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Cancel =
                new Tuple<string, ObjectName>("Cancel", new ObjectName(-1L, "Cancel"));

            public static readonly Tuple<string, ObjectName> Save =
                new Tuple<string, ObjectName>("Save", new ObjectName(-1L, "Save"));

            public static readonly Tuple<string, ObjectName> SpeechDescription =
                new Tuple<string, ObjectName>("SpeechDescription", new ObjectName(-1L, "SpeechDescription"));

            public static readonly Tuple<string, ObjectName> SpeechTestDate =
                new Tuple<string, ObjectName>("SpeechTestDate", new ObjectName(-1L, "SpeechTestDate"));

            public static readonly Tuple<string, ObjectName> SNR =
                new Tuple<string, ObjectName>("SNR", new ObjectName(-1L, "SNR"));

            public static readonly Tuple<string, ObjectName> WRN =
                new Tuple<string, ObjectName>("WRN", new ObjectName(-1L, "WRN"));

            public static readonly Tuple<string, ObjectName> SNRToolTip =
                new Tuple<string, ObjectName>("SNRToolTip", new ObjectName(-1L, "SNRToolTip"));

            public static readonly Tuple<string, ObjectName> WRNToolTip =
                new Tuple<string, ObjectName>("WRNToolTip", new ObjectName(-1L, "WRNToolTip"));

            public static readonly Tuple<string, ObjectName> Speech =
                new Tuple<string, ObjectName>("Speech", new ObjectName(-1L, "Speech"));

            public static readonly Tuple<string, ObjectName> Right =
                new Tuple<string, ObjectName>("Right", new ObjectName(-1L, "Right"));

            public static readonly Tuple<string, ObjectName> Left =
                new Tuple<string, ObjectName>("Left", new ObjectName(-1L, "Left"));
        }

        /// <summary>
        /// Maps the same keys to string IDs, which AddStrings registers with the string service at
        /// run time.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Cancel = "2190";
            public const string Save = "2184";
            public const string SpeechDescription = "3741";
            public const string SpeechTestDate = "3742";
            public const string SNR = "1893";
            public const string WRN = "1894";
            public const string SNRToolTip = "4987";
            public const string WRNToolTip = "4988";
            public const string Speech = "1524";
            public const string Left = "329";
            public const string Right = "330";
        }

        #endregion
    }
}
