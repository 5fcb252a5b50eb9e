/*
 * Hosts the explicit-read dialog by composing two child view models. One is a
 * ConnectionDialogViewModel opened in ExplicitRead window state; the other is a ReadViewModel that
 * shares its state machine. The dialog subscribes to the child's UpdateConnectionState event and
 * forwards only Read and ExplicitRead states to the ReadViewModel, creating it on first need.
 * After wiring the children, the constructor loads run-time or design-time strings. Dispose
 * unsubscribes from, disposes and clears both children before the base cleanup.
 */
using System;
using System.Windows;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.DeviceManager.UI.Common;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public class ReadDialogViewModel : BaseViewModel, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Chains with null for the session, framework controller, string service and close
        /// command.
        /// </summary>
        public ReadDialogViewModel() : this(null, null, null, null)

        {
        }


        public ReadDialogViewModel(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            // Stored before InitializeViewModels because both child view models are built from
            // these two fields.
            _Session = session;
            _FrameworkController = frameworkController;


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

        #region Private members

        private readonly ISession _Session;
        private readonly IFrameWorkController _FrameworkController;

        #endregion

        #region Public Properties

        /// <summary>
        ///  //Connection State Machine and the View 
        /// </summary>
        public static readonly DependencyProperty ConnectionDialogViewModelProperty = DependencyProperty.Register("ConnectionDialogViewModel", typeof(ConnectionDialogViewModel), typeof(ReadDialogViewModel));
        public ConnectionDialogViewModel ConnectionDialogViewModel
        {
            get { return (ConnectionDialogViewModel)GetValue(ConnectionDialogViewModelProperty); }
            set { SetValue(ConnectionDialogViewModelProperty, value); }
        }

        /// <summary>
        // ReadViewModel SubViewModel
        // </summary>
        public static readonly DependencyProperty ReadViewModelProperty = DependencyProperty.Register("ReadViewModel", typeof(ReadViewModel), typeof(ReadDialogViewModel));
        public ReadViewModel ReadViewModel
        {
            get { return (ReadViewModel)GetValue(ReadViewModelProperty); }
            set { SetValue(ReadViewModelProperty, value); }
        }

        #endregion

        #region Private

        private void ConnectionDialogViewModel_UpdateConnectionState(ConnectionStates connectionState)
        {
            UpdateWindowState(connectionState);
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
            // The ExplicitRead window state and the trailing false are fixed for this dialog; the
            // base CloseCommand is handed to this child and to the ReadViewModel.
            ConnectionDialogViewModel = new ConnectionDialogViewModel(_Session, _FrameworkController, StringService, ConnectionWindowState.ExplicitRead, CloseCommand, false);

            // Subscribing before the ReadViewModel exists is fine, because UpdateWindowState
            // creates it on demand.
            ConnectionDialogViewModel.UpdateConnectionState += new ConnectionDialogViewModel.UpdateConnectionStateEvent(ConnectionDialogViewModel_UpdateConnectionState);

            InitializeReadViewModel();
            // Pushes the state machine's current state right away, so the read view matches it
            // before any UpdateConnectionState event arrives.
            ReadViewModel.UpdateView(ConnectionDialogViewModel.StateMachine.ConnectionState);
        }

        /// <summary>
        /// Creates the ReadViewModel only when absent, so calls from the constructor and from later
        /// state updates reuse one instance tied to the same state machine.
        /// </summary>
        private void InitializeReadViewModel()
        {
            if (ReadViewModel == null)
            {
                ReadViewModel = new ReadViewModel(_FrameworkController, _Session, StringService, ConnectionDialogViewModel.StateMachine, CloseCommand);
            }
        }

        /// <summary>
        /// For example, a Read or ExplicitRead state makes sure a ReadViewModel exists and passes
        /// that state on; every other state is ignored here.
        /// </summary>
        private void UpdateWindowState(ConnectionStates connectionState)
        {
            switch (connectionState)
            {
                case ConnectionStates.Read:
                case ConnectionStates.ExplicitRead:
                    InitializeReadViewModel();
                    ReadViewModel.UpdateView(connectionState);
                    break;
                default:
                    // we don't care about this connection state.
                    break;
            }
        }


        #endregion

        #region String Constants

        internal static class RunTimeStringIDs
        {
            public static readonly string ReadTitle = "8662";
        }

        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> ReadTitle = new Tuple<string, ObjectName>("ReadTitle", new ObjectName(-1, "Read"));
        }

        #endregion

        #region Dispose
        public void Dispose()
        {
            // Children are set to null after disposal, so a second Dispose call skips them.
            if (ConnectionDialogViewModel != null)
            {
                // Unsubscribing with a new delegate instance still removes the original handler,
                // because delegates compare equal by target and method.
                ConnectionDialogViewModel.UpdateConnectionState -= new ConnectionDialogViewModel.UpdateConnectionStateEvent(ConnectionDialogViewModel_UpdateConnectionState);
                ConnectionDialogViewModel.Dispose();
                ConnectionDialogViewModel = null;
            }
            if (ReadViewModel != null)
            {
                ReadViewModel.Dispose();
                ReadViewModel = null;
            }
            base.Dispose();
        }
        #endregion
    }
}
