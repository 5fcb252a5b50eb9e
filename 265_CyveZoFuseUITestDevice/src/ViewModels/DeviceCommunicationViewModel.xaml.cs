/*
 * Keeps a WPF view model's picture of one product's connection and test-settings work in step with
 * the framework controller. When built with a product, it copies the name and serial number,
 * builds a filtered, cloned preference list from the session and subscribes eleven controller
 * handlers; Dispose removes the same eleven. Each handler checks the ear side (the product's own
 * side or BOTH_EARS, except detection). It then maps the started or completed event, plus the
 * CommunicationStatusMessage in the result, onto DeviceState, ShowTestPreferences and
 * ShowWarningIfExit. Which string table is handed to AddStrings depends on whether the view model
 * runs in the designer.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.TestDevice.Common;
using System;
using System.Linq;
using System.Windows;

namespace CyveZo.Fuse.UI.TestDevice.ViewModels
{
    /// <summary>
    /// StateMachine, IsInDesignMode, AddStrings and base.Dispose are used here but not declared in
    /// this class; they come through ConnectionBaseViewModel.
    /// </summary>
    public class DeviceCommunicationViewModel : ConnectionBaseViewModel
    {
        /// <summary>
        /// Holds only string IDs, handed to AddStrings by InitializeRunTimeFields; each field name
        /// has a counterpart with the same name in DesignTimeStringIDs.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string SerialNo = "8285";
            public static readonly string InstrumentReady = "8289";
            public static readonly string ReconnectDevice = "8292";
            public static readonly string Disconnected = "8294";
            public static readonly string SaveToInstrument = "8295";
            public static readonly string Error = "8352";
            public static readonly string Rebooting = "8401";
            public static readonly string Reconnecting = "8402";
            public static readonly string Detected = "8403";
            public static readonly string Detecting = "8404";
            public static readonly string Connected = "8406";
            public static readonly string OpenCloseBattery = "8426";
        }

        /// <summary>
        /// Handed to AddStrings when IsInDesignMode is true; each entry pairs the key name with an
        /// ObjectName that carries -1 and the literal text inline.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<String, ObjectName> SerialNo = new Tuple<string, ObjectName>("SerialNo", new ObjectName(-1, "Serial No: "));
            public static readonly Tuple<String, ObjectName> InstrumentReady = new Tuple<string, ObjectName>("InstrumentReady", new ObjectName(-1, "Instrument Ready For Test Settings"));
            public static readonly Tuple<String, ObjectName> ReconnectDevice = new Tuple<string, ObjectName>("ReconnectDevice", new ObjectName(-1, "Reconnect Device"));
            public static readonly Tuple<String, ObjectName> Disconnected = new Tuple<string, ObjectName>("Disconnected", new ObjectName(-1, "Disconnected"));
            public static readonly Tuple<String, ObjectName> SaveToInstrument = new Tuple<string, ObjectName>("SaveToInstrument", new ObjectName(-1, "Save to Instrument"));
            public static readonly Tuple<String, ObjectName> Error = new Tuple<string, ObjectName>("Error", new ObjectName(-1, "Error"));
            public static readonly Tuple<String, ObjectName> Rebooting = new Tuple<string, ObjectName>("Rebooting", new ObjectName(-1, "Rebooting"));
            public static readonly Tuple<String, ObjectName> Reconnecting = new Tuple<string, ObjectName>("Reconnecting", new ObjectName(-1, "Reconnecting"));
            public static readonly Tuple<String, ObjectName> Detected = new Tuple<string, ObjectName>("Detected", new ObjectName(-1, "Detected"));
            public static readonly Tuple<String, ObjectName> Detecting = new Tuple<string, ObjectName>("Detecting", new ObjectName(-1, "Detecting"));
            public static readonly Tuple<String, ObjectName> Connected = new Tuple<string, ObjectName>("Connected", new ObjectName(-1, "Connected"));
            public static readonly Tuple<String, ObjectName> OpenCloseBattery = new Tuple<string, ObjectName>("OpenCloseBattery", new ObjectName(-1, "Please Open/Close battery door to reboot"));
        }

        #region DependencyProperties

        /// <summary>
        /// Registered without metadata, so it reads null until InitializePreferences or a
        /// successful backup transfer assigns a list.
        /// </summary>
        public static readonly DependencyProperty PreferencesProperty = DependencyProperty.Register("Preferences", typeof(ObservableList<Preference>),
            typeof(DeviceCommunicationViewModel));

        /// <summary>
        /// Read/Write <see cref="ObservableList&lt;Preference&gt;"/> 
        /// </summary>
        public ObservableList<Preference> Preferences
        {
            get { return (ObservableList<Preference>)GetValue(PreferencesProperty); }
            set { SetValue(PreferencesProperty, value); }
        }

        /// <summary>
        /// Defaults to false; a backup transfer start and a successful restore hide the list, while
        /// a successful backup, a restore start or a failed restore show it.
        /// </summary>
        public static readonly DependencyProperty ShowTestPreferencesProperty = DependencyProperty.Register("ShowTestPreferences", typeof(bool),
            typeof(DeviceCommunicationViewModel));

        public bool ShowTestPreferences
        {
            get { return (bool)GetValue(ShowTestPreferencesProperty); }
            set { SetValue(ShowTestPreferencesProperty, value); }
        }
       
        /// <summary>
        /// Set by the controller handlers below; with no metadata it starts at the enum's default
        /// value.
        /// </summary>
        public static readonly DependencyProperty DeviceStateProperty = DependencyProperty.Register("DeviceState", typeof(DeviceCommunicationState),
            typeof(DeviceCommunicationViewModel));

        public DeviceCommunicationState DeviceState
        {
            get { return (DeviceCommunicationState)GetValue(DeviceStateProperty); }
            set { SetValue(DeviceStateProperty, value); }
        }

        #endregion DependencyProperties
        
        /// <summary>
        /// Null when the parameterless constructor is used; InitializeViewModel then returns early
        /// and no handlers are subscribed.
        /// </summary>
        private ActiveProduct _Product;
        private ISession _Session;

        public string Name { get; set; }
        public string SerialNo { get; set; }

        /// <summary>
        /// Asks the controller about the product's ear side on every read, so it needs a non-null
        /// product.
        /// </summary>
        public bool IsReadyForTest
        {
            get
            {
                return StateMachine.FrameworkController.IsReadyForTest(_Product.EarSide);
            }
        }

        public bool IsRestored
        {
            get
            {
                return StateMachine.FrameworkController.IsRestored(_Product.EarSide);
            }
        }

        /// <summary>
        /// Set true once any backup transfer completes for this side, success or failure, and
        /// cleared only by a successful restore or by Dispose.
        /// </summary>
        public bool ShowWarningIfExit { get; private set; }

        /// <summary>
        /// Passes null for product, session, string service and state machine.
        /// </summary>
        public DeviceCommunicationViewModel()
            : this(null, null, null, null)
        {
        }

        public DeviceCommunicationViewModel(ActiveProduct product, ISession session, 
            IStringServiceManager stringService, StateMachine stateMachine) : base(stringService, stateMachine)
        {
            _Product = product;
            _Session = session;
            
            // Runs before the string setup; with a product it copies name and serial, builds
            // preferences and hooks the controller events.
            InitializeViewModel();

            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }

        /// <summary>
        /// The ear side arrives as the sender; a sender of any other type is ignored. Starting a
        /// transfer hides the preference list and shows Processing.
        /// </summary>
        private void FrameworkController_BackupTransferTestSettingsStarted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if(sender is EarSide)
            {
                if((EarSide)sender == EarSide.BOTH_EARS || (EarSide)sender == _Product.EarSide)
                {
                    ShowTestPreferences = false;
                    DeviceState = DeviceCommunicationState.Processing;
                }
            }
        }

        private void FrameworkController_BackupTransferTestSettingsCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (sender is EarSide)
            {
                if ((EarSide)sender == EarSide.BOTH_EARS || (EarSide)sender == _Product.EarSide)
                {
                    // after test settings sent, just make sure user exit properly to save information
                    ShowWarningIfExit = true;
                 
                    // e.Result is cast to CommunicationStatusMessage; results other than the two
                    // listed leave DeviceState unchanged, although the warning flag has already
                    // been set.
                    switch ((CommunicationStatusMessage)e.Result)
                    {
                        case CommunicationStatusMessage.Success:
                            DeviceState = DeviceCommunicationState.Connected;
                            // Success replaces the list with the controller's test preferences for
                            // this ear and shows it.
                            Preferences = new ObservableList<Preference>(StateMachine.FrameworkController.GetTestPreferences(_Product.EarSide));
                            ShowTestPreferences = true;
                            break;
                        case CommunicationStatusMessage.GeneralFailure:
                            DeviceState = DeviceCommunicationState.Error;
                            break;
                    }
                }
            }
        }

        private void FrameworkController_RebootStarted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (sender is EarSide)
            {
                if ((EarSide)sender == EarSide.BOTH_EARS || (EarSide)sender == _Product.EarSide)
                {
                    DeviceState = DeviceCommunicationState.Rebooting;
                }
            }
        }

        private void FrameworkController_RebootCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (sender is EarSide)
            {
                if ((EarSide)sender == EarSide.BOTH_EARS || (EarSide)sender == _Product.EarSide)
                {
                    // A successful reboot leaves the view Disconnected and a failed one
                    // FailedReboot; any other result keeps Rebooting.
                    switch ((CommunicationStatusMessage)e.Result)
                    {
                        case CommunicationStatusMessage.Success:
                            DeviceState = DeviceCommunicationState.Disconnected;
                            break;
                        case CommunicationStatusMessage.GeneralFailure:
                            DeviceState = DeviceCommunicationState.FailedReboot;
                            break;
                    }
                }
            }
        }

        private void FrameworkController_RestoreSettingsStarted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (sender is EarSide)
            {
                if ((EarSide)sender == EarSide.BOTH_EARS || (EarSide)sender == _Product.EarSide)
                {
                    // Restore start shows the preferences while Processing, the opposite of a
                    // backup transfer start.
                    ShowTestPreferences = true;
                    DeviceState = DeviceCommunicationState.Processing;
                }
            }
        }

        private void FrameworkController_RestoreSettingsCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (sender is EarSide)
            {
                if ((EarSide)sender == EarSide.BOTH_EARS || (EarSide)sender == _Product.EarSide)
                {
                    switch ((CommunicationStatusMessage)e.Result)
                    {
                        // Only a successful restore reaches Completed and clears
                        // ShowWarningIfExit; a failure keeps the list visible under Error, and
                        // other results change nothing.
                        case CommunicationStatusMessage.Success:
                            DeviceState = DeviceCommunicationState.Completed;
                            ShowTestPreferences = false;
                            ShowWarningIfExit = false;
                            break;
                        case CommunicationStatusMessage.GeneralFailure:
                            DeviceState = DeviceCommunicationState.Error;
                            ShowTestPreferences = true;
                            break;
                    }
                }
            }
        }

        private void FrameworkController_DetectStarted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (sender is EarSide)
            {
                if ((EarSide)sender == EarSide.BOTH_EARS || (EarSide)sender == _Product.EarSide)
                {
                    DeviceState = DeviceCommunicationState.Detecting;
                }
            }
        }

        private void FrameworkController_DetectCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (sender is EarSide)
            {
                // Unlike the other handlers, BOTH_EARS is not accepted here; only a detection
                // reported for this product's own side counts.
                if ((EarSide)sender == _Product.EarSide) // ONLY ONE EAR IS DETECTED
                {
                    // The outcome also depends on _Product.IsConnected: for example,
                    // GeneralFailure with the product still connected gives Connected, with it
                    // disconnected gives Error; Success gives Connected or Disconnected, and any
                    // other result gives Disconnected.
                    switch ((CommunicationStatusMessage)e.Result)
                    {
                        case CommunicationStatusMessage.Success:
                            DeviceState = _Product.IsConnected ? DeviceCommunicationState.Connected : DeviceCommunicationState.Disconnected;
                            break;
                        case CommunicationStatusMessage.GeneralFailure:
                            DeviceState = _Product.IsConnected ? DeviceCommunicationState.Connected : DeviceCommunicationState.Error;
                            break;
                        default:
                            DeviceState = DeviceCommunicationState.Disconnected;
                            break;
                    }
                }
            }
        }

        private void FrameworkController_ReconnectStarted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (sender is EarSide)
            {
                if ((EarSide)sender == EarSide.BOTH_EARS || (EarSide)sender == _Product.EarSide)
                {
                    // A product that is already connected keeps its current state instead of
                    // switching to Reconnecting.
                    if (!_Product.IsConnected)
                    {
                        DeviceState = DeviceCommunicationState.Reconnecting;
                    }
                }
            }
        }

        private void FrameworkController_ReconnectCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (sender is EarSide)
            {
                if ((EarSide)sender == EarSide.BOTH_EARS || (EarSide)sender == _Product.EarSide)
                {
                    // Success and GeneralFailure map the same way, so the product's IsConnected
                    // flag decides between Connected and Error; other results give Disconnected.
                    switch ((CommunicationStatusMessage)e.Result)
                    {
                        case CommunicationStatusMessage.Success:
                            DeviceState = _Product.IsConnected ? DeviceCommunicationState.Connected : DeviceCommunicationState.Error;
                            break;
                        case CommunicationStatusMessage.GeneralFailure:
                            DeviceState = _Product.IsConnected ? DeviceCommunicationState.Connected : DeviceCommunicationState.Error;
                            break;
                        default:
                            DeviceState = DeviceCommunicationState.Disconnected;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Receives the side directly rather than as an event sender; a loss on this side or on
        /// both ears forces Disconnected whatever the current state.
        /// </summary>
        private void FrameworkController_ConnectionLostEventOverride(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == _Product.EarSide)
            {
                DeviceState = DeviceCommunicationState.Disconnected;
            }
        }

        private void InitializeViewModel()
        {
            // Without a product there is no name, serial or ear side to filter on, so the rest of
            // setup, including event subscription, is skipped.
            if (_Product == null)
                return;

            Name = _Product.ProductStore.ProductName;
            SerialNo = _Product.SerialNumber;
            // Preferences are built before the handlers are hooked, so the initial list exists
            // before any completed event can replace it.
            InitializePreferences();

             // set framework controller event delgate here
             StateMachine.FrameworkController.ConnectionLostEventOverride += FrameworkController_ConnectionLostEventOverride;
             // Every handler added here has a matching removal in Dispose; a new subscription
             // needs its removal there as well, or the controller keeps a reference to this view
             // model.
             StateMachine.FrameworkController.BackupTransferTestSettingsStarted += FrameworkController_BackupTransferTestSettingsStarted;
             StateMachine.FrameworkController.BackupTransferTestSettingsCompleted += FrameworkController_BackupTransferTestSettingsCompleted;
             StateMachine.FrameworkController.DetectStarted += FrameworkController_DetectStarted;
             StateMachine.FrameworkController.DetectCompleted += FrameworkController_DetectCompleted;
             StateMachine.FrameworkController.ReconnectStarted += FrameworkController_ReconnectStarted;
             StateMachine.FrameworkController.ReconnectCompleted += FrameworkController_ReconnectCompleted;
             StateMachine.FrameworkController.RestoreSettingsStarted += FrameworkController_RestoreSettingsStarted;
             StateMachine.FrameworkController.RestoreSettingsCompleted += FrameworkController_RestoreSettingsCompleted;
             StateMachine.FrameworkController.RebootStarted += FrameworkController_RebootStarted;
             StateMachine.FrameworkController.RebootCompleted += FrameworkController_RebootCompleted;
        }

        private void InitializeRunTimeFields()
        {
            // Runtime path: registers the ID-only table.
            AddStrings(typeof(RunTimeStringIDs));
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializePreferences()
        {
            // Needs both the product, for MaximumPrograms, and the session, for the defined
            // preferences; otherwise Preferences stays at its default.
            if (_Product == null || _Session == null)
                return;

            Preferences = new ObservableList<Preference>();

            // Keeps session order, accepts only the IDs P1, P2, P3 or P4 and stops at
            // MaximumPrograms: with all four defined and MaximumPrograms 2, only the first two
            // matching entries in session order remain.
            var prefs = _Session.Preferences
                                .Where(p => p.ID.Equals("P1") || p.ID.Equals("P2") || p.ID.Equals("P3") || p.ID.Equals("P4"))
                                .Take((int) _Product.MaximumPrograms).ToList(); //Filter out the correct Preferences from the defined Preferences
            
            // The foreach casts each item to PreferenceEnum, so a matching preference of another
            // type throws InvalidCastException.
            foreach (PreferenceEnum pref in prefs)
            {
                // The list holds the Utils.Clone result rather than the session's own preference
                // object.
                var clonedPref = (PreferenceEnum) Utils.Clone(pref);

                // Re-points DefaultValue and Value at the entries with the same ID in the clone's
                // own Values, so both refer to members of that list; an ID with no entry gives
                // null.
                clonedPref.DefaultValue = clonedPref.Values.Where(v => v.ID == clonedPref.DefaultValue.ID).FirstOrDefault(); //Search the values for one having the given ID
                clonedPref.Value = clonedPref.Values.Where(v => v.ID == clonedPref.Value.ID).FirstOrDefault();

                Preferences.Add(clonedPref);
            }
            // Runs last so the telecoil substitution sees the finished list.
            CheckTCoilAndUpdateSelection();
        }

        /// <summary>
        /// Public so callers can re-run the substitution; it iterates Preferences and so expects
        /// the list to be set.
        /// </summary>
        public void CheckTCoilAndUpdateSelection()
        {
            if (_Product == null)
                return; //If no product has been detected

            // Products with the Telecoil option keep their values. Without it, each preference
            // whose value is TFOG, TRefANSI or TRefIEC is switched to the value with the same ID
            // minus the leading T, e.g. TRefIEC becomes RefIEC; First throws if that value is
            // absent from the list.
            if (!_Product.HasDeviceOption(DeviceOptions.Telecoil))
            {
                foreach (PreferenceEnum pref in Preferences)
                {
                    switch (pref.Value.ID)
                    {
                        case "TFOG":
                            pref.SetValue(pref.Values.First(p => p.ID == "FOG"));
                            break;
                        case "TRefANSI":
                            pref.SetValue(pref.Values.First(p => p.ID == "RefANSI"));
                            break;
                        case "TRefIEC":
                            pref.SetValue(pref.Values.First(p => p.ID == "RefIEC"));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the bound state first, then removes the same eleven handlers InitializeViewModel
        /// added, and calls base.Dispose last.
        /// </summary>
        public void Dispose()
        {
            Name = null;
            SerialNo = null;
            ShowWarningIfExit = false;
            Preferences = null;
            ShowTestPreferences = false;

            StateMachine.FrameworkController.ConnectionLostEventOverride -= FrameworkController_ConnectionLostEventOverride;
            StateMachine.FrameworkController.BackupTransferTestSettingsStarted -= FrameworkController_BackupTransferTestSettingsStarted;
            StateMachine.FrameworkController.BackupTransferTestSettingsCompleted -= FrameworkController_BackupTransferTestSettingsCompleted;
            StateMachine.FrameworkController.DetectStarted -= FrameworkController_DetectStarted;
            StateMachine.FrameworkController.DetectCompleted -= FrameworkController_DetectCompleted;
            StateMachine.FrameworkController.ReconnectStarted -= FrameworkController_ReconnectStarted;
            StateMachine.FrameworkController.ReconnectCompleted -= FrameworkController_ReconnectCompleted;
            StateMachine.FrameworkController.RestoreSettingsStarted -= FrameworkController_RestoreSettingsStarted;
            StateMachine.FrameworkController.RestoreSettingsCompleted -= FrameworkController_RestoreSettingsCompleted;
            StateMachine.FrameworkController.RebootStarted -= FrameworkController_RebootStarted;
            StateMachine.FrameworkController.RebootCompleted -= FrameworkController_RebootCompleted;

            base.Dispose();
        }
    }
}
