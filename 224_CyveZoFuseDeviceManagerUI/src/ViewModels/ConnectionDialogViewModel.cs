namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using Common;
    using ConnectionStateMachine;
    using Library.StringService;
    using Models;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.DomainSupport;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase.Common;
    using CyveZo.Fuse.UI.Popups.ViewModels;
    using CyveZo.Fuse.UI.Support;

    /// <summary>
    /// Provides a view model for a ConnectionDialog.
    /// </summary>
    /// <remarks>
    /// Design time data, add this attribute in the dxn file inside Blend.
    /// <d:DataContext
    ///     d:DesignSource="{d:DesignInstance viewmodels:ConnectionDialogViewModel, IsDesignTimeCreatable=False}" />     
    /// </remarks>
    public class ConnectionDialogViewModel : ConnectionBaseViewModel
    {
        /// <summary>
        /// Reused member identifies runtime StringIDs.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// Gets the value of Connection StringID.
            /// </summary>
            public static readonly string Connection = "7814";

            /// <summary>
            /// Gets the value of Simulation StringID.
            /// </summary>
            public static readonly string Simulation = "7815";

            /// <summary>
            /// Gets the value of Calibrate StringID.
            /// </summary>
            public static readonly string Calibrate = "7816";

            /// <summary>
            /// Gets the value of Reconfigure StringID.
            /// </summary>
            public static readonly string Reconfigure = "7817";

            /// <summary>
            /// Gets the value of ConnectionLost StringID.
            /// </summary>
            public static readonly string ConnectionLost = "7818";

            /// <summary>
            /// Gets the value of Simulate Then Connect StringID.
            /// </summary>
            public static readonly string SimulateThenConnect = "7819";

            /// <summary>
            /// Gets the value of Read StringID.
            /// </summary>
            public static readonly string Read = "7820";

            /// <summary>
            /// Gets the value of CalibrateDFS StringID.
            /// </summary>
            public static readonly string CalibrateDFS = "3881";

            /// <summary>
            /// Gets the value of LoggingEnabled StringID.
            /// </summary>
            public static readonly string LoggingEnabled = "6658";

            /// <summary>
            /// Gets the value of Save StringID.
            /// </summary>
            public static readonly string Save = "2184";

            /// <summary>
            /// Gets the value of Compression Mode StringID.
            /// </summary>
            public static readonly string CompressionMode = "7933";

            /// <summary>
            /// Gets the value of Physical Properties StringID.
            /// </summary>
            public static readonly string PhysicalProperties = "3052";

            /// <summary>
            /// Gets the value of UnsavedChanges StringID.
            /// </summary>
            public static readonly string UnsavedChanges = "3023";

            /// <summary>
            /// Gets the value of AutoRelate StringID.
            /// </summary>
            public static readonly string AutoRelate = "5093";

            /// <summary>
            /// Gets the value of Select Instruments StringID.
            /// </summary>
            public static readonly string SelectInstruments = "8885";

            /// <summary>
            /// Gets the value of Audiogram StringID.
            /// </summary>
            public static readonly string Audiogram = "2148";
        }

        /// <summary>
        /// Reused member identifies design time StringIDs.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Gets the value of Connection StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Connection = new Tuple<string, ObjectName>("Connection", new ObjectName(-1, "Connection"));

            /// <summary>
            /// Gets the value of Simulation StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Simulation = new Tuple<string, ObjectName>("Simulation", new ObjectName(-1, "Simulation"));

            /// <summary>
            /// Gets the value of Calibrate StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Calibrate = new Tuple<string, ObjectName>("Calibrate", new ObjectName(-1, "Calibrate"));

            /// <summary>
            /// Gets the value of Reconfigure StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Reconfigure = new Tuple<string, ObjectName>("Reconfigure", new ObjectName(-1, "Reconfigure"));

            /// <summary>
            /// Gets the value of ConnectionLost StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> ConnectionLost = new Tuple<string, ObjectName>("ConnectionLost", new ObjectName(-1, "Connection Lost"));

            /// <summary>
            /// Gets the value of Simulate Then Connect StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> SimulateThenConnect = new Tuple<string, ObjectName>("SimulateThenConnect", new ObjectName(-1, "Simulate Then Connect"));

            /// <summary>
            /// Gets the value of Read StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Read = new Tuple<string, ObjectName>("Read", new ObjectName(-1, "Read"));

            /// <summary>
            /// Gets the value of CalibrateDFS StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> CalibrateDFS = new Tuple<string, ObjectName>("CalibrateDFS", new ObjectName(-1, "Calibrate DFS"));

            /// <summary>
            /// Gets the value of Save StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Save = new Tuple<string, ObjectName>("Save", new ObjectName(-1, "Save"));

            /// <summary>
            /// Gets the value of Physical Properties StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> PhysicalProperties = new Tuple<string, ObjectName>("PhysicalProperties", new ObjectName(-1, "PhysicalProperties"));

            /// <summary>
            /// Gets the value of Select Instruments StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> SelectInstruments = new Tuple<string, ObjectName>("SelectInstruments", new ObjectName(-1, "Select Instruments"));

            /// <summary>
            /// Gets the value of Audiogram StringID.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Audiogram = new Tuple<string, ObjectName>("Audiogram", new ObjectName(-1, "Audiogram"));
        }

        /// <summary>
        /// Reused member identifies the ButtonModes Dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonModeProperty = DependencyProperty.Register("ButtonMode", typeof(ButtonModes), typeof(ConnectionDialogViewModel));

        /// <summary>
        /// Reused member identifies the WindowTitle Dependency property.
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(ObjectName), typeof(ConnectionDialogViewModel));

        /// <summary>
        /// CurrentConnectionViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty CurrentConnectionViewModelStateParameterProperty =
            DependencyProperty.Register(
                "CurrentConnectionViewModelStateParameter",
                typeof(ConnectionViewModelStateParameter),
                typeof(ConnectionDialogViewModel),
                new PropertyMetadata(OnCurrentConnectionViewModelStateParameterChanged));

        /// <summary>
        /// PreviousConnectionViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty PreviousConnectionViewModelStateParameterProperty =
            DependencyProperty.Register(
                "PreviousConnectionViewModelStateParameter",
                typeof(ConnectionViewModelStateParameter),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ConnectionTypeViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ConnectionTypeViewModelProperty =
            DependencyProperty.Register(
                "ConnectionTypeViewModel",
                typeof(ConnectionTypeViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ConnectionViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ConnectionViewModelProperty =
            DependencyProperty.Register(
                "ConnectionViewModel",
                typeof(ConnectionViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ConnectionWarningViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ConnectionWarningViewModelProperty =
            DependencyProperty.Register(
                "ConnectionWarningViewModel",
                typeof(ConnectionWarningViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ConnectionValidatePinCodeViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ConnectionValidatePinCodeViewModelProperty =
            DependencyProperty.Register(
                "ConnectionValidatePinCodeViewModel",
                typeof(ConnectionValidatePinCodeViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ConnectionInvalidPinWarningViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ConnectionInvalidPinWarningViewModelProperty =
            DependencyProperty.Register(
                "ConnectionInvalidPinWarningViewModel",
                typeof(ConnectionInvalidPinWarningViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ConnectionDFSViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ConnectionDFSViewModelProperty =
            DependencyProperty.Register(
                "ConnectionDFSViewModel",
                typeof(ConnectionDFSViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ConnectionDirectionalityViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ConnectionDirectionalityViewModelProperty =
            DependencyProperty.Register(
                "ConnectionDirectionalityViewModel",
                typeof(ConnectionDirectionalityViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ConnectionCompressionSelectionViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ConnectionCompressionSelectionViewModelProperty =
            DependencyProperty.Register(
                "ConnectionCompressionSelectionViewModel",
                typeof(ConnectionCompressionSelectionViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ConnectionWirelessViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ConnectionWirelessViewModelProperty =
            DependencyProperty.Register(
                "ConnectionWirelessViewModel",
                typeof(ConnectionWirelessViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// DisconnectViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty DisconnectViewModelProperty =
            DependencyProperty.Register(
                "DisconnectViewModel",
                typeof(DisconnectViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// SaveViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty SaveViewModelProperty =
            DependencyProperty.Register(
                "SaveViewModel",
                typeof(SaveViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// ExitFittingSoftwareViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ExitFittingSoftwareViewModelProperty =
            DependencyProperty.Register(
                "ExitFittingSoftwareViewModel",
                typeof(ExitFittingSoftwareViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// AutoRelateViewModel Dependency Property.
        /// </summary>
        public static readonly DependencyProperty AutoRelateViewModelProperty =
            DependencyProperty.Register(
                "AutoRelateViewModel",
                typeof(AutoRelateViewModel),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// SizeToContent Dependency Property.
        /// </summary>
        public static readonly DependencyProperty SizeToContentProperty =
            DependencyProperty.Register(
                "SizeToContent",
                typeof(SizeToContent),
                typeof(ConnectionDialogViewModel));

        /// <summary>
        /// Represents a event handler for "UpdateConnectionState" event.
        /// </summary>
        /// <param name="connectionState">Connection state instance.</param>
        public delegate void UpdateConnectionStateEvent(ConnectionStates connectionState);

        /// <summary>
        /// Represents a event handler for "UpdateConnectionViewModelState" event.
        /// </summary>
        /// <param name="connectionViewModelState">Connection view model state instance.</param>
        public delegate void UpdateConnectionViewModelStateEvent(ConnectionViewModelStates connectionViewModelState);

        /// <summary>
        /// Event for "UpdateConnectionState".
        /// </summary>
        public event UpdateConnectionStateEvent UpdateConnectionState;

        /// <summary>
        /// Event for "UpdateConnectionViewModelState".
        /// </summary>
        public event UpdateConnectionViewModelStateEvent UpdateConnectionViewModelState;

        /// <summary>
        /// Gets or sets the button mode of the window.
        /// </summary>
        public ButtonModes ButtonMode
        {
            get { return (ButtonModes)GetValue(ButtonModeProperty); }
            set { SetValue(ButtonModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value representing window title.
        /// </summary>
        public ObjectName WindowTitle
        {
            get { return (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets current connection view model state.
        /// </summary>
        public ConnectionViewModelStateParameter CurrentConnectionViewModelStateParameter
        {
            get { return (ConnectionViewModelStateParameter)GetValue(CurrentConnectionViewModelStateParameterProperty); }
            set { SetValue(CurrentConnectionViewModelStateParameterProperty, value); }
        }

        /// <summary>
        /// Gets or sets previous connection view model state.
        /// </summary>
        public ConnectionViewModelStateParameter PreviousConnectionViewModelStateParameter
        {
            get { return (ConnectionViewModelStateParameter)GetValue(PreviousConnectionViewModelStateParameterProperty); }
            set { SetValue(PreviousConnectionViewModelStateParameterProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ConnectionTypeViewModel.
        /// </summary>
        public ConnectionTypeViewModel ConnectionTypeViewModel
        {
            get { return (ConnectionTypeViewModel)GetValue(ConnectionTypeViewModelProperty); }
            set { SetValue(ConnectionTypeViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ConnectionViewModel.
        /// </summary>
        public ConnectionViewModel ConnectionViewModel
        {
            get { return (ConnectionViewModel)GetValue(ConnectionViewModelProperty); }
            set { SetValue(ConnectionViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ConnectionWarningViewModel.
        /// </summary>
        public ConnectionWarningViewModel ConnectionWarningViewModel
        {
            get { return (ConnectionWarningViewModel)GetValue(ConnectionWarningViewModelProperty); }
            set { SetValue(ConnectionWarningViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ConnectionValidatePinCodeViewModel.
        /// </summary>
        public ConnectionValidatePinCodeViewModel ConnectionValidatePinCodeViewModel
        {
            get { return (ConnectionValidatePinCodeViewModel)GetValue(ConnectionValidatePinCodeViewModelProperty); }
            set { SetValue(ConnectionValidatePinCodeViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ConnectionInvalidPinWarningViewModel.
        /// </summary>
        public ConnectionInvalidPinWarningViewModel ConnectionInvalidPinWarningViewModel
        {
            get { return (ConnectionInvalidPinWarningViewModel)GetValue(ConnectionInvalidPinWarningViewModelProperty); }
            set { SetValue(ConnectionInvalidPinWarningViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ConnectionDFSViewModel.
        /// </summary>
        public ConnectionDFSViewModel ConnectionDFSViewModel
        {
            get { return (ConnectionDFSViewModel)GetValue(ConnectionDFSViewModelProperty); }
            set { SetValue(ConnectionDFSViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ConnectionDirectionalityViewModel.
        /// </summary>
        public ConnectionDirectionalityViewModel ConnectionDirectionalityViewModel
        {
            get { return (ConnectionDirectionalityViewModel)GetValue(ConnectionDirectionalityViewModelProperty); }
            set { SetValue(ConnectionDirectionalityViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ConnectionCompressionSelectionViewModel.
        /// </summary>
        public ConnectionCompressionSelectionViewModel ConnectionCompressionSelectionViewModel
        {
            get { return (ConnectionCompressionSelectionViewModel)GetValue(ConnectionCompressionSelectionViewModelProperty); }
            set { SetValue(ConnectionCompressionSelectionViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ConnectionWirelessViewModel.
        /// </summary>
        public ConnectionWirelessViewModel ConnectionWirelessViewModel
        {
            get { return (ConnectionWirelessViewModel)GetValue(ConnectionWirelessViewModelProperty); }
            set { SetValue(ConnectionWirelessViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of DisconnectViewModel.
        /// </summary>
        public DisconnectViewModel DisconnectViewModel
        {
            get { return (DisconnectViewModel)GetValue(DisconnectViewModelProperty); }
            set { SetValue(DisconnectViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of SaveViewModel.
        /// </summary>
        public SaveViewModel SaveViewModel
        {
            get { return (SaveViewModel)GetValue(SaveViewModelProperty); }
            set { SetValue(SaveViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of ExitSoftwareViewModel.
        /// </summary>
        public ExitFittingSoftwareViewModel ExitFittingSoftwareViewModel
        {
            get { return (ExitFittingSoftwareViewModel)GetValue(ExitFittingSoftwareViewModelProperty); }
            set { SetValue(ExitFittingSoftwareViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets an instance of AutoRelateViewModel.
        /// </summary>
        public AutoRelateViewModel AutoRelateViewModel
        {
            get { return (AutoRelateViewModel)GetValue(AutoRelateViewModelProperty); }
            set { SetValue(AutoRelateViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value representing SizeToContent Dependency property.
        /// </summary>
        public new SizeToContent SizeToContent
        {
            get { return (SizeToContent)this.GetValue(SizeToContentProperty); }
            set { this.SetValue(SizeToContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets update "ConnectionViewModelStateParameter".
        /// </summary>
        public DelegateCommand<ConnectionViewModelStateParameter> UpdateConnectionViewModelStateParameterCommand { get; private set; }

        /// <summary>
        /// Gets or sets "UpdateConnectionStateParameter".
        /// </summary>
        public DelegateCommand<ConnectionStateParameter> UpdateConnectionStateParameterCommand { get; private set; }

        /// <summary>
        /// Gets or sets close command.
        /// </summary>
        public DelegateCommand CloseCommand { get; private set; }

        /// <summary>
        /// Reused member tracks the datadriven UI update events from SM.
        /// </summary>
        private DependencyPropertyDescriptor _DFSWindowTitleDescriptor;

        private bool _ShowCommunicationDevices = false;

        private ISession _Session;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionDialogViewModel" /> class.
        /// </summary>
        public ConnectionDialogViewModel()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionDialogViewModel" /> class.
        /// </summary>
        /// <param name="session">The session reference.</param>
        /// <param name="frameworkController">The framework controller.</param>
        /// <param name="stringService">The string service.</param>
        public ConnectionDialogViewModel(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService)
            : this(session, frameworkController, stringService, ConnectionWindowState.Connect)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionDialogViewModel" /> class.
        /// </summary>
        /// <param name="session">The session reference.</param>
        /// <param name="frameworkController">The framework controller.</param>
        /// <param name="stringService">The string service.</param>
        /// <param name="initialState">The initial state.</param>
        public ConnectionDialogViewModel(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService, ConnectionWindowState initialState)
            : this(session, frameworkController, stringService, initialState, null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionDialogViewModel" /> class.
        /// </summary>
        /// <param name="session">The session reference.</param>
        /// <param name="frameworkController">The framework controller.</param>
        /// <param name="stringService">The string service.</param>
        /// <param name="initialState">The initial state.</param>
        /// <param name="closeCommand">Close Command.</param>
        /// <param name="showCommDevice">if set to <c>true</c> [show comm device].</param>
        public ConnectionDialogViewModel(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService, ConnectionWindowState initialState, DelegateCommand closeCommand, bool showCommDevice)
            : base(stringService, null)
        {
            // InitializeCommands must run before InitializeViewModels, so the commands exist by
            // the time the state machine and the child view models can reach this instance through
            // the reference passed to StateMachine.
            InitializeCommands();
            // _ShowCommunicationDevices is set before anything that reads it runs.
            // UpdateWindowTitle and the default branch of the connection-state title switch both
            // pick between the Connection and Select Instruments titles from this flag.
            _ShowCommunicationDevices = showCommDevice;
            // The child view models and the state machine are created here, before the design-time
            // or run-time fields are set. InitializeRunTimeFields calls StateMachine.Initialize,
            // which needs StateMachine to be assigned already.
            InitializeViewModels(session, frameworkController, stringService, closeCommand);

            // In design mode no state machine is created, so only the placeholder strings and
            // empty state parameters are set up. Nothing here may call into StateMachine in that
            // case.
            if (IsInDesignMode)
            {
                // Design mode uses the DesignTimeStringIDs placeholders, whose names are written
                // out, so the designer needs no string service lookup.
                InitializeDesignFields(initialState);
            }
            else
            {
                // At run time the strings are loaded, the title is set and the state machine is
                // started, in that order.
                InitializeRunTimeFields(initialState, showCommDevice);
            }
        }

        /// <summary>
        /// Both commands pass their parameter through unchanged. Their handlers ignore a null
        /// parameter and a parameter whose Sender is null.
        /// </summary>
        private void InitializeCommands()
        {
            UpdateConnectionViewModelStateParameterCommand = new DelegateCommand<ConnectionViewModelStateParameter>(
                (c) =>
                {
                    UpdateConnectionViewModelStateExecute(c);
                });

            UpdateConnectionStateParameterCommand = new DelegateCommand<ConnectionStateParameter>(
                (c) =>
                {
                    UpdateConnectionStateExecute(c);
                });
        }
        /// <summary>
        /// Builds every step's view model and shares one StateMachine with them. In design mode
        /// StateMachine stays unset, so each child receives whatever value the base class holds.
        /// </summary>
        private void InitializeViewModels(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService, DelegateCommand closeCommand)
        {
            // CloseCommand is null when the dialog is built through the shorter constructors,
            // because they pass null down to this one.
            CloseCommand = closeCommand;

            if (!IsInDesignMode)
            {
                // The state machine receives this dialog view model along with the session and
                // framework controller, so it can drive the dialog's commands and state.
                StateMachine = new StateMachine(this, session, frameworkController);
            }

            ConnectionTypeViewModel = new ConnectionTypeViewModel(session, stringService, StateMachine);
            ConnectionViewModel = new ConnectionViewModel(session, stringService, StateMachine);
            ConnectionWirelessViewModel = new ConnectionWirelessViewModel(session, stringService, StateMachine);
            ConnectionWarningViewModel = new ConnectionWarningViewModel(session, stringService, StateMachine);
            ConnectionValidatePinCodeViewModel = new ConnectionValidatePinCodeViewModel(session, stringService, StateMachine);
            ConnectionInvalidPinWarningViewModel = new ConnectionInvalidPinWarningViewModel(session, stringService, StateMachine);
            ConnectionDFSViewModel = new ConnectionDFSViewModel(session, stringService, StateMachine);
            ConnectionDirectionalityViewModel = new ConnectionDirectionalityViewModel(session, stringService, StateMachine);
            ConnectionCompressionSelectionViewModel = new ConnectionCompressionSelectionViewModel(session, stringService, StateMachine);
            DisconnectViewModel = new DisconnectViewModel(session, stringService, StateMachine);
            SaveViewModel = new SaveViewModel(session, stringService, StateMachine);
            ExitFittingSoftwareViewModel = new ExitFittingSoftwareViewModel(session, stringService, StateMachine);
            // AutoRelateViewModel is the only child built without the state machine. It reports
            // back through its AutoRelateActionCompleted event, which is subscribed to on the next
            // line.
            AutoRelateViewModel = new AutoRelateViewModel(session, stringService, true);
            // The subscription is paired with an unsubscribe in Dispose. Without that removal, the
            // child would keep a reference to this instance after the dialog closes.
            AutoRelateViewModel.AutoRelateActionCompleted += HandleAutoRelateActionForFittingSoftwareExit;

            // get descriptor for DFS window title change
            this._DFSWindowTitleDescriptor = DependencyPropertyDescriptor.FromProperty(ConnectionDFSViewModel.WindowTitleProperty, typeof(ConnectionDFSViewModel));
            // The value-changed hook is only attached when a descriptor was found. FromProperty
            // can return null, and ConnectionDFSViewModel must exist to serve as the event source.
            if (this._DFSWindowTitleDescriptor != null && ConnectionDFSViewModel != null)
            {
                // AddValueChanged holds a reference to the handler. Dispose removes it again;
                // leaving it in place would keep this view model reachable through the descriptor.
                this._DFSWindowTitleDescriptor.AddValueChanged(ConnectionDFSViewModel, UpdateDFSWindowTitle);
            }

            // _Session is only read when the DFS calibration title is built. It stays null when
            // the parameterless constructor is used, and SetCalibrateDFSWindowTitle checks for
            // that.
            _Session = session;
        }

        /// <summary>
        /// The order matters here. The strings must be loaded before UpdateWindowTitle calls
        /// GetString, and the state parameters must be non-null before the state machine starts
        /// raising state changes.
        /// </summary>
        private void InitializeRunTimeFields(ConnectionWindowState initialState, bool showCommDevice)
        {
            // Populate the RunTime strings with their corresponding values.
            AddStrings(typeof(RunTimeStringIDs));

            // Set the window title
            UpdateWindowTitle(initialState);

            // The dialog starts with manual sizing rather than sizing to its content.
            SizeToContent = SizeToContent.Manual;
            // The current and previous parameters start as empty instances rather than null.
            // UpdateDFSWindowTitle reads CurrentConnectionViewModelStateParameter.ConnectionState
            // without a null check.
            CurrentConnectionViewModelStateParameter = new ConnectionViewModelStateParameter();
            // Previous starts as a separate empty instance, so the first transition can move it
            // aside without it ever being null.
            PreviousConnectionViewModelStateParameter = new ConnectionViewModelStateParameter();

            // Everything is set
            // Start the state machine.
            StateMachine.Initialize(initialState, showCommDevice);
        }

        /// <summary>
        /// The design-time path sets no title, no size mode and no button mode. It only provides
        /// the strings and non-null state parameters for the designer.
        /// </summary>
        private void InitializeDesignFields(ConnectionWindowState initialState)
        {
            // Populate the Design Time strings with their corresponding values.
            AddStrings(typeof(DesignTimeStringIDs));
            // These are non-null for the same reason as at run time: bindings and the title
            // handler read the parameter's ConnectionState.
            CurrentConnectionViewModelStateParameter = new ConnectionViewModelStateParameter();
            PreviousConnectionViewModelStateParameter = new ConnectionViewModelStateParameter();
        }

        /// <summary>
        /// Handles a step change. It records the old step as previous, makes the new one current,
        /// and then lets a listener animate the change. When no one listens, it advances at once.
        /// </summary>
        private void UpdateConnectionViewModelStateExecute(ConnectionViewModelStateParameter parameter)
        {
            // A null parameter or a null Sender leaves both state parameters unchanged and does
            // not advance the state machine.
            if (parameter != null && parameter.Sender != null)
            {
                // Previous must be assigned before Current is overwritten, otherwise the outgoing
                // step would be lost.
                PreviousConnectionViewModelStateParameter = CurrentConnectionViewModelStateParameter;
                // Setting Current fires OnCurrentConnectionViewModelStateParameterChanged, which
                // updates ButtonMode before listeners are notified.
                CurrentConnectionViewModelStateParameter = parameter;

                // When a listener is attached, it is expected to call AnimationCompleted itself
                // once its transition finishes. Otherwise the state machine would stall in this
                // step.
                if (UpdateConnectionViewModelState != null)
                {
                    UpdateConnectionViewModelState(parameter.ConnectionState);
                }
                else
                {
                    // With no listener there is no animation to wait for, so the next action runs
                    // straight away.
                    AnimationCompleted();
                }
            }
        }

        /// <summary>
        /// Relays a connection state from the state machine to any listener, then updates the
        /// window title for that state. A null parameter or a null Sender is ignored.
        /// </summary>
        private void UpdateConnectionStateExecute(ConnectionStateParameter parameter)
        {
            if (parameter != null && parameter.Sender != null)
            {
                if (UpdateConnectionState != null)
                {
                    // Listeners are notified before the title changes, so a handler that reads
                    // WindowTitle still sees the title of the previous state.
                    UpdateConnectionState(parameter.ConnectionState);
                }

                // Update Window Title with respect to connection state
                ConnectionDialogViewModel_UpdateConnectionState(parameter.ConnectionState);
            }
        }

        /// <summary>
        /// Reused member UpdateDFSWindowTitle.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="args">Event Arguments.</param>
        private void UpdateDFSWindowTitle(object sender, EventArgs args)
        {
            // The DFS view model's title is copied only while the DFS step is current, so a title
            // change raised in any other step does not overwrite the dialog title.
            if (ConnectionDFSViewModel != null && CurrentConnectionViewModelStateParameter.ConnectionState == ConnectionViewModelStates.DFS)
            {
                // This keeps the dialog title tracking the DFS step's own title for as long as
                // that step is shown.
                this.WindowTitle = this.ConnectionDFSViewModel.WindowTitle;
            }
        }

        /// <summary>
        /// Set simulation products.
        /// </summary>
        /// <param name="rightProduct">Right product.</param>
        /// <param name="leftProduct">Left product.</param>
        internal void SetSimulationProducts(Product rightProduct, Product leftProduct)
        {
            // StateMachine is null in design mode and after Dispose; in both cases the call does
            // nothing.
            if (StateMachine != null)
            {
                // The products are forwarded as given, right side first, matching this method's
                // parameter order.
                StateMachine.SetSimulationProducts(rightProduct, leftProduct);
            }
        }

        /// <summary>
        /// Set preselected wireless products. During a wifi fitting session, the fitting software
        /// will store the previously used wireless products. These are then preselected on reconnect.
        /// </summary>
        /// <param name="leftSerialNumber">Left serial number.</param>
        /// <param name="rightSerialNumber">Right serial number.</param>
        public void SetPreselectedWirelessProducts(string leftSerialNumber, string rightSerialNumber)
        {
            // In design mode and after Dispose, StateMachine is null and the serial numbers are
            // dropped.
            if (StateMachine != null)
            {
                // The argument order here is left then right. That differs from
                // SetSimulationProducts, which takes right then left.
                StateMachine.SetPreselectedWirelessProducts(leftSerialNumber, rightSerialNumber);
            }
        }

        /// <summary>
        /// Start Simulation.
        /// </summary>
        internal void StartSimulation()
        {
            // Without a state machine (in design mode or after Dispose) nothing starts.
            if (StateMachine != null)
            {
                StateMachine.StartSimulation();
            }
        }

        /// <summary>
        /// Sets the window title.
        /// </summary>
        /// <param name="initialState">The initial state.</param>
        private void UpdateWindowTitle(ConnectionWindowState initialState)
        {
            // Sets the title that is shown before the state machine reports its first state. Any
            // ConnectionWindowState not listed here leaves the title as it was.
            switch (initialState)
            {
                case ConnectionWindowState.Simulate:
                    WindowTitle = GetString(RunTimeStringIDs.Simulation);
                    break;
                case ConnectionWindowState.Connect:
                    // A Connection window titles itself Select Instruments unless communication
                    // devices are shown.
                    WindowTitle = GetString(_ShowCommunicationDevices ? RunTimeStringIDs.Connection : RunTimeStringIDs.SelectInstruments);
                    break;
                case ConnectionWindowState.Reconfigure:
                    WindowTitle = GetString(RunTimeStringIDs.Reconfigure);
                    break;
                case ConnectionWindowState.LostConnection:
                    WindowTitle = GetString(RunTimeStringIDs.ConnectionLost);
                    break;
                case ConnectionWindowState.DfsCalibration:
                    WindowTitle = GetString(RunTimeStringIDs.Calibrate);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// To set window title according to current Connection State,
        /// Update window title when connection state was updated from state machine.
        /// Connection state enum contains states which are remain subset of
        /// 'Connection' tab and 'Reconfigure' tab.
        /// </summary>
        /// <param name="connectionState">Connection State.</param>
        private void ConnectionDialogViewModel_UpdateConnectionState(ConnectionStates connectionState)
        {
            // Maps each connection state to a title. The states grouped under one case share a
            // title. Any state not listed falls to the default, which uses the same Connection or
            // Select Instruments choice as the initial title.
            switch (connectionState)
            {
                case ConnectionStates.ReconfigureCheck:
                case ConnectionStates.ReconfigureRecommend:
                case ConnectionStates.Reconfigure:
                    WindowTitle = GetString(RunTimeStringIDs.Reconfigure);
                    break;
                case ConnectionStates.PhysicalProperties:
                    WindowTitle = GetString(RunTimeStringIDs.PhysicalProperties);
                    break;
                case ConnectionStates.DfsCalibration:
                    // The DFS calibration title is built separately because it may carry an extra
                    // suffix when logging is enabled.
                    WindowTitle = SetCalibrateDFSWindowTitle();
                    break;
                case ConnectionStates.LostConnection:
                    WindowTitle = GetString(RunTimeStringIDs.ConnectionLost);
                    break;
                case ConnectionStates.Save:
                    WindowTitle = GetString(RunTimeStringIDs.Save);
                    break;
                case ConnectionStates.InitialFit:
                    // InitialFit uses the Simulation title.
                    WindowTitle = GetString(RunTimeStringIDs.Simulation);
                    break;
                case ConnectionStates.CompressionSelection:
                    WindowTitle = GetString(RunTimeStringIDs.CompressionMode);
                    break;
                case ConnectionStates.PreSave:
                    WindowTitle = GetString(RunTimeStringIDs.UnsavedChanges);
                    break;
                case ConnectionStates.AutoRelate:
                    WindowTitle = GetString(RunTimeStringIDs.AutoRelate);
                    break;
                case ConnectionStates.Detect:
                case ConnectionStates.ConnectChannels:
                case ConnectionStates.ConnectHearingInstruments:
                case ConnectionStates.ReadAdl:
                case ConnectionStates.ReadInfoSpace:
                case ConnectionStates.FirstFitDone:
                case ConnectionStates.SetStateMachineProperties:
                    // All detection, connection and read-out states share the Connection title,
                    // even when the initial title was Select Instruments.
                    WindowTitle = GetString(RunTimeStringIDs.Connection);
                    break;
                case ConnectionStates.AudiogramMissing:
                    WindowTitle = GetString(RunTimeStringIDs.Audiogram);
                    break;
                default:
                    // The default also covers states added to ConnectionStates later, so they will
                    // show the connection title until they are given a case of their own.
                    WindowTitle = GetString(this._ShowCommunicationDevices ? RunTimeStringIDs.Connection : RunTimeStringIDs.SelectInstruments);
                    break;
            }
        }

        /// <summary>
        /// Set calibrate DFS window title.
        /// </summary>
        /// <returns>Window title.</returns>
        private ObjectName SetCalibrateDFSWindowTitle()
        {
            ObjectName windowTitle = GetString(RunTimeStringIDs.CalibrateDFS);
            // The logging suffix is only added when a session exists and reports DFS logging as
            // enabled.
            if (this._Session != null && this._Session.IsDFSLogEnabled)
            {
                // The combined title gets id -1, like the design-time placeholders, because it is
                // built from two strings and matches no single string id. The text is the DFS
                // title, a space, then the logging-enabled text.
                windowTitle = new ObjectName(-1, windowTitle + " " + GetString(RunTimeStringIDs.LoggingEnabled));
            }

            // Without a session, or with logging off, the plain Calibrate DFS title is returned.
            return windowTitle;
        }

        /// <summary>
        /// This is the property-changed callback for CurrentConnectionViewModelStateParameter, so
        /// ButtonMode follows every assignment. Assigning the same instance again does not raise
        /// it.
        /// </summary>
        private static void OnCurrentConnectionViewModelStateParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance is recovered from d. Any other owner type is
            // ignored.
            if (d != null && d is ConnectionDialogViewModel)
            {
                (d as ConnectionDialogViewModel).UpdateWindowButtonMode(e.NewValue as ConnectionViewModelStateParameter);
            }
        }

        /// <summary>
        /// A null state leaves ButtonMode unchanged.
        /// </summary>
        private void UpdateWindowButtonMode(ConnectionViewModelStateParameter ConnectionViewModelState)
        {
            if (ConnectionViewModelState != null)
            {
                // Dialog OK is valid for the Select Instruments (CommunicationDevices) and for DFS in express mode
                if (ConnectionViewModelState.ConnectionState == ConnectionViewModelStates.CommunicationInterface ||
                    (ConnectionViewModelState.ConnectionState == ConnectionViewModelStates.DFS && ConnectionDFSViewModel != null &&
                     ConnectionDFSViewModel.IsInExpressMode))
                {
                    // OK is offered only on the communication devices step, and on the DFS step
                    // when that step is in express mode.
                    ButtonMode = ButtonModes.Ok;
                }
                else
                {
                    // Every other step shows no dialog buttons. Those steps are expected to move
                    // forward through their own controls.
                    ButtonMode = ButtonModes.None;
                }
            }
        }

        /// <summary>
        /// Auto relate action completion.
        /// </summary>
        private void HandleAutoRelateActionForFittingSoftwareExit()
        {
            // Once auto-relate completes, the state machine moves on with the Continue event.
            StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }

        /// <summary>
        /// Animation Completed.
        /// </summary>
        public void AnimationCompleted()
        {
            // No state machine exists in design mode, so the call must return early instead of
            // dereferencing StateMachine.
            if (IsInDesignMode)
            {
                return;
            }

            // Listeners to UpdateConnectionViewModelState call this after their transition
            // finishes, and that is what lets the state machine take its next step.
            StateMachine.PerformNextAction();
        }

        /// <summary>
        /// Perform clean up.
        /// </summary>
        public void Dispose()
        {
            // remove the data change event listener
            if (this._DFSWindowTitleDescriptor != null && ConnectionDFSViewModel != null)
            {
                this._DFSWindowTitleDescriptor.RemoveValueChanged(ConnectionDFSViewModel, UpdateDFSWindowTitle);
            }
            // The cancel check runs before the child view models are disposed and set to null,
            // because it reads ConnectionDFSViewModel's state. Moving it later would skip it.
            if (ConnectionDFSViewModel != null && ConnectionDFSViewModel.IsInExpressMode && ConnectionDFSViewModel.IsCanceled)
            {
                // delete all fittings if the cancel button is pressed during DFS in express mode
                StateMachine.FrameworkController.RemoveFittingForSide(EarSide.BOTH_EARS, true);
            }

            // Each child is disposed and then cleared, so the bound dependency property no longer
            // holds the disposed instance. The null checks make a second call to Dispose skip the
            // children that were already cleared.
            if (ConnectionTypeViewModel != null)
            {
                ConnectionTypeViewModel.Dispose();
                ConnectionTypeViewModel = null;
            }

            if (ConnectionViewModel != null)
            {
                ConnectionViewModel.Dispose();
                ConnectionViewModel = null;
            }

            if (ConnectionWarningViewModel != null)
            {
                ConnectionWarningViewModel.Dispose();
                ConnectionWarningViewModel = null;
            }

            if (ConnectionValidatePinCodeViewModel != null)
            {
                ConnectionValidatePinCodeViewModel.Dispose();
                ConnectionValidatePinCodeViewModel = null;
            }

            if (ConnectionInvalidPinWarningViewModel != null)
            {
                ConnectionInvalidPinWarningViewModel.Dispose();
                ConnectionInvalidPinWarningViewModel = null;
            }

            if (ConnectionDFSViewModel != null)
            {
                ConnectionDFSViewModel.Dispose();
                ConnectionDFSViewModel = null;
            }

            if (ConnectionDirectionalityViewModel != null)
            {
                ConnectionDirectionalityViewModel.Dispose();
                ConnectionDirectionalityViewModel = null;
            }

            if (ConnectionCompressionSelectionViewModel != null)
            {
                ConnectionCompressionSelectionViewModel.Dispose();
                ConnectionCompressionSelectionViewModel = null;
            }

            if (ConnectionWirelessViewModel != null)
            {
                ConnectionWirelessViewModel.Dispose();
                ConnectionWirelessViewModel = null;
            }

            if (DisconnectViewModel != null)
            {
                DisconnectViewModel.Dispose();
                DisconnectViewModel = null;
            }

            if (SaveViewModel != null)
            {
                SaveViewModel.Dispose();
                SaveViewModel = null;
            }

            if (ExitFittingSoftwareViewModel != null)
            {
                ExitFittingSoftwareViewModel.Dispose();
                ExitFittingSoftwareViewModel = null;
            }

            // The event handler is removed before AutoRelateViewModel is disposed, so no
            // completion can reach a state machine that is about to be torn down.
            if (AutoRelateViewModel != null)
            {
                AutoRelateViewModel.AutoRelateActionCompleted -= this.HandleAutoRelateActionForFittingSoftwareExit;
                AutoRelateViewModel.Dispose();
                AutoRelateViewModel = null;
            }

            // The state machine is disposed after every child view model, since the children were
            // built around it. It is also disposed before base.Dispose.
            if (this.StateMachine != null)
            {
                // The connection-lost override is cleared on the framework controller before the
                // state machine is disposed, so the controller does not keep a handler that
                // belongs to this dialog.
                if (this.StateMachine.FrameworkController != null)
                {
                    // remove connection lost profile controller override
                    this.StateMachine.FrameworkController.ConnectionLostEventOverride = null;
                }

                this.StateMachine.Dispose();
                // Clearing StateMachine makes the public entry points above
                // (SetSimulationProducts, SetPreselectedWirelessProducts and StartSimulation) do
                // nothing after disposal.
                this.StateMachine = null;
            }

            // The base class is disposed last, after all state owned by this class has been
            // released.
            base.Dispose();
        }
    }
}
