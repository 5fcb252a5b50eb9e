/*
 * Runs a dialog that resets an instrument, either as a factory restore or as a firmware update,
 * depending on the ConnectionWindowState given at construction. The constructor first builds a
 * ConnectionDialogViewModel. It then picks and creates the reset view model from the current state
 * of that dialog's state machine. The same choice is made again whenever the connection dialog
 * raises UpdateConnectionState. Every child shares the session, the string service, that state
 * machine and the close command. Dispose unhooks the event and disposes the children before the
 * base class.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    #region Using Statements
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.DeviceManager.UI.Common;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.Support;
    using System;
    using System.Windows;
    #endregion

    public class ResetInstrumentDialogViewModel : BaseViewModel, IDisposable
    {
        #region Private Fields
        private readonly ISession _Session;
        private readonly IFrameWorkController _FrameworkController;
        /// <summary>
        /// Used only in the firmware branch, where it is handed to FirmwareResetViewModel; the
        /// factory branch ignores it.
        /// </summary>
        private EarSide _FullRestoreSide;
        /// <summary>
        /// Assigned only in the constructor, so a dialog instance stays either a factory reset or a
        /// firmware update for its whole life.
        /// </summary>
        private ConnectionWindowState _State;
        #endregion
        #region Public Properties
        public ConnectionDialogViewModel ConnectionDialogViewModel
        {
            get { return (ConnectionDialogViewModel)GetValue(ConnectionDialogViewModelProperty); }
            set { SetValue(ConnectionDialogViewModelProperty, value); }
        }
        public ResetInstrumentBaseViewModel ResetInstrumentBaseViewModel
        {
            get { return (ResetInstrumentBaseViewModel)GetValue(ResetInstrumentBaseViewModelProperty); }
            set { SetValue(ResetInstrumentBaseViewModelProperty, value); }
        }
        public ResetInstrumentCommDeviceViewModel ResetInstrumentCommDeviceViewModel
        {
            get { return (ResetInstrumentCommDeviceViewModel)GetValue(ResetInstrumentCommDeviceViewModelProperty); }
            set { SetValue(ResetInstrumentCommDeviceViewModelProperty, value); }
        }
        public ObjectName WindowTitle
        {
            get { return (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }
        #endregion
        #region DependencyProperties
        /// <summary>
        /// These are dependency properties, so views bound to them are notified when a child view
        /// model is created or cleared to null.
        /// </summary>
        public static readonly DependencyProperty ConnectionDialogViewModelProperty = DependencyProperty.Register(nameof(ConnectionDialogViewModel), typeof(ConnectionDialogViewModel), typeof(ResetInstrumentDialogViewModel));
        public static readonly DependencyProperty ResetInstrumentBaseViewModelProperty = DependencyProperty.Register(nameof(ResetInstrumentBaseViewModel), typeof(ResetInstrumentBaseViewModel), typeof(ResetInstrumentDialogViewModel));
        public static readonly DependencyProperty ResetInstrumentCommDeviceViewModelProperty = DependencyProperty.Register(nameof(ResetInstrumentCommDeviceViewModel), typeof(ResetInstrumentCommDeviceViewModel), typeof(ResetInstrumentDialogViewModel));
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register(nameof(WindowTitle), typeof(ObjectName), typeof(ResetInstrumentBaseViewModel));
        #endregion
        #region String Definitions
        /// <summary>
        /// Keys passed to GetString for the window title at run time.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string RestoreTitle = "4055";
            public static readonly string UpdateTitle = "6980";
        }

        /// <summary>
        /// Each tuple pairs its field name with fallback text, so the designer shows a literal
        /// title without a live string service.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> RestoreTitle = new Tuple<string, ObjectName>(nameof(RestoreTitle), new ObjectName(-1, "Restore Instrument(s)"));
            public static readonly Tuple<string, ObjectName> UpdateTitle = new Tuple<string, ObjectName>(nameof(UpdateTitle), new ObjectName(-1, "Update Instrument(s)"));
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Parameterless overload for the designer: no session, controller, string service or close
        /// command, with left ear and factory reset as defaults.
        /// </summary>
        public ResetInstrumentDialogViewModel() : this(null, null, null, null, EarSide.LEFT_EAR, ConnectionWindowState.FactoryReset) { }

        public ResetInstrumentDialogViewModel(ISession session, IFrameWorkController frameworkController ,IStringServiceManager stringService, DelegateCommand closeCommand, EarSide fullRestoreSide, ConnectionWindowState state) : base(stringService, closeCommand)
        {
            _Session = session;
            _FrameworkController = frameworkController;
            _State = state;
            _FullRestoreSide = fullRestoreSide;
            // Child view models are built before the string table is added; IsInDesignMode then
            // decides whether the design-time or the run-time table is loaded.
            InitializeViewModels();

            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs on every connection-state change and repeats the view-model selection for the new
        /// state.
        /// </summary>
        private void ConnectionDialogViewModel_UpdateConnectionState(ConnectionStates connectionState)
        {
            InitializeResetInstrumentViewModel(connectionState);
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeViewModels()
        {
            ConnectionDialogViewModel = new ConnectionDialogViewModel(_Session, _FrameworkController, StringService, _State, CloseCommand, false);
            // The first call uses the state machine's current state, so the dialog has content
            // before any event arrives; the subscription follows it.
            InitializeResetInstrumentViewModel(ConnectionDialogViewModel.StateMachine.ConnectionState);
            ConnectionDialogViewModel.UpdateConnectionState += ConnectionDialogViewModel_UpdateConnectionState;
        }

        /// <summary>
        /// Sets the title and creates the reset view model for the dialog's mode. Example: in
        /// FirmwareReset with state FirmwareInfo, both the comm-device and firmware view models are
        /// created if missing, and then UpdateState(FirmwareInfo) is called. In FactoryReset the
        /// connection state is ignored, and no UpdateState call is made.
        /// </summary>
        private void InitializeResetInstrumentViewModel(ConnectionStates connectionState)
        {
            if (_State == ConnectionWindowState.FirmwareReset)
            {
                WindowTitle = GetString(RunTimeStringIDs.UpdateTitle);
                switch (connectionState)
                {
                    case ConnectionStates.FirmwareResetCommDevice:
                    case ConnectionStates.FirmwarePreResetInstrument:
                    case ConnectionStates.FirmwareResetSetProperties:
                    case ConnectionStates.FirmwareReset:
                    case ConnectionStates.FirmwareInfo:
                        // The null checks create each child once; later events reuse the same
                        // instances.
                        if (ResetInstrumentCommDeviceViewModel == null)
                        {
                            ResetInstrumentCommDeviceViewModel = new ResetInstrumentCommDeviceViewModel(_Session, StringService, ConnectionDialogViewModel.StateMachine, CloseCommand);
                        }
                        if (ResetInstrumentBaseViewModel == null)
                        {
                            ResetInstrumentBaseViewModel = new FirmwareResetViewModel(_Session, StringService, ConnectionDialogViewModel.StateMachine, CloseCommand, _FullRestoreSide);
                        }

                        // Called on every matching state, including the one that created the view
                        // model, so it always receives the latest state.
                        ResetInstrumentBaseViewModel.UpdateState(connectionState);

                        break;
                    // Connection states outside the five firmware states above leave the existing
                    // children untouched; only the title is reset.
                    default:
                        break;
                }
            }
            else if (_State == ConnectionWindowState.FactoryReset)
            {
                // A FactoryResetViewModel needs no ear side and is created once, on the first
                // call.
                WindowTitle = GetString(RunTimeStringIDs.RestoreTitle);
                if (ResetInstrumentBaseViewModel == null)
                {
                    ResetInstrumentBaseViewModel = new FactoryResetViewModel(_Session, StringService, ConnectionDialogViewModel.StateMachine, CloseCommand);
                }
            }
        }

        /// <summary>
        /// The handler is removed before the connection dialog is disposed, so no state event can
        /// reach this instance afterwards. Nulling each property clears its dependency-property
        /// value for any bound view.
        /// </summary>
        public void Dispose()
        {
            if (ConnectionDialogViewModel != null)
            {
                ConnectionDialogViewModel.UpdateConnectionState -= ConnectionDialogViewModel_UpdateConnectionState;
                ConnectionDialogViewModel.Dispose();
                ConnectionDialogViewModel = null;
            }
            if (ResetInstrumentBaseViewModel != null)
            {
                ResetInstrumentBaseViewModel.Dispose();
                ResetInstrumentBaseViewModel = null;
            }
            base.Dispose();
        }
        #endregion
    }
}
