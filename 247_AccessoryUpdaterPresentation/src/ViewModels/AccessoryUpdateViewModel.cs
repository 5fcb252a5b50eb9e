/*
 * Drives the accessory firmware update screen. It reads the connected accessory's name, serial and
 * versions from an IAccessoryUpdateController, picks a display state (nothing connected, up to
 * date, update available, updating, failed or complete) and exposes it as bindable flags and
 * texts. Controller events feed it: connection changes reload accessory data and rebuild the
 * display, progress events move Progress, and completion either shows the result or escalates a
 * failed partial update to a full one. Exit, Update and Restore commands depend on the
 * controller's IsUpdating and BlockAllAction flags. Callers must call LoadInitialAccessory after
 * construction, and disposing the view model disposes the controller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using AccessoryUpdater.Presentation.Interfaces;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace AccessoryUpdater.Presentation.ViewModels
{
    public class AccessoryUpdateViewModel : ViewModelBase, IAccessoryUpdateViewModel
    {
        /// <summary>
        /// Set when a device named with "SpouseM" reports no version. Each load of accessory
        /// information sets or clears it again for the device now connected.
        /// </summary>
        private bool _IsNewSpouseMic;

        private readonly ArgumentValidator _Validator = new ArgumentValidator();
        private readonly IAccessoryUpdateController _Controller;
        private readonly ILogger _Logger;
        #region Private Members

        /// <summary>
        /// Version the controller offered at the last load; once an update completes successfully
        /// it is shown as the accessory version.
        /// </summary>
        private Version _AvailableVersion;
        private Version _DeviceVersion;
        /// <summary>
        /// True while the running update is a full one (restore or fallback);
        /// Controller_UpdateComplete reads it to decide whether a failure ends in the error display
        /// or triggers a full retry.
        /// </summary>
        private bool _IsFullUpdate;
        private readonly IEnumerable<AccessoryIdentifier> _AccessoryIdentifiers;

        private string _AccessoryKey;
        private ObjectName _AccessoryName;
        private ObjectName _AccessoryType;
        private ObjectName _AccessorySerial;
        private ObjectName _AccessoryVersion;
        private ObjectName _SuggestedActionText;
        private ObjectName _SuggestedActionSubTextA;
        private ObjectName _SuggestedActionSubTextB;
        private ObjectName _UpdateButtonMessage;
        private int _Progress;
        private bool _DisplayOk;
        private bool _DisplayWarning;
        private bool _DisplayError;
        private bool _DisplayProgress;
        private bool _DisplayUpdateButton;
        private bool _DisplayCheckForUpdatesButton;
        private bool _DisplayRetryButton;
        private bool _HighlightSubText;
        private bool _Shaded;
        #endregion

        #region Constructor

        /// <summary>
        /// A null argument is rejected by the validator before any state is set. Events are hooked
        /// before commands and strings are registered. No accessory data is read here, so display
        /// properties keep their defaults until LoadInitialAccessory runs.
        /// </summary>
        public AccessoryUpdateViewModel(IAccessoryUpdateController updateController, IStringServiceManager stringService, IEnumerable<AccessoryIdentifier> accessoryIdentifiers, ILogger logger) : base(stringService)
        {
            _Validator.VerifyParamsNonNull(updateController, stringService, accessoryIdentifiers, logger);
            _Controller = updateController;
            _Logger = logger;
            _AccessoryIdentifiers = accessoryIdentifiers;
            _IsNewSpouseMic = false;
            RegisterEvents();
            AddCommands();
            AddStrings(typeof(LocalStrings));
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// True when Restore must stay unavailable. ClearVisualState clears it and the Show methods
        /// set it, for example when no repair package exists. Its setter raises no change
        /// notification, and CanExecuteRestore reads it directly.
        /// </summary>
        public bool DisableRestoreButton { get;  private set; }
        /// <summary>
        /// Read live from the controller rather than cached, so every read reflects the current
        /// update.
        /// </summary>
        public bool IsUpdating { get { return _Controller.IsUpdating; }  }
        public string AccessoryKey
        {
            get { return _AccessoryKey; }
            set { _AccessoryKey = value; RaisePropertyChanged(() => AccessoryKey); }
        }

        public ObjectName AccessoryName
        {
            get { return _AccessoryName; }
            set { _AccessoryName = value; RaisePropertyChanged(() => AccessoryName); }
        }

        public ObjectName AccessoryType
        {
            get { return _AccessoryType; }
            set { _AccessoryType = value; RaisePropertyChanged(() => AccessoryType); }
        }

        public ObjectName AccessorySerial
        {
            get { return _AccessorySerial; }
            set { _AccessorySerial = value; RaisePropertyChanged(() => AccessorySerial); }
        }

        public ObjectName AccessoryVersion
        {
            get { return _AccessoryVersion; }
            set { _AccessoryVersion = value; RaisePropertyChanged(() => AccessoryVersion); }
        }

        public ObjectName SuggestedActionText
        {
            get { return _SuggestedActionText; }
            set { _SuggestedActionText = value; RaisePropertyChanged(() => SuggestedActionText); }
        }

        public ObjectName SuggestedActionSubTextA
        {
            get { return _SuggestedActionSubTextA; }
            set { _SuggestedActionSubTextA = value; RaisePropertyChanged(() => SuggestedActionSubTextA); }
        }

        public ObjectName SuggestedActionSubTextB
        {
            get { return _SuggestedActionSubTextB; }
            set { _SuggestedActionSubTextB = value; RaisePropertyChanged(() => SuggestedActionSubTextB); }
        }

        public ObjectName UpdateButtonMessage
        {
            get { return _UpdateButtonMessage; }
            set { _UpdateButtonMessage = value; RaisePropertyChanged(() => UpdateButtonMessage); }
        }

        /// <summary>
        /// Set from UpdateProgress events and reset to 0 when an update completes.
        /// </summary>
        public int Progress
        {
            get { return _Progress; }
            set { _Progress = value; RaisePropertyChanged(() => Progress); }
        }

        public bool DisplayOk
        {
            get { return _DisplayOk; }
            private set { _DisplayOk = value; RaisePropertyChanged(() => DisplayOk); }
        }

        public bool DisplayWarning
        {
            get { return _DisplayWarning; }
            private set { _DisplayWarning = value; RaisePropertyChanged(() => DisplayWarning); }
        }

        public bool DisplayError
        {
            get { return _DisplayError; }
            private set { _DisplayError = value; RaisePropertyChanged(() => DisplayError); }
        }

        public bool DisplayProgress
        {
            get { return _DisplayProgress; }
            private set { _DisplayProgress = value; RaisePropertyChanged(() => DisplayProgress); }
        }

        public bool DisplayUpdateButton
        {
            get { return _DisplayUpdateButton; }
            private set { _DisplayUpdateButton = value; RaisePropertyChanged(() => DisplayUpdateButton); }
        }

        public bool DisplayCheckForWebUpdatesButton
        {
            get { return _DisplayCheckForUpdatesButton; }
            private set
            {
                _DisplayCheckForUpdatesButton = value; RaisePropertyChanged(() => DisplayCheckForWebUpdatesButton);
            }
        }

        public bool DisplayRetryButton
        {
            get { return _DisplayRetryButton; }
            private set { _DisplayRetryButton = value; RaisePropertyChanged(() => DisplayRetryButton); }
        }

        public bool HighlightSubText
        {
            get { return _HighlightSubText; }
            set { _HighlightSubText = value; RaisePropertyChanged(() => HighlightSubText); }
        }

        public bool Shaded
        {
            get { return _Shaded; }
            set { _Shaded = value; RaisePropertyChanged(() => Shaded); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// All three commands are unavailable while the controller reports an update running;
        /// Restore has further conditions in CanExecuteRestore.
        /// </summary>
        private void AddCommands()
        {
            Commands.Add(CommandKeys.Exit, new DelegateCommand(o => ExecuteExit(), o => CanExecute()));

            Commands.Add(CommandKeys.Update, new DelegateCommand(o => ExecuteUpdate(), o => CanExecute()));

            Commands.Add(CommandKeys.Restore, new DelegateCommand(o => ExecuteRestore(),
                o => CanExecuteRestore()));
        }

        /// <summary>
        /// Starts a partial update, with false as the first argument. If the controller throws at
        /// once, a full update is tried instead; a failure reported later through UpdateComplete
        /// gets the same single escalation there.
        /// </summary>
        public void ExecuteUpdate()
        {
            ShowUpdating();

            // Must be set before calling Update so that Controller_UpdateComplete treats a failure
            // as a partial attempt.
            _IsFullUpdate = false;
            try
            {
                _Controller.Update(_IsFullUpdate, true);
            }
            catch
            {
                ExecuteFullUpdate();
            }
        }

        /// <summary>
        /// Example: a device that is up to date but has no repair package gets DisableRestoreButton
        /// true from ShowUpToDate, so this returns false even when nothing is updating.
        /// </summary>
        public bool CanExecuteRestore()
        {
            return !_Controller.IsUpdating && !_Controller.BlockAllAction && !DisableRestoreButton;
        }

        /// <summary>
        /// Restore runs a full update directly. Because _IsFullUpdate is true, a failure, whether
        /// thrown here or reported by UpdateComplete, goes straight to the failure display with no
        /// further retry.
        /// </summary>
        public void ExecuteRestore()
        {
            ShowUpdating();

            _IsFullUpdate = true;
            try
            {
                _Controller.Update(_IsFullUpdate, true);
            }
            catch
            {
                ShowUpdateFail();
            }
        }

        private bool CanExecute()
        {
            return !_Controller.IsUpdating;
        }

        /// <summary>
        /// The order matters: DetermineVisualState relies on _IsNewSpouseMic as
        /// LoadAccessoryInformation sets it.
        /// </summary>
        public void LoadInitialAccessory()
        {
            LoadAccessoryInformation();
            DetermineVisualState();
        }

        /// <summary>
        /// Serves as the fallback after a failed partial update and does not call ShowUpdating
        /// itself. An exception thrown here ends in the failure display.
        /// </summary>
        private void ExecuteFullUpdate()
        {
            _IsFullUpdate = true;
            try
            {
                _Controller.Update(_IsFullUpdate, true);
            }
            catch
            {
                ShowUpdateFail();
            }
        }

        /// <summary>
        /// Closes the application's main window when there is one; the command's CanExecute keeps
        /// this from running during an update.
        /// </summary>
        private void ExecuteExit()
        {
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// Shared handler for device arrival, removal and successful connection: each reloads
        /// accessory data and rebuilds the display from a cleared state.
        /// </summary>
        private void Controller_ConnectionChanged(object sender, System.EventArgs e)
        {
            LoadAccessoryInformation();
            DetermineVisualState();
        }

        /// <summary>
        /// A null argument or a null Value counts as success.
        /// </summary>
        private void Controller_UpdateComplete(object sender, EventArgs<Exception> e)
        {
            DisplayProgress = false;
            Progress = 0;

            // Failure trace: a partial update fails while _IsFullUpdate is false, so
            // ExecuteFullUpdate runs. If that full update then fails, _IsFullUpdate is true and
            // the error display with the retry button is shown.
            if (e != null && e.Value != null)
            {
                if (_IsFullUpdate)
                {
                    ShowUpdateFail();
                }
                else
                {
                    ExecuteFullUpdate();
                }
            }
            else
            {
                ShowUpdateComplete();
                // After success the offered version is displayed as the device's version, or empty
                // text if none was known.
                var versionString = _AvailableVersion != null ? _AvailableVersion.ToString() : string.Empty;
                AccessoryVersion = new ObjectName(-1, versionString);
            }

            // Asks WPF's CommandManager to raise RequerySuggested, so commands listening to it
            // re-check CanExecute now that IsUpdating has changed.
            CommandManager.InvalidateRequerySuggested();
        }

        private void Controller_UpdateProgress(object sender, EventArgs<int> e)
        {
            Progress = e.Value;
        }

        private void LoadAccessoryInformation()
        {
            // Any count other than exactly one, including zero or two, shows the nothing-connected
            // display. Reading still continues below, and both callers then run
            // DetermineVisualState, which clears and rebuilds the display.
            if(_Controller.GetConnectedDeviceCount() != 1)
            {
                ClearVisualState();
                ShowNothingConnected();
            }

            try
            {
                // Identifier, serial and version are copied into bindable properties; a missing
                // version is shown as empty text rather than null.
                var accessory = GetAccessoryIdentifier();
                AccessoryKey = accessory.IdentifierString;
                AccessoryName = accessory.DeviceName;
                UpdateButtonMessage = accessory.EstimatedMinutes;

                AccessorySerial = new ObjectName(-1, _Controller.AccessorySerialNumber);

                if (_Controller.AccessoryVersion != null)
                {
                    AccessoryVersion = new ObjectName(-1, _Controller.AccessoryVersion.ToString());
                }
                else
                {
                    AccessoryVersion = new ObjectName(-1, string.Empty);
                }

                _DeviceVersion = _Controller.AccessoryVersion;

                // This name check is case-sensitive, unlike the matching in
                // GetAccessoryIdentifier, and only the other branch refreshes _AvailableVersion
                // from the controller.
                if (_DeviceVersion == null && _Controller.AccessoryName.Contains("SpouseM"))
                {
                    _IsNewSpouseMic = true;
                }
                else
                {
                    _IsNewSpouseMic = false;
                    _AvailableVersion = _Controller.AvailableVersion;
                }
            }
            catch
            {
                // Any exception while reading resets every accessory field, so no values from a
                // previously connected device remain and the display falls back to the
                // controller's update state.
                AccessoryKey = null;
                AccessoryName = null;
                UpdateButtonMessage = null;
                AccessorySerial = null;
                AccessoryVersion = null;
                _DeviceVersion = null;
                _AvailableVersion = null;
                _IsNewSpouseMic = false;
            }
        }

        /// <summary>
        /// Rebuilds the display from a cleared state. With the SpouseM flag set, it shows up to
        /// date with Restore disabled. Otherwise the controller's state picks the display, and any
        /// state not listed here leaves the cleared display with no message.
        /// </summary>
        private void DetermineVisualState()
        {
            ClearVisualState();

            if(_IsNewSpouseMic)
            {
                ShowUpToDate(false);
            }
            else
            {
                AccessoryUpdateState state = _Controller.GetUpdateState();

                bool repairPackageExists = false;
                // The repair-package query is skipped for PreUpdateTestDisabled, which shows the
                // nothing-connected display anyway.
                if (state != AccessoryUpdateState.PreUpdateTestDisabled)
                {
                    // A repair package is what makes Restore available in the up-to-date and
                    // update-available displays.
                    repairPackageExists = _Controller.DoesRepairpackageExist();
                }

                if (state == AccessoryUpdateState.NothingConnected || state == AccessoryUpdateState.PreUpdateTestDisabled)
                {
                    ShowNothingConnected();
                }
                else if (state == AccessoryUpdateState.UpToDate || state == AccessoryUpdateState.PreUpdateTestPassed)
                {
                    ShowUpToDate(repairPackageExists);
                }
                else if (state == AccessoryUpdateState.UpdateAvailable)
                {
                    ShowUpdateAvailable(repairPackageExists);
                }
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Matches the controller's accessory name against each identifier, ignoring case, and
        /// returns the first identifier whose IdentifierString the name contains, so the order of
        /// the injected sequence decides between several matches. Example: the name "Headset Pro 2"
        /// with identifiers "speaker" and "headset" gives the "headset" entry. A null or empty
        /// name, or no match, yields a new default AccessoryIdentifier; only the no-match case is
        /// logged.
        /// </summary>
        private AccessoryIdentifier GetAccessoryIdentifier()
        {
            string lowerName = _Controller.AccessoryName;

            if (string.IsNullOrEmpty(lowerName))
            {
                return new AccessoryIdentifier();
            }

            foreach (var iden in _AccessoryIdentifiers)
            {
                if (lowerName.ToLowerInvariant().Contains(iden.IdentifierString.ToLowerInvariant()))
                {
                    return iden;
                }
            }

            _Logger.LogData(string.Format("The accessory {0} was not properly identified in AccessoryUpdateViewModel.GetAccessoryIdentifier.", lowerName));
            return new AccessoryIdentifier();
        }

        /// <summary>
        /// Resets the flags, texts and DisableRestoreButton but not DisplayProgress or Progress,
        /// which ShowUpdating, ShowUpdateFail and Controller_UpdateComplete handle.
        /// </summary>
        private void ClearVisualState()
        {
            HighlightSubText = false;
            DisableRestoreButton = false;
            DisplayCheckForWebUpdatesButton = false;
            DisplayUpdateButton = false;
            DisplayRetryButton = false;
            DisplayError = false;
            DisplayWarning = false;
            DisplayOk = false;
            SuggestedActionText = new ObjectName(-1, string.Empty);
            SuggestedActionSubTextA = new ObjectName(-1, string.Empty);
            SuggestedActionSubTextB = new ObjectName(-1, string.Empty);
        }

        private void ShowNothingConnected()
        {
            DisableRestoreButton = true;
            DisplayWarning = true;
            SuggestedActionText = GetString(LocalStrings.NoConnectedDevices);
        }

        private void ShowUpToDate(bool CanRestore)
        {
            DisableRestoreButton = !CanRestore;
            DisplayOk = true;
            SuggestedActionText = GetString(LocalStrings.UpToDate);
        }

        /// <summary>
        /// The version line is filled only when the controller knows an available version;
        /// otherwise both sub-texts stay empty from ClearVisualState.
        /// </summary>
        private void ShowUpdateAvailable(bool CanRestore)
        {
            DisableRestoreButton = !CanRestore;
            DisplayWarning = true;
            SuggestedActionText = GetString(LocalStrings.UpdateAvailable);

            if(_Controller.AvailableVersion != null)
            {
                SuggestedActionSubTextA = GetString(LocalStrings.VersionTitle);
                SuggestedActionSubTextB = new ObjectName(-1, _Controller.AvailableVersion.ToString());
            }
            DisplayUpdateButton = true;
        }

        /// <summary>
        /// Highlights the do-not-disconnect sub-text and shows the progress bar for the running
        /// update.
        /// </summary>
        private void ShowUpdating()
        {
            ClearVisualState();

            HighlightSubText = true;
            SuggestedActionText = GetString(LocalStrings.UpdatingFirmware);
            SuggestedActionSubTextA = GetString(LocalStrings.DoNotDisconnect);
            DisplayUpdateButton = false;
            DisplayProgress = true;
        }

        /// <summary>
        /// Shows the error display with the retry button. Restore stays disabled until
        /// ClearVisualState runs again, for example on a connection change.
        /// </summary>
        private void ShowUpdateFail()
        {
            ClearVisualState();
            DisplayRetryButton = true;
            DisableRestoreButton = true;
            DisplayError = true;
            SuggestedActionText = GetString(LocalStrings.UpdateFailed);
            SuggestedActionSubTextA = GetString(LocalStrings.UpdateFailedSubText);

            DisplayProgress = false;
        }

        private void ShowUpdateComplete()
        {
            ClearVisualState();
            DisplayOk = true;
            SuggestedActionText = GetString(LocalStrings.UpdateComplete);
            SuggestedActionSubTextA = GetString(LocalStrings.OkToDisconnect);
        }

        /// <summary>
        /// The handlers stay attached for the controller's lifetime; the controller itself is
        /// disposed in ReleaseManagedResources.
        /// </summary>
        private void RegisterEvents()
        {
            _Controller.UpdateProgress += Controller_UpdateProgress;
            _Controller.UpdateComplete += Controller_UpdateComplete;
            _Controller.DeviceArrived += Controller_ConnectionChanged;
            _Controller.DeviceRemoved += Controller_ConnectionChanged;
            _Controller.SuccessfulConnect += Controller_ConnectionChanged;
        }

        #endregion

        #region Base Class OverRides
        /// <summary>
        /// Disposes the injected controller, so this view model owns it, and the controller must
        /// not be used elsewhere afterwards.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            _Controller.Dispose();
            base.ReleaseManagedResources();
        }
        #endregion

        /// <summary>
        /// String-service keys passed to GetString; the constructor passes this type to AddStrings.
        /// </summary>
        static class LocalStrings
        {
            public const string Exit                           = "3014";
            public const string Restore                        = "6755";
            public const string Update                         = "6733";
            public const string VersionTitle                   = "6730";
            public const string SerialTitle                    = "6729";
            public const string WindowTitle                    = "6727";
            public const string AccessoryTitle                 = "6728";
            public const string UpdateComplete                 = "6737";
            public const string OkToDisconnect                 = "6738";
            public const string DoNotDisconnect                = "6736";
            public const string UpdatingFirmware               = "6735";
            public const string UpdateFailed                   = "6739";
            public const string UpdateFailedSubText            = "6740";
            public const string CannotConnect                  = "6741";
            public const string NewVersionRequired             = "6742";
            public const string UpToDate                       = "6731";
            public const string UpdateAvailable                = "6732";
            public const string ClosingApplication             = "6754";
            public const string Retry                          = "6756";       
            public const string NoConnectedDevices = "6759";

        }

        #region IAccessoryUpdateViewModel Implementation

        /// <summary>
        /// These explicit implementations forward to the ViewModelBase members, so callers holding
        /// only the interface can add strings and reach the command table.
        /// </summary>
        void IAccessoryUpdateViewModel.AddStrings(Type constantClass)
        {
            AddStrings(constantClass);
        }

        BindableCommandHash IAccessoryUpdateViewModel.Commands { get { return Commands; } }

        #endregion
    }
}
