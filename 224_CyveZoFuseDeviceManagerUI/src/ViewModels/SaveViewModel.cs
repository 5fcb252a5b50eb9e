/*
 * Runs a save of the current fitting session to the host, to the instruments, or to both, and
 * shows progress for the left and right sides. StartSave marks the activated sides as in progress,
 * subscribes to the framework controller's progress and completion events, and starts final
 * programming on the instruments. A host-only save skips the instruments and calls the completion
 * handler directly. The completion handler unsubscribes, sets progress to complete, and maps the
 * outcome onto per-side states, SaveState and dirty flags. It then either advances the connection
 * state machine or refreshes the Exit and Continue commands. Without a state machine, this view
 * model handles connection-lost events itself and closes its windows directly.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public class SaveViewModel : ConnectionBaseViewModel
    {

        #region  Data Members

        /// <summary>
        /// These dependency properties let bindings see each change. SaveState defaults to Good and
        /// AlwaysShow defaults to true. The rest start at their type's default, which is null for
        /// the reference types.
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register(nameof(WindowTitle), typeof(ObjectName), typeof(SaveViewModel));
        public static readonly DependencyProperty SaveStateProperty = DependencyProperty.Register(nameof(SaveState), typeof(ConnectionProgressStates), typeof(SaveViewModel), new PropertyMetadata(ConnectionProgressStates.Good));
        public static readonly DependencyProperty RightSaveProgressProperty = DependencyProperty.Register(nameof(RightSaveProgress), typeof(SaveProgress), typeof(SaveViewModel));
        public static readonly DependencyProperty LeftSaveProgressProperty = DependencyProperty.Register(nameof(LeftSaveProgress), typeof(SaveProgress), typeof(SaveViewModel));
        public static readonly DependencyProperty AlwaysShowProperty = DependencyProperty.Register(nameof(AlwaysShow), typeof(bool), typeof(SaveViewModel), new PropertyMetadata(true));
        public static readonly DependencyProperty DeviceSaveOptionProperty = DependencyProperty.Register(nameof(DeviceSaveOption), typeof(DeviceSaveOptions), typeof(SaveViewModel));
        public static readonly DependencyProperty ProgressViewModelProperty = DependencyProperty.Register(nameof(ProgressViewModel), typeof(ProgressViewModel), typeof(SaveViewModel));
        /// <summary>
        /// Read after a save to learn which sides are activated, and to clear dirty flags. The
        /// parameterless constructor leaves it null.
        /// </summary>
        private readonly ISession _Session = null;
        /// <summary>
        /// The completion handler writes this value into Progress. CanExit and CanContinue compare
        /// against exactly this value, so neither command enables until a save has completed.
        /// </summary>
        private double PROGRESS_COMPLETE = 100;
        private readonly IFrameWorkController _FrameWorkController = null;
        /// <summary>
        /// Starts true. Only the connection-lost handler clears it, and only when AsyncManager
        /// reports work running. Nothing in this class sets it back to true, so Exit then stays
        /// disabled.
        /// </summary>
        private bool _CanExit = true;
        /// <summary>
        /// Set by the first connection-lost event, so later events are ignored. While it is set,
        /// Continue closes with a LostConnection result instead of plainly closing.
        /// </summary>
        private bool _ReConnectRequested = false;

        #endregion

        #region  Construction and Finalization

        /// <summary>
        /// Every service is null here, so no connection-lost override is installed. The save option
        /// is Both.
        /// </summary>
        public SaveViewModel() : this(null, null, null, DeviceSaveOptions.Both, null)
        {
        }

        /// <summary>
        /// Takes the controller from the state machine, which is null when the machine is null.
        /// Uses option Both and no close command.
        /// </summary>
        public SaveViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine) : this(connectionStateMachine?.FrameworkController, session, stringService, DeviceSaveOptions.Both, null, connectionStateMachine)
        {
        }

        /// <summary>
        /// Order matters: ProgressViewModel must exist and the commands must be built before field
        /// initialisation. ResetViewModel sets the title on ProgressViewModel and calls
        /// UpdateCommands, which dereferences both commands.
        /// </summary>
        public SaveViewModel(IFrameWorkController frameworkController, ISession session, IStringServiceManager stringService, DeviceSaveOptions options, DelegateCommand closeCommand, StateMachine connectionStateMachine = null) : base(stringService, connectionStateMachine, closeCommand)
        {
            _Session = session;
            _FrameWorkController = frameworkController;


            DeviceSaveOption = options;
            // Casting null to StateMachine picks the constructor overload that takes a state
            // machine. The progress view model gets no state machine of its own.
            ProgressViewModel = new ProgressViewModel(session, stringService, (StateMachine)null);

            //If the connection state machine is null, then in Config (new Different config tool). We have to manage the FrameworkController ourselves
            if (StateMachine == null && _FrameWorkController != null)
            {
                // As this window is not part of the state machine mechanism, it is the 
                // responsibility of the window to process/override connection lost events
                _FrameWorkController.ConnectionLostEventOverride = OnConnectDisconnectHandler;
            }

            // Must run before InitializeRunTimeFields; see the constructor note above.
            InitializeCommands();
            if (IsInDesignMode == false)
            {
                InitializeRunTimeFields();
            }
            else
            {
                InitializeDesignFields();
            }
        }

        /// <summary>
        /// Installed as the controller's connection-lost override when there is no state machine.
        /// The side argument is not used. Only the first call has any effect, and it blocks Exit
        /// only if async work is running at that moment.
        /// </summary>
        private void OnConnectDisconnectHandler(EarSide side)
        {
            //Prevent spamming the connection lost messages, and do not allow to exit JALLERIX until the connection is found
            //or the user has requested to exit JALLERIX
            if (_ReConnectRequested == false)
            {
                _ReConnectRequested = true;
                if (AsyncManager.IsRunning == true)
                {
                    _CanExit = false;
                }
            }
        }


        /// <summary>
        /// AddStrings is given the run-time ID class before the first GetString lookup.
        /// ResetViewModel then sets the initial title and empty side progress.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));

            WindowTitle = GetString(RunTimeStringIDs.Saving);
            ResetViewModel();
        }

        /// <summary>
        /// Sets a fixed mix of Good, Error, Waiting and Progress states so that every visual state
        /// shows at once. Progress is set to 100, so CanContinue holds for any non-null window;
        /// CanExit still fails because the right instrument state is Error.
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));

            ProgressViewModel.TitleText = DesignTimeStringIDs.InitialTitleText.Item2;
            RightSaveProgress = new SaveProgress();
            LeftSaveProgress = new SaveProgress();
            if (ProgressViewModel != null)
            {
                ProgressViewModel.Progress = 100;
            }
            DeviceSaveOption = DeviceSaveOptions.Both;

            RightSaveProgress.DatabaseState = ConnectionProgressStates.Good;
            RightSaveProgress.InstrumentState = ConnectionProgressStates.Error;
            LeftSaveProgress.DatabaseState = ConnectionProgressStates.Waiting;
            LeftSaveProgress.InstrumentState = ConnectionProgressStates.Progress;
            SaveState = ConnectionProgressStates.Error;
        }

        /// <summary>
        /// Both commands take the hosting Window as their parameter. Their enablement is
        /// re-evaluated when UpdateCommands raises CanExecuteChanged.
        /// </summary>
        private void InitializeCommands()
        {
            ExitCommand = new DelegateCommand<Window>(
                                                    (c) => { ExecuteExit(c); },
                                                    (c) => { return CanExit(c); }
                                                );
            ContinueCommand = new DelegateCommand<Window>(
                                                    (c) => { ExecuteContinue(c); },
                                                    (c) => { return CanContinue(c); }
                                                );
        }
        #endregion

        /// <summary>
        /// Bound to Escape by GetKeyBindings and set to null by Dispose.
        /// </summary>
        public DelegateCommand<Window> ExitCommand { get; private set; } = null;

        /// <summary>
        /// Bound to Return by GetKeyBindings and set to null by Dispose.
        /// </summary>
        public DelegateCommand<Window> ContinueCommand { get; private set; } = null;

        #region  Dependency Properties

        public ObjectName WindowTitle
        {
            get
            {
                return (ObjectName)GetValue(WindowTitleProperty);
            }
            set
            {
                SetValue(WindowTitleProperty, value);
            }
        }


        /// <summary>
        /// The overall outcome. The completion handler sets Error when an activated side's
        /// instrument write fails and Good on success. PerformNextActionAfterSave reads it to
        /// decide whether to auto-continue.
        /// </summary>
        public ConnectionProgressStates SaveState
        {
            get
            {
                return (ConnectionProgressStates)GetValue(SaveStateProperty);
            }
            set
            {
                SetValue(SaveStateProperty, value);
            }
        }


        /// <summary>
        /// Holds the database and instrument states for the right side. ResetViewModel replaces it
        /// with a fresh instance before each run.
        /// </summary>
        public SaveProgress RightSaveProgress
        {
            get
            {
                return (SaveProgress)GetValue(RightSaveProgressProperty);
            }
            set
            {
                SetValue(RightSaveProgressProperty, value);
            }
        }


        public SaveProgress LeftSaveProgress
        {
            get
            {
                return (SaveProgress)GetValue(LeftSaveProgressProperty);
            }
            set
            {
                SetValue(LeftSaveProgressProperty, value);
            }
        }

        public bool AlwaysShow
        {
            get
            {
                return (bool)GetValue(AlwaysShowProperty);
            }
            set
            {
                SetValue(AlwaysShowProperty, value);
            }
        }


        /// <summary>
        /// Selects which parts StartSave and the completion handler act on: Host, Instrument or
        /// Both.
        /// </summary>
        public DeviceSaveOptions DeviceSaveOption
        {
            get
            {
                return (DeviceSaveOptions)GetValue(DeviceSaveOptionProperty);
            }
            set
            {
                SetValue(DeviceSaveOptionProperty, value);
            }
        }
        /// <summary>
        /// Looks the preference up by key. The as-cast yields null when the preference is missing
        /// or is not a PreferenceEnum.
        /// </summary>
        private PreferenceEnum AutorelatePromptOnSavePreference
        {
            get
            {
                return _Session.FindPreference("AutorelateSaveOption") as PreferenceEnum;
            }
        }
        #endregion

        #region Methods

        public ProgressViewModel ProgressViewModel
        {
            get
            {
                return (ProgressViewModel)GetValue(ProgressViewModelProperty);
            }
            set
            {
                SetValue(ProgressViewModelProperty, value);
            }
        }

        public int Heath
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Replaces both side progress objects so that states from an earlier run do not carry
        /// over. Progress and SaveState keep their previous values.
        /// </summary>
        internal void ResetViewModel()
        {
            ProgressViewModel.TitleText = GetString(RunTimeStringIDs.InitialTitleText);

            RightSaveProgress = new SaveProgress();
            LeftSaveProgress = new SaveProgress();
            UpdateCommands();
        }

        /// <summary>
        /// For Host or Both, first asks the state machine's controller to save to the host, which
        /// needs a non-null StateMachine; Instrument skips this. For example, Both calls
        /// SaveToHost(Both), stores Both, and then starts the instrument write.
        /// </summary>
        internal void StartSave(DeviceSaveOptions deviceSaveOptions)
        {
            if (deviceSaveOptions != DeviceSaveOptions.Instrument)
            {
                // Backup database if requested
                StateMachine.FrameworkController.SaveToHost(deviceSaveOptions);
            }

            DeviceSaveOption = deviceSaveOptions;
            StartSave();
        }

        /// <summary>
        /// Works from the stored DeviceSaveOption. The wait cursor set here is restored only in the
        /// completion handler.
        /// </summary>
        internal void StartSave()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Host-only: there is no instrument work, so the completion handler runs synchronously
            // with a built success result that is not cancelled. That marks the database as Good
            // on activated sides and clears the Framework dirty flags.
            if (DeviceSaveOption == DeviceSaveOptions.Host)
            {
                // We're done, skip first
                UpdateCommands();
                FrameWorkController_WriteHIsProcessCompleted(this, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Error = null, Result = CommunicationStatusMessage.Success }, false));
            }
            else
            {
                // Only activated sides change state. With Both, the database part is already
                // marked Good before the instrument write begins.
                if (_Session.LeftProductActivated)
                {
                    LeftSaveProgress.InstrumentState = ConnectionProgressStates.Progress;

                    if (DeviceSaveOption == DeviceSaveOptions.Both)
                    {
                        LeftSaveProgress.DatabaseState = ConnectionProgressStates.Good;
                    }
                }

                if (_Session.RightProductActivated)
                {
                    RightSaveProgress.InstrumentState = ConnectionProgressStates.Progress;

                    if (DeviceSaveOption == DeviceSaveOptions.Both)
                    {
                        RightSaveProgress.DatabaseState = ConnectionProgressStates.Good;
                    }
                }
                UpdateCommands();

                // Subscribes before starting so that no event is missed. The completion handler
                // removes both handlers, so each save adds them once.
                _FrameWorkController.ProgressChanged += this.FrameWorkController_WriteHIsProgressChanged;
                _FrameWorkController.WriteProcessCompleted += this.FrameWorkController_WriteHIsProcessCompleted;
                _FrameWorkController.DoFinalProgrammingOnInstruments();
            }
        }

        /// <summary>
        /// Copies the reported percentage into the bar. Commands are not refreshed here; completion
        /// does that.
        /// </summary>
        private void FrameWorkController_WriteHIsProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ProgressViewModel != null)
            {
                ProgressViewModel.Progress = e.ProgressPercentage;
            }
        }
        private void FrameWorkController_WriteHIsProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            // Restores the cursor set by StartSave and detaches both handlers added there.
            Mouse.OverrideCursor = Cursors.Arrow;
            _FrameWorkController.ProgressChanged -= this.FrameWorkController_WriteHIsProgressChanged;
            _FrameWorkController.WriteProcessCompleted -= this.FrameWorkController_WriteHIsProcessCompleted;

            if (ProgressViewModel != null)
            {
                // Set on failure too, so CanContinue becomes true either way. CanExit still needs
                // every side to be free of Error.
                ProgressViewModel.Progress = PROGRESS_COMPLETE;
            }

            // Cancelled short-circuits, so the cast of Result happens only when the run was not
            // cancelled. Only instrument parts are marked Error. A failed host-only save changes
            // no side state and leaves SaveState as it was.
            if (e.Cancelled || (CommunicationStatusMessage)e.Result != CommunicationStatusMessage.Success)
            {
                if (DeviceSaveOption == DeviceSaveOptions.Instrument ||
                    DeviceSaveOption == DeviceSaveOptions.Both)
                {
                    if (_Session.LeftProductActivated)
                    {
                        LeftSaveProgress.InstrumentState = ConnectionProgressStates.Error;
                        SaveState = ConnectionProgressStates.Error;
                    }

                    if (_Session.RightProductActivated)
                    {
                        RightSaveProgress.InstrumentState = ConnectionProgressStates.Error;
                        SaveState = ConnectionProgressStates.Error;
                    }
                }
            }
            else
            {
                // Success path: each part that was requested is marked Good on the activated
                // sides, and its dirty flags are cleared.
                SaveState = ConnectionProgressStates.Good;

                if (DeviceSaveOption == DeviceSaveOptions.Host ||
                    DeviceSaveOption == DeviceSaveOptions.Both)
                {
                    if (_Session.LeftProductActivated)
                    {
                        LeftSaveProgress.DatabaseState = ConnectionProgressStates.Good;
                    }
                    if (_Session.RightProductActivated)
                    {
                        RightSaveProgress.DatabaseState = ConnectionProgressStates.Good;
                    }

                    // The Framework flags are cleared for Host or Both. The HI flags below are
                    // cleared for Instrument or Both, so Both clears both sets.
                    _Session.ClearAllDirtyFlags(DirtyFlag.Framework);
                }

                if (DeviceSaveOption == DeviceSaveOptions.Instrument ||
                    DeviceSaveOption == DeviceSaveOptions.Both)
                {
                    if (_Session.LeftProductActivated)
                    {
                        LeftSaveProgress.InstrumentState = ConnectionProgressStates.Good;
                    }
                    if (_Session.RightProductActivated)
                    {
                        RightSaveProgress.InstrumentState = ConnectionProgressStates.Good;
                    }

                    _Session.ClearAllDirtyFlags(DirtyFlag.HI);
                }

                // The title changes to the saved text only on success.
                WindowTitle = GetString(RunTimeStringIDs.Saved);
            }
            PerformNextActionAfterSave();
        }

        /// <summary>
        /// Auto-continues when the state machine started in SaveDevicesWinMedTrax and the save
        /// succeeded; the commands are not refreshed on that path. In every other case the commands
        /// are refreshed so the user can choose Exit or Continue.
        /// </summary>
        private void PerformNextActionAfterSave()
        {
            if (StateMachine != null)
            {
                if (StateMachine.InitialState.Equals(ConnectionWindowState.SaveDevicesWinMedTrax) && SaveState == ConnectionProgressStates.Good)
                {
                    StateMachine.SetNextState(ConnectionStateEvents.Continue);
                }
                else
                {
                    UpdateCommands();
                }
            }
            else
            {
                UpdateCommands();
            }
        }

        #region Command Methods
        /// <summary>
        /// Needs a window, progress at exactly 100, and neither part of either side in Error. It
        /// also needs no connection loss during async work. For example, a left instrument Error
        /// makes this false while CanContinue is still true.
        /// </summary>
        private bool CanExit(Window window)
        {
            return window != null && ProgressViewModel != null &&
                   ProgressViewModel.Progress == PROGRESS_COMPLETE &&
                   IsValidSaveState(LeftSaveProgress) && IsValidSaveState(RightSaveProgress) &&
                   (_CanExit == true);
        }

        /// <summary>
        /// With a state machine, exiting is left to the ExitFittingSoftware transition. Otherwise
        /// this closes the dialog window and then the application's main window.
        /// </summary>
        private void ExecuteExit(Window window)
        {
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

        /// <summary>
        /// Needs only a window and completed progress, so Continue is allowed after a failed save.
        /// </summary>
        private bool CanContinue(Window window)
        {
            return window != null && ProgressViewModel != null && ProgressViewModel.Progress == PROGRESS_COMPLETE;
        }

        /// <summary>
        /// With a state machine, an instrument Error on either side raises Failed, and anything
        /// else raises SaveDevicesCompleted. Without one, a recorded connection loss closes with
        /// the LostConnection result; otherwise the window simply closes.
        /// </summary>
        private void ExecuteContinue(Window window)
        {
            if (StateMachine != null)
            {
                if (LeftSaveProgress.InstrumentState == ConnectionProgressStates.Error ||
                    RightSaveProgress.InstrumentState == ConnectionProgressStates.Error)
                {
                    StateMachine.SetNextState(ConnectionStateEvents.Failed);
                }
                else
                {
                    StateMachine.SetNextState(ConnectionStateEvents.SaveDevicesCompleted);
                }
            }
            else
            {
                if (_ReConnectRequested == true)
                {
                    CloseWindow(ConnectionWindowResults.LostConnection);
                }
                else
                {
                    window.Close();
                }
            }
        }

        #endregion

        /// <summary>
        /// A null progress counts as invalid. Only Error fails the check, so Waiting and Progress
        /// pass; for example, database Good with instrument Progress returns true.
        /// </summary>
        private bool IsValidSaveState(SaveProgress progress)
        {
            return progress != null &&
                    progress.DatabaseState != ConnectionProgressStates.Error &&
                    progress.InstrumentState != ConnectionProgressStates.Error;
        }

        /// <summary>
        /// The command conditions read fields that raise no notifications, so WPF must be told
        /// explicitly to re-query CanExecute. Calling this after Dispose throws, because the
        /// commands are null by then.
        /// </summary>
        private void UpdateCommands()
        {
            ExitCommand.RaiseCanExecuteChanged();
            ContinueCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Builds a new list on each call. The bindings hold the command instances that exist at
        /// call time, so call this before Dispose.
        /// </summary>
        public List<KeyBinding> GetKeyBindings()
        {
            List<KeyBinding> keyBinds = new List<KeyBinding>
            {
                // Used to catch Hotkeys
                new KeyBinding(ContinueCommand, Key.Return, ModifierKeys.None),
                new KeyBinding(ExitCommand, Key.Escape, ModifierKeys.None)
            };
            return keyBinds;
        }

        /// <summary>
        /// Removes the connection-lost override under the same condition the constructor used to
        /// install it. It then releases the commands and disposes the base.
        /// </summary>
        public void Dispose()
        {
            // If the connection state machine is null, then we are using this window self contained
            if (StateMachine == null && _FrameWorkController != null)
            {
                _FrameWorkController.ConnectionLostEventOverride = null;
            }
            ExitCommand = null;
            ContinueCommand = null;
            base.Dispose();
        }

        /// <summary>
        /// These IDs are looked up through GetString at run time; the trailing comments show the
        /// matching text.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string InitialTitleText = "7636";// => "The current fitting session is being saved.";
            public static readonly string CompleteTitleText = "7637";// => "The current fitting session has been saved.";
            public static readonly string CompleteFailedTitleText = "7864";// => "The current fitting session has not been saved.";
            public static readonly string DisconnectTitle = "7720";// => "The connection to the instrument(s) was lost.";
            public static readonly string RightInstrument = "7638";// => "Right Instrument";
            public static readonly string LeftInstrument = "7639";// => "Left Instrument";
            public static readonly string AlwaysShow = "7640";// => "Always show save confirmation";
            public static readonly string SaveToDatabase = "7641";// => "Save to Database";
            public static readonly string SavedToDatabase = "8354";// => "Saved to Database";
            public static readonly string SaveToInstrument = "7642";// => "Save to Instrument";
            public static readonly string SavedToInstrument = "8355";// => "Saved to Instrument";
            public static readonly string DatabaseInstrumentMessage = "7643";// => "It is OK to disconnect the instrument(s). " +
                                                                             //"Open and close the battery doors on the instrument(s) to use the programming created in the session";
            public static readonly string DatabaseMessage = "7644";// => "The fitting session was saved to the database.";
            public static readonly string InstrumentMessage = "7645";// => "The fitting session was saved to the instrument.";
            public static readonly string Stop = "7646";// => "Stop";
            public static readonly string Exit = "7647";// => "Exit JALLERIX";
            public static readonly string Continue = "7648";// => "Continue Fitting";
            public static readonly string Saving = "7883";// => "Saving";
            public static readonly string Saved = "6819";// => "Saved";
        }

        /// <summary>
        /// String Ids used for Design-time
        /// </summary>
        /// <remarks>
        /// This is done to facilitate the validation by stringmanager.
        /// The strings below are NOT to be referenced in code.
        /// </remarks>
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Each entry pairs its member name with an ObjectName that holds a fixed id of -1 and
            /// the literal text. InitializeDesignFields reads only InitialTitleText.
            /// </summary>
            public static readonly Tuple<string, ObjectName> InitialTitleText = new Tuple<string, ObjectName>(nameof(InitialTitleText), new ObjectName(-1, "The current fitting session is being saved."));
            public static readonly Tuple<string, ObjectName> CompleteTitleText = new Tuple<string, ObjectName>(nameof(CompleteTitleText), new ObjectName(-1, "The current fitting session has been saved."));
            public static readonly Tuple<string, ObjectName> CompleteFailedTitleText = new Tuple<string, ObjectName>(nameof(CompleteFailedTitleText), new ObjectName(-1, "The current fitting session has not been saved."));
            public static readonly Tuple<string, ObjectName> DisconnectTitle = new Tuple<string, ObjectName>(nameof(DisconnectTitle), new ObjectName(-1, "The connection to the instrument(s) was lost."));
            public static readonly Tuple<string, ObjectName> RightInstrument = new Tuple<string, ObjectName>(nameof(RightInstrument), new ObjectName(-1, "Right Instrument"));
            public static readonly Tuple<string, ObjectName> LeftInstrument = new Tuple<string, ObjectName>(nameof(LeftInstrument), new ObjectName(-1, "Left Instrument"));
            public static readonly Tuple<string, ObjectName> AlwaysShow = new Tuple<string, ObjectName>(nameof(AlwaysShow), new ObjectName(-1, "Always show save confirmation"));
            public static readonly Tuple<string, ObjectName> SaveToDatabase = new Tuple<string, ObjectName>(nameof(SaveToDatabase), new ObjectName(-1, "Save to Database"));
            public static readonly Tuple<string, ObjectName> SavedToDatabase = new Tuple<string, ObjectName>(nameof(SaveToDatabase), new ObjectName(-1, "Saved to Database"));
            public static readonly Tuple<string, ObjectName> SaveToInstrument = new Tuple<string, ObjectName>(nameof(SaveToInstrument), new ObjectName(-1, "Save to Instrument"));
            public static readonly Tuple<string, ObjectName> SavedToInstrument = new Tuple<string, ObjectName>(nameof(SavedToInstrument), new ObjectName(-1, "Saved to Instrument"));
            public static readonly Tuple<string, ObjectName> DatabaseInstrumentMessage = new Tuple<string, ObjectName>(nameof(DatabaseInstrumentMessage), new ObjectName(-1, "It is OK to disconnect the instrument(s). Open and close the battery doors on the instrument(s) to use the programming created in the session"));
            public static readonly Tuple<string, ObjectName> DatabaseMessage = new Tuple<string, ObjectName>(nameof(DatabaseMessage), new ObjectName(-1, "The fitting session was saved to the database."));
            public static readonly Tuple<string, ObjectName> InstrumentMessage = new Tuple<string, ObjectName>(nameof(InstrumentMessage), new ObjectName(-1, "The fitting session was saved to the instrument."));
            public static readonly Tuple<string, ObjectName> Stop = new Tuple<string, ObjectName>(nameof(Stop), new ObjectName(-1, "Stop"));
            public static readonly Tuple<string, ObjectName> Exit = new Tuple<string, ObjectName>(nameof(Exit), new ObjectName(-1, "Exit JALLERIX"));
            public static readonly Tuple<string, ObjectName> Continue = new Tuple<string, ObjectName>(nameof(Continue), new ObjectName(-1, "Continue Fitting"));
            public static readonly Tuple<string, ObjectName> Saving = new Tuple<string, ObjectName>(nameof(Saving), new ObjectName(-1, "Saving"));
            public static readonly Tuple<string, ObjectName> Saved = new Tuple<string, ObjectName>(nameof(Saved), new ObjectName(-1, "Saved"));
        }
        #endregion
    }
}
