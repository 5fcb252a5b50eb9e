/*
 * Runs the test-device screen on top of an external connection state machine. Button commands and
 * FrameworkController completion events become events passed to StateMachine.SetNextState, and
 * UpdateControls maps the current ConnectionStates value onto the bound dependency properties:
 * icon, message, button texts and states, warning text and body mode. InitializeViewModel creates
 * the reconnect/restore command and attaches five controller handlers, and Dispose detaches the
 * same five. _PreviousState holds the state in which Next was last pressed, and both the Back
 * routing out of TDWarning and the restore-completion decision depend on it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.TestDevice.Common;
using Icons = CyveZo.Fuse.UI.TestDevice.Common.Icons;

namespace CyveZo.Fuse.UI.TestDevice.ViewModels
{
    /// <summary>
    /// Class for the device test screen view model.
    /// </summary>
    public class TDTestViewModel : TestBaseViewModel
    {
        #region run-time strings
        /// <summary>
        /// Run-time strings
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// Each field holds a string identifier rather than text. InitializeRunTimeFields
            /// passes this whole type to AddStrings. The field names match the fifteen in
            /// DesignTimeStringIDs, so a string added to one class needs a field of the same name
            /// in the other.
            /// </summary>
            public static readonly string Back = "8286";
            public static readonly string Exit = "8290";
            public static readonly string RestoreAndExit = "8291";
            public static readonly string TestSettingsMessage = "8293";
            public static readonly string DevicesCouldnotBeReconnected = "8296";
            public static readonly string LeftEar = "8283";
            public static readonly string RightEar = "8284";
            public static readonly string TransferSettings = "8287";
            public static readonly string TransferSettingBackup = "8288";
            public static readonly string ExitWarning = "8297";
            public static readonly string WindowCloseRestore = "8298";
            public static readonly string ErrorOccurred = "8353";
            public static readonly string ConnectionLost = "7720";
            public static readonly string ReconnectDevices = "8292";
            public static readonly string MissingConnectionRestoreWarning = "8405";
        }
        #endregion

        #region design-time strings
        /// <summary>
        /// Screen strings for testing
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Each tuple repeats its field name as the first item and carries the literal screen
            /// text in an ObjectName built with -1. InitializeDesignFields registers these instead
            /// of the run-time identifiers.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Back = new Tuple<string, ObjectName>("Back", new ObjectName(-1, "Back"));
            public static readonly Tuple<string, ObjectName> Exit = new Tuple<string, ObjectName>("Exit", new ObjectName(-1, "Exit"));
            public static readonly Tuple<string, ObjectName> RestoreAndExit = new Tuple<string, ObjectName>("RestoreAndExit", new ObjectName(-1, "Restore & Exit"));
            public static readonly Tuple<string, ObjectName> TestSettingsMessage = new Tuple<string, ObjectName>("TestSettingsMessage", new ObjectName(-1, "Test settings have been successfully transferred. Reconnect device once testing is completed."));
            public static readonly Tuple<string, ObjectName> DevicesCouldnotBeReconnected = new Tuple<string, ObjectName>("DevicesCouldnotBeReconnected", new ObjectName(-1, "One or both devices could not be reconnected. Please check for proper connections and try again"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1, "Left Ear"));
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1, "Right Ear"));
            public static readonly Tuple<string, ObjectName> TransferSettings = new Tuple<string, ObjectName>("TransferSettings", new ObjectName(-1, "Apply Test Settings"));
            public static readonly Tuple<string, ObjectName> TransferSettingBackup = new Tuple<string, ObjectName>("TransferSettingBackup", new ObjectName(-1, "Apply Test Settings will backup all current HI settings and replace with the selected test settings"));
            public static readonly Tuple<string, ObjectName> ExitWarning = new Tuple<string, ObjectName>("ExitWarning", new ObjectName(-1, "WARNING user settings have not been restored:  Exiting the test mode without reconnecting the hearing instruments will cause them to remain programmed with test settings that are NOT SAFE for patient use."));
            public static readonly Tuple<string, ObjectName> WindowCloseRestore = new Tuple<string, ObjectName>("WindowCloseRestore", new ObjectName(-1, "This window will be closed upon a successful restore"));
            public static readonly Tuple<string, ObjectName> ErrorOccurred = new Tuple<string, ObjectName>("ErrorOccurred", new ObjectName(-1, "An error has occurred, setting will not be transfered. HI's may be in a corrupted state. Please check connection and try again."));
            public static readonly Tuple<string, ObjectName> ConnectionLost = new Tuple<string, ObjectName>("ConnectionLost", new ObjectName(-1, "The connection to the instrument(s) was lost."));
            public static readonly Tuple<string, ObjectName> ReconnectDevices = new Tuple<string, ObjectName>("ReconnectDevices", new ObjectName(-1, "Reconnect Devices"));
            public static readonly Tuple<string, ObjectName> MissingConnectionRestoreWarning = new Tuple<string, ObjectName>("MissingConnectionRestoreWarning", new ObjectName(-1, "WARNING user settings have not been restored. Please go back and try to reconnect the missing instrument. Exiting the test mode without reconnecting the hearing instruments will cause them to remain programmed with test settings that are NOT SAFE for patient use."));
        }
        #endregion

        #region Dependency Property Registration

        /// <summary>
        /// No metadata is passed, so each property starts at the default of its type (false for the
        /// booleans, the zero value for the enums) until UpdateControls or a handler assigns it.
        /// The registered names match the CLR wrappers below, which bindings rely on.
        /// </summary>
        public static readonly DependencyProperty TestBodyModeProperty = DependencyProperty.Register("TestBodyMode", typeof(BodyMode), typeof(TDTestViewModel));
        public static readonly DependencyProperty WarningMessageProperty = DependencyProperty.Register("WarningMessage", typeof(Warnings), typeof(TDTestViewModel));
        public static readonly DependencyProperty NextButtonTextProperty = DependencyProperty.Register("NextButtonText", typeof(ButtonText), typeof(TDTestViewModel));
        public static readonly DependencyProperty ReconnectRestoreButtonTextProperty = DependencyProperty.Register("ReconnectRestoreButtonText", typeof(ButtonText), typeof(TDTestViewModel));
        public static readonly DependencyProperty NextButtonStateProperty = DependencyProperty.Register("NextButtonState", typeof(bool), typeof(TDTestViewModel));
        public static readonly DependencyProperty BackButtonStateProperty = DependencyProperty.Register("BackButtonState", typeof(bool), typeof(TDTestViewModel));
        public static readonly DependencyProperty MessageIconProperty = DependencyProperty.Register("MessageIcon", typeof(Icons), typeof(TDTestViewModel));
        public static readonly DependencyProperty MessageTextProperty = DependencyProperty.Register("MessageText", typeof(Messages), typeof(TDTestViewModel));
        public static readonly DependencyProperty ReconnectRestoreButtonStateProperty = DependencyProperty.Register("ReconnectRestoreButtonState", typeof(ButtonState), typeof(TDTestViewModel));

        #endregion

        /// <summary>
        /// Written only in ExecuteNext, just before the Next event is raised. ExecuteBack reads it
        /// to choose the way out of TDWarning, and the restore-completion handler reads it to treat
        /// a restore started from TDWarning as finished. It holds the enum's default value until
        /// Next is first pressed.
        /// </summary>
        ConnectionStates _PreviousState;

        #region Commands

        /// <summary>
        /// Built in InitializeViewModel, so it stays null until that runs. Its Window argument is
        /// forwarded to ExecuteReconnectRestore.
        /// </summary>
        public DelegateCommand<Window> ReconnectRestoreCommand { get; private set; }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Only UpdateControls sets Warning, and only for TDWarning. ExecuteBack,
        /// ExecuteReconnectRestore and the TDConnectionLost case set it back to Test.
        /// </summary>
        public BodyMode TestBodyMode
        {
            get { return (BodyMode)GetValue(TestBodyModeProperty); }
            set { SetValue(TestBodyModeProperty, value); }
        }

        /// <summary>
        /// ExecuteNext sets Exit before raising ShowWarning. UpdateControls then replaces it with
        /// MissingConnection in TDWarning when any instrument is connected or detected.
        /// </summary>
        public Warnings WarningMessage
        {
            get { return (Warnings)GetValue(WarningMessageProperty); }
            set { SetValue(WarningMessageProperty, value); }
        }

        public ButtonText NextButtonText
        {
            get { return (ButtonText)GetValue(NextButtonTextProperty); }
            set { SetValue(NextButtonTextProperty, value); }
        }

        public ButtonText ReconnectRestoreButtonText
        {
            get { return (ButtonText)GetValue(ReconnectRestoreButtonTextProperty); }
            set { SetValue(ReconnectRestoreButtonTextProperty, value); }
        }

        /// <summary>
        /// Both buttons are turned off by the ReconnectStarted/DetectStarted handler. They come
        /// back only through a later UpdateControls call.
        /// </summary>
        public bool NextButtonState
        {
            get { return (bool)GetValue(NextButtonStateProperty); }
            set { SetValue(NextButtonStateProperty, value); }
        }

        public bool BackButtonState
        {
            get { return (bool)GetValue(BackButtonStateProperty); }
            set { SetValue(BackButtonStateProperty, value); }
        }

        public Icons MessageIcon
        {
            get { return (Icons)GetValue(MessageIconProperty); }
            set { SetValue(MessageIconProperty, value); }
        }

        public Messages MessageText
        {
            get { return (Messages)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        /// <summary>
        /// The values used here are Hidden, VisibleEnabled and VisibleDisabled. Visible-and-enabled
        /// is set only for TDConnectionLost and for TDBackupTransfer with an instrument missing.
        /// </summary>
        public ButtonState ReconnectRestoreButtonState
        {
            get { return (ButtonState)GetValue(ReconnectRestoreButtonStateProperty); }
            set { SetValue(ReconnectRestoreButtonStateProperty, value); }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TDTestViewModel()
            : base()
        {
        }

        /// <summary>
        /// Hands session, string service and state machine to the base class. Every handler below
        /// reaches the controller through StateMachine.FrameworkController.
        /// </summary>
        public TDTestViewModel(ISession session, IStringServiceManager stringService, StateMachine stateMachine)
            : base(session, stringService, stateMachine)
        { }

        #endregion

        /// <summary>
        /// Also attached to DetectStarted, so a detect and a reconnect lock the screen the same
        /// way. The event arguments are not read.
        /// </summary>
        void FrameworkController_ReconnectStarted(object sender, FuseWorkerCompletedEventArgs e)
        {
            NextButtonState = false;
            BackButtonState = false;
            ReconnectRestoreButtonState = ButtonState.VisibleDisabled;
        }

        /// <summary>
        /// The cast requires e.Result to box a CommunicationStatusMessage; any other value makes
        /// the cast throw. A DeviceNotConnected result is left entirely to the base class handling.
        /// </summary>
        protected override void FrameworkController_ReconnectCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if ((CommunicationStatusMessage)e.Result == CommunicationStatusMessage.DeviceNotConnected)
            {
                base.FrameworkController_ReconnectCompleted(sender, e);
                return;
            }
            else
            {
                // With every instrument back, the flow advances. With one still missing, the state
                // is kept and only the controls refresh: in TDTest that leaves Back
                // disabled and Next reading Restore.
                if (!IsConnectionMissing)
                    StateMachine.SetNextState(ConnectionStateEvents.ReConnectSucceeded);
                else
                    UpdateControls();
            }
        }

        /// <summary>
        /// Event handler for framework controller detect complete event.
        /// </summary>
        void FrameworkController_DetectCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            // The type test comes first, so the EarSide cast cannot fail. Because of
            // short-circuiting, e.Result is cast only for a BOTH_EARS sender. Per-ear results and
            // any outcome other than GeneralFailure leave the screen as it is.
            if (sender is EarSide && ((EarSide)sender) == EarSide.BOTH_EARS && ((CommunicationStatusMessage)e.Result) == CommunicationStatusMessage.GeneralFailure)
                UpdateControls();
        }

        /// <summary>
        /// Event handler for framework controller backup transfer test setting complete event.
        /// </summary>
        void FrameworkController_BackupTransferTestSettingsCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            // A failed backup or transfer raises Failed only outside TDConnectionLost, so
            // an error state set by a lost connection is not replaced.
            if (IsReadyForTest)
                StateMachine.SetNextState(ConnectionStateEvents.None);
            else if (StateMachine.ConnectionState != ConnectionStates.TDConnectionLost)
                StateMachine.SetNextState(ConnectionStateEvents.Failed);
        }

        /// <summary>
        /// _PreviousState is TDWarning only when Next was last pressed on the warning page, where
        /// Next raises Continue. In that case the restore outcome is not checked through
        /// IsRestored.
        /// </summary>
        void FrameworkController_RestoreSettingsCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            // Goes on (None) when the restore was started by Next on the warning page (TDWarning), or
            // when IsRestored reports success. Otherwise Failed is raised, unless the machine
            // already sits in TDConnectionLost.
            if (_PreviousState == ConnectionStates.TDWarning || IsRestored)
                StateMachine.SetNextState(ConnectionStateEvents.None);
            else if (StateMachine.ConnectionState != ConnectionStates.TDConnectionLost)
                StateMachine.SetNextState(ConnectionStateEvents.Failed);
        }

        /// <summary>
        /// Handlers are attached once per call. Dispose removes them with new delegate instances,
        /// which match because delegates compare by target and method.
        /// </summary>
        protected override void InitializeViewModel()
        {
            // The lambda only forwards the Window parameter to ExecuteReconnectRestore.
            ReconnectRestoreCommand = new DelegateCommand<Window>(c =>
            {
                ExecuteReconnectRestore(c);
            });

            StateMachine.FrameworkController.BackupTransferTestSettingsCompleted += new FuseWorkerCompletedEventHandler(FrameworkController_BackupTransferTestSettingsCompleted);
            StateMachine.FrameworkController.ReconnectStarted += new FuseWorkerCompletedEventHandler(FrameworkController_ReconnectStarted);
            StateMachine.FrameworkController.DetectStarted += new FuseWorkerCompletedEventHandler(FrameworkController_ReconnectStarted);
            StateMachine.FrameworkController.DetectCompleted += new FuseWorkerCompletedEventHandler(FrameworkController_DetectCompleted);
            StateMachine.FrameworkController.RestoreSettingsCompleted += new FuseWorkerCompletedEventHandler(FrameworkController_RestoreSettingsCompleted);
        }

        protected override void InitializeRunTimeFields()
        {
            // Registers the identifier-based strings.
            AddStrings(typeof(RunTimeStringIDs));
        }

        protected override void InitializeDesignFields()
        {
            // Registers the literal-text strings, so the screen can render without a running
            // string service.
            AddStrings(typeof(DesignTimeStringIDs));
        }

        /// <summary>
        /// Example: Next in TDRestore with an instrument missing records _PreviousState as
        /// TDRestore and raises ShowWarning. If that leads to TDWarning, Back here raises
        /// ShowRestore and returns to the restore page instead of the test page. Any unlisted
        /// previous state, including the default before Next was ever pressed, falls back to Back.
        /// </summary>
        protected override void ExecuteBack(Window window)
        {
            if (StateMachine != null)
            {
                if (StateMachine.ConnectionState == ConnectionStates.TDWarning)
                {
                    if (_PreviousState == ConnectionStates.TDTest)
                        StateMachine.SetNextState(ConnectionStateEvents.Back);
                    else if (_PreviousState == ConnectionStates.TDRestore)
                        StateMachine.SetNextState(ConnectionStateEvents.ShowRestore);
                    else if (_PreviousState == ConnectionStates.TDConnectionLost)
                        StateMachine.SetNextState(ConnectionStateEvents.ShowConnectionLost);
                    else
                        StateMachine.SetNextState(ConnectionStateEvents.Back);
                    // TDWarning shows the warning body, so leaving it switches back to the
                    // test body.
                    TestBodyMode = BodyMode.Test;
                }
                else
                {
                    // Outside TDWarning, Back always raises the plain Back event, whatever
                    // _PreviousState holds.
                    StateMachine.SetNextState(ConnectionStateEvents.Back);
                }
            }
            else                                    //For Design Time Initialization only
                CloseCommand.Execute(null);
        }

        /// <summary>
        /// Next has a different meaning in each state. On the test, backup and restore pages it
        /// advances or diverts to the warning. On the warning page and during transfers it
        /// continues. After a lost connection it warns or closes.
        /// </summary>
        protected override void ExecuteNext(Window window)
        {
            if (StateMachine == null)
            {
                //For Design Time Initialization only
                CloseCommand.Execute(null);
                return;
            }

            // Recorded before SetNextState can change ConnectionState, so it keeps the page the
            // user pressed Next on. It is also recorded for states that fall to default and do
            // nothing.
            _PreviousState = StateMachine.ConnectionState;
            switch (StateMachine.ConnectionState)
            {
                case ConnectionStates.TDBackupTransfer:
                case ConnectionStates.TDTest:
                case ConnectionStates.TDRestore:
                    // Example: in TDTest with both instruments connected, None advances the flow.
                    // With one missing, the exit warning is shown instead, so the user cannot
                    // leave silently.
                    if (!IsConnectionMissing)
                        StateMachine.SetNextState(ConnectionStateEvents.None);
                    else
                    {
                        WarningMessage = Warnings.Exit;
                        StateMachine.SetNextState(ConnectionStateEvents.ShowWarning);
                    }
                    break;

                case ConnectionStates.TDWarning:
                    // Next on the warning page continues past the warning. The restore handler
                    // later recognises this case through _PreviousState.
                    StateMachine.SetNextState(ConnectionStateEvents.Continue);
                    break;

                case ConnectionStates.TDTransfering:
                case ConnectionStates.TDRestoring:
                    // Treated the same as TDWarning. UpdateControls disables Next in these two
                    // states, so this is reached only if the command runs another way.
                    StateMachine.SetNextState(ConnectionStateEvents.Continue);
                    break;

                case ConnectionStates.TDConnectionLost:
                    // ShowWarningIfExit chooses between the exit warning and closing the dialog.
                    StateMachine.SetNextState(ShowWarningIfExit ? ConnectionStateEvents.ShowWarning : ConnectionStateEvents.CloseDialog);
                    break;

                // Other states ignore Next. _PreviousState has already been overwritten at this
                // point.
                default: return;
            }
        }

        /// <summary>
        /// Only a reconnect started from the warning page (TDWarning) passes true. There, the body switch and
        /// state change happen before the asynchronous reconnect is launched.
        /// </summary>
        void ExecuteReconnectRestore(Window window)
        {
            if (StateMachine != null)
                if (StateMachine.ConnectionState == ConnectionStates.TDWarning)
                {
                    TestBodyMode = BodyMode.Test;
                    StateMachine.SetNextState(ConnectionStateEvents.Back);
                    StateMachine.FrameworkController.ReconnectAsync(true);
                }
                else
                    StateMachine.FrameworkController.ReconnectAsync(false);
            else                                    //For Design Time Initialization only
                CloseCommand.Execute(null);
        }


        /// <summary>
        /// Updates the screen controls for the current connection state.
        /// </summary>
        public void UpdateControls()
        {
            if (StateMachine == null)
                return;

            // Each case sets all eight screen properties together, so nothing from the previous
            // state carries over. States not listed leave the properties untouched.
            switch (StateMachine.ConnectionState)
            {
                // AnyError has priority over a missing connection. Example: AnyError true with a
                // missing instrument shows the Error icon and Error message, while Next still
                // reads Restore and Back stays off.
                case ConnectionStates.TDTest:
                    UpdateControls(AnyError ? Icons.Error : Icons.Information,
                         AnyError ? Messages.Error : IsConnectionMissing ? Messages.DevicesCouldnotBeReconnected : Messages.Test,
                         !IsConnectionMissing ? ButtonText.Exit : ButtonText.Restore,
                        true,
                        !IsConnectionMissing,
                        ButtonText.Reconnect,
                        ButtonState.Hidden,
                        Warnings.Exit);
                    break;
                // Next and Back are both disabled while the transfer runs. Next keeps the Transfer
                // label.
                case ConnectionStates.TDTransfering:
                    UpdateControls(Icons.None,
                        Messages.None,
                        ButtonText.Transfer,
                        false,
                        false,
                        ButtonText.Reconnect,
                        ButtonState.Hidden,
                        Warnings.Exit);
                    break;
                // Back stays enabled here in both cases, unlike in TDTest.
                case ConnectionStates.TDBackupTransfer:
                    // Before the transfer: the backup message and Transfer while every instrument
                    // is connected; with one missing, Next is off and Reconnect finds it again.
                    UpdateControls(IsConnectionMissing ? Icons.Warning : Icons.Information,
                        IsConnectionMissing ? Messages.DevicesCouldnotBeReconnected : Messages.BackupTransfer,
                        ButtonText.Transfer,
                        !IsConnectionMissing,
                        true,
                        ButtonText.Reconnect,
                        IsConnectionMissing ? ButtonState.VisibleEnabled : ButtonState.Hidden,
                        Warnings.Exit);
                    break;
                // Next always reads Restore and stays enabled. The Information icon appears only
                // when an instrument is missing, and no icon appears when none is missing and
                // there is no error.
                case ConnectionStates.TDRestore:
                    UpdateControls(AnyError ? Icons.Error : IsConnectionMissing ? Icons.Information : Icons.None,
                        AnyError ? Messages.Error : IsConnectionMissing ? Messages.DevicesCouldnotBeReconnected : Messages.None,
                        ButtonText.Restore,
                        true,
                        !IsConnectionMissing,
                        ButtonText.Reconnect,
                        ButtonState.Hidden,
                        Warnings.Exit);
                    break;
                // Both buttons are locked while restoring, with the restore message shown.
                case ConnectionStates.TDRestoring:
                    UpdateControls(Icons.Information,
                        Messages.Restore,
                        ButtonText.Restore,
                        false,
                        false,
                        ButtonText.Reconnect,
                        ButtonState.Hidden,
                        Warnings.Exit);
                    break;
                // The body switch happens here, so whatever moves the state into TDWarning must be
                // followed by an UpdateControls call to show the warning page.
                case ConnectionStates.TDWarning:
                    TestBodyMode = BodyMode.Warning;
                    // Example: left connected, right missing: AnyConnected is true, so the
                    // reconnect button is hidden and the MissingConnection warning is shown. With
                    // nothing connected or detected, the button is visible but disabled and the
                    // Exit warning is used.
                    UpdateControls(Icons.None,
                        Messages.None,
                        ButtonText.Restore,
                        true,
                        true,
                        ButtonText.Reconnect,
                        AnyConnected || AnyDetected ? ButtonState.Hidden : ButtonState.VisibleDisabled,
                        AnyConnected || AnyDetected ? Warnings.MissingConnection : Warnings.Exit);
                    break;
                // Resets the body to Test, because the lost connection can be reached from the
                // warning page. Back is disabled, Next reads Exit, and only Reconnect is enabled.
                case ConnectionStates.TDConnectionLost:
                    TestBodyMode = BodyMode.Test;
                    UpdateControls(Icons.Error,
                        Messages.ConnectionLost,
                        ButtonText.Exit,
                        true,
                        false,
                        ButtonText.Reconnect,
                        ButtonState.VisibleEnabled,
                        Warnings.Exit);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Assigns every screen property in one place. Each caller above passes all eight
        /// arguments, so the properties always reflect one state's full set.
        /// </summary>
        void UpdateControls(Icons messageIcon = Icons.None,
            Messages messageText = Messages.None,
            ButtonText nextButtonText = ButtonText.Exit,
            bool nextButtonState = true,
            bool backButtonState = false,
            ButtonText reconnectRestoreButtonText = ButtonText.Reconnect,
            ButtonState reconnectRestoreButtonState = ButtonState.Hidden,
            Warnings warningMessage = Warnings.Exit)
        {
            MessageIcon = messageIcon;
            MessageText = messageText;
            NextButtonText = nextButtonText;
            NextButtonState = nextButtonState;
            BackButtonState = backButtonState;
            ReconnectRestoreButtonState = reconnectRestoreButtonState;
            ReconnectRestoreButtonText = reconnectRestoreButtonText;
            WarningMessage = warningMessage;
        }

        /// <summary>
        /// Bindings are built from the state at the time of the call. On the warning page (TDWarning) the keys
        /// swap: Escape runs Next and Enter runs Back, so Enter returns from the warning page
        /// instead of exiting.
        /// </summary>
        public override List<KeyBinding> GetKeyBindings()
        {
            // Built once from the state at call time. On every page except TDWarning, Enter runs
            // Next and Escape runs Back.
            List<KeyBinding> bindings = new List<KeyBinding>()
            {
                new KeyBinding(NextCommand, StateMachine.ConnectionState == ConnectionStates.TDWarning ? Key.Escape : Key.Enter, ModifierKeys.None),
                new KeyBinding(BackCommand, StateMachine.ConnectionState == ConnectionStates.TDWarning ? Key.Enter : Key.Escape, ModifierKeys.None)
            };

            return bindings;
        }

        /// <summary>
        /// Detaches the same five handlers attached in InitializeViewModel, including the
        /// DetectStarted subscription that points at the ReconnectStarted handler. This must happen
        /// before base.Dispose, because it goes through StateMachine.FrameworkController.
        /// </summary>
        public void Dispose()
        {
            StateMachine.FrameworkController.BackupTransferTestSettingsCompleted -= new FuseWorkerCompletedEventHandler(FrameworkController_BackupTransferTestSettingsCompleted);
            StateMachine.FrameworkController.ReconnectStarted -= new FuseWorkerCompletedEventHandler(FrameworkController_ReconnectStarted);
            StateMachine.FrameworkController.DetectStarted -= new FuseWorkerCompletedEventHandler(FrameworkController_ReconnectStarted);
            StateMachine.FrameworkController.DetectCompleted -= new FuseWorkerCompletedEventHandler(FrameworkController_DetectCompleted);
            StateMachine.FrameworkController.RestoreSettingsCompleted -= new FuseWorkerCompletedEventHandler(FrameworkController_RestoreSettingsCompleted);

            base.Dispose();
        }
    }
}
