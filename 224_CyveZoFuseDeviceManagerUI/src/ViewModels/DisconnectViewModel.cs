/*
 * Drives the dialog shown after the link to one or both instruments is lost. It shows per-side
 * state, product pictures and names, and offers Replace, Reconnect, Cancel and Exit commands whose
 * enablement comes from two flags. Reconnect tries an async wireless re-establish first when the
 * session's comm device preference ID is "FittingDongle:0". Otherwise, or once retries run out, it
 * detects the active products' devices, reconnects channels, then connects the hearing instruments
 * through the FrameworkController. Each async step subscribes a completion handler that
 * unsubscribes itself before acting. Initialize resets retries and side states before each
 * showing.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;
    using CyveZo.Fuse.DeviceManager.UI.Common;
    using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.Support;
    using CyveZo.Fuse.UI.Support;

    /// <summary>
    /// ViewModel for the disconnect window
    /// </summary>
    public class DisconnectViewModel : ConnectionBaseViewModel
    {
        #region Static Fields

        /// <summary>
        /// Right Device product picture path dependency property
        /// </summary>
        public static readonly DependencyProperty RightProductPicturePathProperty =
            DependencyProperty.Register("RightProductPicturePath", typeof(string), typeof(DisconnectViewModel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Left Device product picture path dependency property
        /// </summary>
        public static readonly DependencyProperty LeftProductPicturePathProperty =
            DependencyProperty.Register("LeftProductPicturePath", typeof(string), typeof(DisconnectViewModel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Right Device product name dependency property
        /// </summary>
        public static readonly DependencyProperty RightProductNameProperty =
            DependencyProperty.Register("RightProductName", typeof(string), typeof(DisconnectViewModel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Left Device product name dependency property
        /// </summary>
        public static readonly DependencyProperty LeftProductNameProperty =
            DependencyProperty.Register("LeftProductName", typeof(string), typeof(DisconnectViewModel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Dependency property for disconnect state
        /// </summary>
        public static readonly DependencyProperty DisconnectStateProperty =
            DependencyProperty.Register("DisconnectState", typeof(ConnectionProgressStates), typeof(DisconnectViewModel), new PropertyMetadata(ConnectionProgressStates.Warning));

        /// <summary>
        /// Dependency property for the right instrument state
        /// </summary>
        public static readonly DependencyProperty RightInstrumentStateProperty =
            DependencyProperty.Register("RightInstrumentState", typeof(ConnectionProgressStates), typeof(DisconnectViewModel));

        /// <summary>
        /// Dependency property for the left instrument state
        /// </summary>
        public static readonly DependencyProperty LeftInstrumentStateProperty =
            DependencyProperty.Register("LeftInstrumentState", typeof(ConnectionProgressStates), typeof(DisconnectViewModel));
        #endregion

        #region Instance Fields

        /// <summary>
        /// Read for the comm device preference, dirty flags, binaural mode, active products and
        /// device info; the parameterless constructor leaves it null.
        /// </summary>
        private readonly ISession _Session;

        /// <summary>
        /// With a value of 1 the wireless path makes a single attempt: a failure decrements the
        /// counter to 0 and falls back to the detection-based Reconnect.
        /// </summary>
        private const int TOTAL_RETRIES = 1;
        /// <summary>
        /// Reset to TOTAL_RETRIES by InitializeRunTimeFields and Initialize, and forced to 0 when
        /// VerifyCommunicationDevice succeeds, which skips the wireless attempt.
        /// </summary>
        private int _WirelessRetriesLeft;

        /// <summary>
        /// Gates Replace and Reconnect, and together with the next flag gates Cancel; only
        /// SetCanPressButton changes it.
        /// </summary>
        private bool _IsButtonsEnabled;
        /// <summary>
        /// Keeps Cancel enabled while a wireless attempt is pending even though the other buttons
        /// are disabled; enabling the buttons always clears it.
        /// </summary>
        private bool _IsWirelessCancelButtonEnabled;


        /// <summary>
        /// Device information for each side, refreshed by Reconnect only when the session has
        /// serial numbers, otherwise kept from the previous call; read by the detection handler and
        /// by ConnectChannels.
        /// </summary>
        DetectedDeviceInformation? RightDevice;
        DetectedDeviceInformation? LeftDevice;
        /// <summary>
        /// Per-side match flags: Reconnect sets a side to false only when that side is put on the
        /// detection list, so a side not being searched counts as already found.
        /// </summary>
        bool _RightFound;
        bool _LeftFound;
        #endregion

        #region Declarations

        /// <summary>
        /// Run-time keys handed to AddStrings; each value is a string resource ID looked up through
        /// the string service.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string DisconnectTitle = "7720";   // The connection to the instrument(s) was lost
            public static readonly string Right = "7721";   // Right
            public static readonly string Left = "7722";     // Left
            public static readonly string Connected = "7723";    // Connected
            public static readonly string Disconnected = "7724";    // Disconnected
            public static readonly string Reconnect = "7725"; // Reconnect
            public static readonly string Cancel = "7726";   // Cancel
            public static readonly string Replace = "5349";   // Replace
            public static readonly string Reconnecting = "7838"; // "Reconnecting ..."
            public static readonly string Instrument = "5746"; // "Instrument"
            public static readonly string Exit = "7647";     //"Exit"
        }

        /// <summary>
        /// Design-mode counterparts of RunTimeStringIDs, pairing a key with an ObjectName built
        /// from -1 and literal text, so the designer can show text without a string service.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> DisconnectTitle = new Tuple<string, ObjectName>("DisconnectTitle", new ObjectName(-1, "The connection to the instrument(s) was lost."));   // RunTime ID : 7720
            public static readonly Tuple<string, ObjectName> Right = new Tuple<string, ObjectName>("Right", new ObjectName(-1, "Right"));   // RunTime ID : 7721
            public static readonly Tuple<string, ObjectName> Left = new Tuple<string, ObjectName>("Left", new ObjectName(-1, "Left"));     // RunTime ID : 7722
            public static readonly Tuple<string, ObjectName> Connected = new Tuple<string, ObjectName>("Connected", new ObjectName(-1, "Connected"));    // RunTime ID : 7723
            public static readonly Tuple<string, ObjectName> Disconnected = new Tuple<string, ObjectName>("Disconnected", new ObjectName(-1, "Disconnected"));    // RunTime ID : 7724
            public static readonly Tuple<string, ObjectName> Reconnect = new Tuple<string, ObjectName>("Reconnect", new ObjectName(-1, "Reconnect")); // RunTime ID : 7725
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));   // RunTime ID : 7726
            public static readonly Tuple<string, ObjectName> Replace = new Tuple<string, ObjectName>("Replace", new ObjectName(-1, "Replace"));   // RunTime ID : 5349
            public static readonly Tuple<string, ObjectName> Reconnecting = new Tuple<string, ObjectName>("Reconnecting", new ObjectName(-1, "Reconnecting")); // RunTime ID : 7838 
            public static readonly Tuple<string, ObjectName> Instrument = new Tuple<string, ObjectName>("Instrument", new ObjectName(-1, "Instrument")); // RunTime ID : 5746
            public static readonly Tuple<string, ObjectName> Exit = new Tuple<string, ObjectName>("Exit", new ObjectName(-1, "Exit JALLERIX")); // RunTime ID : 7647
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the right hearing instrument picture source path
        /// </summary>
        public string RightProductPicturePath
        {
            get { return (string)GetValue(RightProductPicturePathProperty); }
            set { SetValue(RightProductPicturePathProperty, value); }
        }


        /// <summary>
        /// Gets or sets the left hearing instrument picture source path
        /// </summary>
        public string LeftProductPicturePath
        {
            get { return (string)GetValue(LeftProductPicturePathProperty); }
            set { SetValue(LeftProductPicturePathProperty, value); }
        }

        /// <summary>
        /// Gets or sets the right hearing instrument productname
        /// </summary>
        public string RightProductName
        {
            get { return (string)GetValue(RightProductNameProperty); }
            set { SetValue(RightProductNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the left hearing instrument productname
        /// </summary>
        public string LeftProductName
        {
            get { return (string)GetValue(LeftProductNameProperty); }
            set { SetValue(LeftProductNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the disconnect state
        /// </summary>
        public ConnectionProgressStates DisconnectState
        {
            // The registered default is Warning until Initialize sets it to Error; the two
            // instrument state properties below register no metadata and so start at the enum's
            // default value.
            get { return (ConnectionProgressStates)GetValue(DisconnectStateProperty); }
            set { SetValue(DisconnectStateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the right instrument state
        /// </summary>
        public ConnectionProgressStates RightInstrumentState
        {
            get { return (ConnectionProgressStates)GetValue(RightInstrumentStateProperty); }
            set { SetValue(RightInstrumentStateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the left instrument state
        /// </summary>
        public ConnectionProgressStates LeftInstrumentState
        {
            get { return (ConnectionProgressStates)GetValue(LeftInstrumentStateProperty); }
            set { SetValue(LeftInstrumentStateProperty, value); }
        }

        /// <summary>
        /// Gets the replace command
        /// </summary>
        public DelegateCommand ReplaceCommand { get; private set; }

        /// <summary>
        /// Gets the reconnect command
        /// </summary>
        public DelegateCommand ReconnectCommand { get; private set; }
        
        /// <summary>
        /// Gets the cancel command
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets the exit command
        /// </summary>
        public DelegateCommand<Window> ExitCommand { get; private set; }
        
        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the DisconnectViewModel class
        /// </summary>
        public DisconnectViewModel() : this(null, null, null) { }


        /// <summary>
        /// Initializes a new instance of the DisconnectViewModel class
        /// </summary>
        /// <param name="session">The session</param>
        /// <param name="stringService">String service</param>
        /// <param name="connectionStateMachine">Connection Statemachine</param>
        public DisconnectViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(stringService, connectionStateMachine)
        {
            // The design-mode branch below never reads _Session, so the null passed by the
            // parameterless constructor is not dereferenced during construction.
            _Session = session;
            
            // Must run before InitializeRunTimeFields, because SetCanPressButton raises
            // CanExecuteChanged on these commands and would throw a NullReferenceException if they
            // were still null.
            InitializeCommands();

            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }

        private void InitializeRunTimeFields()
        {
            // Run-time setup: loads the resource strings, arms the wireless retry counter and
            // enables the buttons.
            AddStrings(typeof(RunTimeStringIDs));
            _WirelessRetriesLeft = TOTAL_RETRIES;
            SetCanPressButton(true);
        }
        
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            // Sample states so the designer previews one failed and one healthy side.
            RightInstrumentState = ConnectionProgressStates.Error;
            LeftInstrumentState = ConnectionProgressStates.Good;
        }

        private void InitializeCommands()
        {
            // The command parameter is ignored for the first three commands; only Exit receives
            // its parameter, as the Window to close.
            ReplaceCommand = new DelegateCommand(c => ExecuteReplace(), c => CanReplace());
            ReconnectCommand = new DelegateCommand(c => ExecuteReconnect(), c => CanReconnect());
            CancelCommand = new DelegateCommand(c => ExecuteCancel(), c => CanCancel());
            ExitCommand = new DelegateCommand<Window>(c => ExecuteExit(c), c => CanExit(c));
        }

        private bool CanReplace()
        {
            return _IsButtonsEnabled;
        }

        private bool CanCancel()
        {
            // True either when the dialog is idle or while a wireless attempt can still be
            // cancelled.
            return _IsButtonsEnabled || _IsWirelessCancelButtonEnabled;
        }

        private bool CanReconnect()
        {
            return _IsButtonsEnabled;
        }
        

        /// <summary>
        /// Sets a value that indicates whether buttons are enabled
        /// </summary>
        /// <param name="value">The value</param>
        private void SetCanPressButton(bool value)
        {
            // Enabling clears the wireless cancel flag, but disabling leaves it as is. This lets a
            // caller set that flag first and still keep Cancel available.
            _IsButtonsEnabled = value;
            if (value)
            {
                _IsWirelessCancelButtonEnabled = false;
            }

            // Raised so WPF requeries CanExecute; ExitCommand is not raised here, so its state is
            // only refreshed when WPF requeries on its own.
            ReplaceCommand.RaiseCanExecuteChanged();
            ReconnectCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();


        }

        private void ExecuteReplace()
        {
            // Without an available communication device the state machine gets the refresh-failed
            // event and the buttons stay enabled.
            if (StateMachine.FrameworkController.DeviceManager.IsCommunicationDeviceAvailable())
            {
                SetCanPressButton(false);
                StateMachine.SetNextState(ConnectionStateEvents.ReplaceInstruments);
            }
            else
            {
                StateMachine.SetNextState(ConnectionStateEvents.ComDeviceRefreshRepalceFailed);
            }
        }

        private void ExecuteReconnect()
        {
            // Only failed sides switch to Progress; Good and Waiting sides are untouched.
            // ResetProgress later turns any side still in Progress back to Error.
            if (RightInstrumentState == ConnectionProgressStates.Error)
            {
                RightInstrumentState = ConnectionProgressStates.Progress;
            }
            if (LeftInstrumentState == ConnectionProgressStates.Error)
            {
                LeftInstrumentState = ConnectionProgressStates.Progress;
            }
            // The flag is set before SetCanPressButton(false) so that the CanExecuteChanged raised
            // there sees it true and Cancel stays enabled. ReestablishWirelessConnection also
            // requires it to be true, or it sends Cancel.
            if (this._Session.CommDevicePreference.Value.ID == "FittingDongle:0")
            {
                _IsWirelessCancelButtonEnabled = true;
                SetCanPressButton(false);
                ReestablishWirelessConnection();
            }
            else
            {
                SetCanPressButton(false);
                Reconnect();
            }
        }

        private void ExecuteCancel()
        {
            // During a wireless attempt Cancel only clears the flag and disables everything; the
            // pending attempt's retry path then sees the cleared flag in
            // ReestablishWirelessConnection and sends the Cancel event there.
            if (_IsWirelessCancelButtonEnabled)
            {
                _IsWirelessCancelButtonEnabled = false;
                SetCanPressButton(false);
            }
            else
            {
                SetCanPressButton(false);
                StateMachine.SetNextState(ConnectionStateEvents.Cancel);
            }
        }

        private bool CanExit(Window window)
        {
            // `&&` binds tighter than `||`, so this reads: window not null and ((no unsaved
            // instrument changes and no unsaved host changes) or no side connected).
            return window != null
                && (!_Session.IsHIDirty && !_Session.IsHostDirty
                || _Session.GetConnectedSide() == EarSide.NO_EARS);
        }

        private void ExecuteExit(Window window)
        {
            // With a state machine, exit is routed as an event; without one, the given window and
            // the application's main window are closed directly.
            if (StateMachine != null)
            {
                StateMachine.SetNextState(ConnectionStateEvents.ExitFittingSoftware);
            }
            else
            {
                window.Close();
                Application.Current.MainWindow.Close();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Prepares the dialog for a new loss. For each side, loss gives Error; activated and
        /// connected gives Good; otherwise Waiting. For example, lostConnectionSide RIGHT_EAR with
        /// the left product activated and connected gives Right Error and Left Good.
        /// </summary>
        internal void Initialize(EarSide lostConnectionSide)
        {
            _WirelessRetriesLeft = TOTAL_RETRIES;
            SetCanPressButton(true);
            DisconnectState = ConnectionProgressStates.Error;

            if (lostConnectionSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                RightInstrumentState = ConnectionProgressStates.Error;
            }
            else if (_Session.RightProductActivated && _Session.ActiveProductRight.IsConnected)
            {
                RightInstrumentState = ConnectionProgressStates.Good;
            }
            else
            {
                RightInstrumentState = ConnectionProgressStates.Waiting;
            }

            if (lostConnectionSide.ContainsSide(EarSide.LEFT_EAR))
            {
                LeftInstrumentState = ConnectionProgressStates.Error;
            }
            else if (_Session.LeftProductActivated && _Session.ActiveProductLeft.IsConnected)
            {
                LeftInstrumentState = ConnectionProgressStates.Good;
            }
            else
            {
                LeftInstrumentState = ConnectionProgressStates.Waiting;
            }

            // Refreshes pictures and names from the state machine, since the products may have
            // changed since the last showing.
            ResetProducts();
        }

        /// <summary>
        /// Gets the key bindings
        /// </summary>
        /// <returns>The key binding list</returns>
        public List<KeyBinding> GetKeyBindings()
        {
            var keyBindings = new List<KeyBinding>();
            // Return triggers Cancel, so the key follows CanCancel and does nothing while the
            // command is disabled.
            keyBindings.Add(new KeyBinding(CancelCommand, Key.Return, ModifierKeys.None));

            return keyBindings;
        }

        /// <summary>
        /// Failure path shared by detection, channel connect and instrument connect: sides left in
        /// Progress go back to Error and the buttons are re-enabled for another try.
        /// </summary>
        private void ResetProgress()
        {
            if (RightInstrumentState == ConnectionProgressStates.Progress)
            {
                RightInstrumentState = ConnectionProgressStates.Error;
            }
            if (LeftInstrumentState == ConnectionProgressStates.Progress)
            {
                LeftInstrumentState = ConnectionProgressStates.Error;
            }
            
            SetCanPressButton(true);
        }


        private void ReestablishWirelessConnection()
        {
            // A false flag here means Cancel was pressed before this call, so the state machine is
            // sent Cancel instead of attempting.
            if (_IsWirelessCancelButtonEnabled)
            {
                // A successful verification zeroes the counter, which sends control to the
                // detection-based Reconnect below instead of a wireless attempt.
                if (StateMachine.FrameworkController.DeviceManager.VerifyCommunicationDevice())
                {
                    _WirelessRetriesLeft = 0;
                }
                // Returns before the flag is cleared at the end of this block, so the wireless
                // cancel flag stays set on this path.
                if (!StateMachine.FrameworkController.DeviceManager.IsCommunicationDeviceAvailable())
                {
                    StateMachine.SetNextState(ConnectionStateEvents.ComDeviceRefreshReconnectFailed);
                    return;
                }


                if (_WirelessRetriesLeft > 0)
                {
                    // Subscribed before the async call starts so the completion cannot be missed;
                    // the handler removes itself, so each attempt adds exactly one subscription.
                    StateMachine.FrameworkController.DeviceManager.WirelessReconnectProcessCompleted +=
                        new FuseWorkerCompletedEventHandler(DeviceManager_WirelessReconnectProcessCompleted);
                    StateMachine.FrameworkController.DeviceManager.ReestablishWirelessConnectionASync();
                }
                else
                {
                    SetCanPressButton(false);
                    Reconnect();
                }
                // Cleared right after the attempt starts or the fallback runs; a retry from
                // WirelessReconnectProcessCompleted therefore takes the Cancel branch above unless
                // the flag was set again.
                _IsWirelessCancelButtonEnabled = false;
            }
            else
            {
                StateMachine.SetNextState(ConnectionStateEvents.Cancel);
            }
        }

        /// <summary>
        /// Success closes the dialog. On failure, control goes to normal detection unless exactly
        /// the binaural-with-a-simulated-side case holds; then retries are spent. With
        /// TOTAL_RETRIES 1, the counter drops 1 to 0, so Reconnect runs.
        /// </summary>
        private void WirelessReconnectProcessCompleted(CyveZo.Fuse.Common.CommunicationStatusMessage result)
        {
            if (result == CommunicationStatusMessage.Success)
            {
                
                StateMachine.SetNextState(ConnectionStateEvents.CloseDialog);
            }
            else
            {
                if (!OneSideSimulated())
                {
                    StateMachine.SetNextState(ConnectionStateEvents.DetectNormally);
                    return;
                }
                _WirelessRetriesLeft--;
                if (_WirelessRetriesLeft > 0)
                {
                    ReestablishWirelessConnection();
                }
                else
                {
                    Reconnect();
                }
            }
        }

        /// <summary>
        /// True only for a binaural session in which at least one active product is Simulated;
        /// monaural sessions always give false.
        /// </summary>
        private bool OneSideSimulated()
        {
            if (!this._Session.IsBinaural)
            {
                return false;
            }
            if (this._Session.ActiveProductLeft.State == ActiveProductState.Simulated
                || this._Session.ActiveProductRight.State == ActiveProductState.Simulated)
            {
                return true;
            }
            return false;
        }

        private void Reconnect()
        {
            // When serial numbers exist, both flags start true and the device info is refreshed.
            // Otherwise the info and flags from the last call remain; on the first call the info
            // is null, giving an empty search list.
            if (_Session.HaveProductsSerialNumber())
            {
                RightDevice = null;
                LeftDevice = null;
                _RightFound = true;
                _LeftFound = true;

                RightDevice = _Session.GetDeviceInfoFromActiveProduct(EarSide.RIGHT_EAR);
                LeftDevice = _Session.GetDeviceInfoFromActiveProduct(EarSide.LEFT_EAR);
            }


            List<DetectedDeviceInformation> deviceInformation = new List<DetectedDeviceInformation>();
            // Only sides with device info and a non-simulated active product are searched; adding
            // a side marks it not found until a matching device is reported.
            if (LeftDevice.HasValue && _Session.ActiveProductLeft != null && _Session.ActiveProductLeft.State != ActiveProductState.Simulated)
            {
                deviceInformation.Add(LeftDevice.Value);
                _LeftFound = false;
            }
            if (RightDevice.HasValue && _Session.ActiveProductRight != null && _Session.ActiveProductRight.State != ActiveProductState.Simulated)
            {
                deviceInformation.Add(RightDevice.Value);
                _RightFound = false;
            }

            // Both handlers are removed in DeviceManager_DetectProcessCompleted, which keeps
            // subscriptions from piling up across repeated Reconnect calls.
            StateMachine.FrameworkController.DeviceManager.DeviceDetected += new DeviceDetectedHandler(DeviceManager_DeviceDetected);
            StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted += new FuseWorkerCompletedEventHandler(DeviceManager_DetectProcessCompleted);
            StateMachine.FrameworkController.DeviceManager.DetectAsync(deviceInformation, 30, EarSide.NO_EARS, true);
        }
        /// <summary>
        /// Called for each device reported during detection. A searched side matches on serial
        /// number. On the wireless path any reported side is accepted; otherwise the reported side
        /// must equal the searched side.
        /// </summary>
        void DeviceManager_DeviceDetected(DetectedDeviceInformation deviceInfo)
        {
            bool isWirelessCommunication = this._Session.CommDevicePreference.Value.ID == "FittingDongle:0";
            if (RightDevice.HasValue && !_RightFound)
            {
                DetectedDeviceInformation rd = RightDevice.Value;
                if (rd.SerialNumber == deviceInfo.SerialNumber)
                {
                    if (isWirelessCommunication || deviceInfo.ConnectedSide == EarSide.RIGHT_EAR)
                    {
                        _RightFound = true;
                    }
                }
            }
            if (LeftDevice.HasValue && !_LeftFound)
            {
                DetectedDeviceInformation ld = LeftDevice.Value;
                if (ld.SerialNumber == deviceInfo.SerialNumber)
                {
                    if (isWirelessCommunication || deviceInfo.ConnectedSide == EarSide.LEFT_EAR)
                    {
                        _LeftFound = true;
                    }
                }
            }
            // Once both sides are satisfied detection is stopped early; the completion handler
            // still runs and sees both flags true.
            if (_RightFound && _LeftFound)
            {
                StateMachine.FrameworkController.DeviceManager.StopDetect();
            }
        }

        void DeviceManager_DetectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            // Unsubscribed first so a later Reconnect starts with one handler of each kind.
            StateMachine.FrameworkController.DeviceManager.DeviceDetected -= DeviceManager_DeviceDetected;
            StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted -= DeviceManager_DetectProcessCompleted;

            // Both found leads to channel reconnection. A binaural session that missed a side
            // hands over to normal detection. Only a monaural miss stays in this dialog with
            // progress reset.
            if (_RightFound && _LeftFound)
            {
                ConnectChannels();
                return;
            }
            else
            {
                if (_Session.IsBinaural)
                {
                    StateMachine.SetNextState(ConnectionStateEvents.DetectNormally);
                    return;
                }
            }
            Logger.LogDebugData("Devices Not Found. Reseting Progress and Retrying detection...", false);
            ResetProgress();
        }

        /// <summary>
        /// Reconnects the communication channels for the real sides, then
        /// DeviceManager_ConnectProcessCompleted continues the chain.
        /// </summary>
        private void ConnectChannels()
        {

            StateMachine.FrameworkController.DeviceManager.ConnectProcessCompleted +=
                new FuseWorkerCompletedEventHandler(DeviceManager_ConnectProcessCompleted);


            // Built from the same conditions Reconnect used to fill the search list: both real
            // sides give RIGHT_EAR combined with LEFT_EAR, one gives that side alone, none leaves
            // NO_EARS.
            EarSide side = EarSide.NO_EARS;
            if (RightDevice.HasValue && _Session.ActiveProductRight != null && _Session.ActiveProductRight.State != ActiveProductState.Simulated)
            {
                side = EarSide.RIGHT_EAR;
            }
            if (LeftDevice.HasValue && _Session.ActiveProductLeft != null && _Session.ActiveProductLeft.State != ActiveProductState.Simulated)
            {
                side = side.GetCombinedSide(EarSide.LEFT_EAR);
            }

            StateMachine.FrameworkController.DeviceManager.ReconnectAsync(side);
        }

        private void ResetProducts()
        {
            // Reads from the state machine rather than the session, for both sides regardless of
            // which one lost the connection.
            RightProductPicturePath = StateMachine.GetProductImage(EarSide.RIGHT_EAR);
            LeftProductPicturePath = StateMachine.GetProductImage(EarSide.LEFT_EAR);
            RightProductName = StateMachine.GetProductName(EarSide.RIGHT_EAR);
            LeftProductName = StateMachine.GetProductName(EarSide.LEFT_EAR);
        }

        /// <summary>
        /// Handles the completion of the channel reconnection
        /// </summary>
        /// <param name="result">The communication result</param>
        private void ConnectChannelsCompleted(CyveZo.Fuse.Common.CommunicationStatusMessage result)
        {
            // Second stage of the reconnect chain: only after the channels are up are the hearing
            // instruments themselves connected.
            if (result == CyveZo.Fuse.Common.CommunicationStatusMessage.Success)
            {
                ConnectHearingInstruments();
            }
            else
            {
                ResetProgress();
            }
        }

        private void ConnectHearingInstruments()
        {
            // Subscribed on the FrameworkController, not the DeviceManager; the handler removes
            // itself before passing the result on.
            StateMachine.FrameworkController.ConnectProcessCompleted +=
                new FuseWorkerCompletedEventHandler(FrameworkController_ConnectProcessCompleted);

            StateMachine.FrameworkController.ConnectHearingInstruments();
        }


        private void ConnectHearingInstrumentsCompleted(CyveZo.Fuse.Common.CommunicationStatusMessage result)
        {
            // Final stage: success closes the dialog through the state machine, failure leaves it
            // open with Error sides and enabled buttons.
            if (result == CommunicationStatusMessage.Success)
            {
                StateMachine.SetNextState(ConnectionStateEvents.CloseDialog);
            }
            else
            {
                ResetProgress();
            }
        }

        /// <summary>
        /// Each of these three handlers detaches itself, then unboxes e.Result to
        /// CommunicationStatusMessage; an e.Result that is null or of another type would throw
        /// during the cast.
        /// </summary>
        void DeviceManager_WirelessReconnectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            StateMachine.FrameworkController.DeviceManager.WirelessReconnectProcessCompleted -= DeviceManager_WirelessReconnectProcessCompleted;
            CommunicationStatusMessage result = (CommunicationStatusMessage)e.Result;
            WirelessReconnectProcessCompleted(result);
        }


        void DeviceManager_ConnectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            StateMachine.FrameworkController.DeviceManager.ConnectProcessCompleted -= DeviceManager_ConnectProcessCompleted;
            CommunicationStatusMessage result = (CommunicationStatusMessage)e.Result;
            ConnectChannelsCompleted(result);
        }

        void FrameworkController_ConnectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            StateMachine.FrameworkController.ConnectProcessCompleted -= FrameworkController_ConnectProcessCompleted;
            CommunicationStatusMessage result = (CommunicationStatusMessage)e.Result;
            ConnectHearingInstrumentsCompleted(result);
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// The Dispose method for the DisconnectViewModel
        /// </summary>
        public new void Dispose()
        {
            // The `new` modifier hides the base member, so a call through a base-typed reference
            // runs the base Dispose directly; this one only forwards to it.
            base.Dispose();
        }

        #endregion

    }
}
