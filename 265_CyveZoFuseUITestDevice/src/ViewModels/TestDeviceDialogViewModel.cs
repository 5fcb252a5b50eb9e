/*
 * Builds the view model for a four-step test-device dialog (Connection, Start, Selection, Test)
 * and keeps its step indicator and per-step screen models in line with the connection state. The
 * constructor first creates the navigation model and the connection dialog model and subscribes to
 * its connection-state event. It then fills the four navigation steps, from string-service lookups
 * at run time or from fixed names in design mode. Each reported state moves the current step
 * through GetNavigationHeader and creates the Start, Selection and Test models on demand, all
 * sharing the connection model's state machine. Dispose unhooks the event and disposes every child
 * model.
 */
using System;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.NavigationControl.ViewModels;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.TestDevice.ViewModels
{
    /// <summary>
    /// BaseViewModel supplies GetValue and SetValue, so the child models are held in dependency
    /// properties. A view bound to them sees each replacement, including the null assigned during
    /// Dispose.
    /// </summary>
    public class TestDeviceDialogViewModel : BaseViewModel, IDisposable
    {
        #region internal classes

        /// <summary>
        /// Keys for the string service. The whole class is handed to AddStrings at run time, and
        /// GetString looks up each step label by these values.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string TestDevice  = "8248";
            public static readonly string Connection  = "8262"; // Connection
            public static readonly string Start       = "8263"; // Start
            public static readonly string Selection   = "8264"; // Selection
            public static readonly string Test        = "8265"; // Test
        }

        /// <summary>
        /// Design-mode counterpart: each tuple pairs a key with a ready-made ObjectName.
        /// InitializeDesignFields uses Item2 directly, so the designer needs no string lookup for
        /// the step labels.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> TestDevice = new Tuple<string, ObjectName>("TestDevice", new ObjectName(-1, "Test Device"));
            public static readonly Tuple<string, ObjectName> Connection = new Tuple<string, ObjectName>("Connection", new ObjectName(-1, "Connection"));
            public static readonly Tuple<string, ObjectName> Start = new Tuple<string, ObjectName>("Start", new ObjectName(-1, "Start"));
            public static readonly Tuple<string, ObjectName> Selection = new Tuple<string, ObjectName>("Selection", new ObjectName(-1, "Selection"));
            public static readonly Tuple<string, ObjectName> Test = new Tuple<string, ObjectName>("Test", new ObjectName(-1, "Test"));
        }

        #endregion

        /// <summary>
        /// Kept only to hand to child view models; both are null when the parameterless constructor
        /// is used.
        /// </summary>
        private readonly ISession _Session;
        private readonly IFrameWorkController _FrameworkController;
        
        #region dependency properties

        /// <summary>
        /// Step list and current step. A new instance is created in InitializeViewModels and it is
        /// cleared in Dispose.
        /// </summary>
        public static readonly DependencyProperty NavigationViewModelProperty =
            DependencyProperty.Register("NavigationViewModel",
                                        typeof(NavigationViewModel),
                                        typeof(TestDeviceDialogViewModel));
        
        public NavigationViewModel NavigationViewModel
        {
            get { return (NavigationViewModel)GetValue(NavigationViewModelProperty); }
            set { SetValue(NavigationViewModelProperty, value); }
        }
        
        
        /// <summary>
        /// Drives the dialog: its UpdateConnectionState event is the only source of step changes in
        /// this class. Its StateMachine is passed to every step model created later, so it must be
        /// set before UpdateWindowState runs.
        /// </summary>
        public static readonly DependencyProperty ConnectionDialogViewModelProperty =
            DependencyProperty.Register("ConnectionDialogViewModel",
                                        typeof(ConnectionDialogViewModel),
                                        typeof(TestDeviceDialogViewModel));

        public ConnectionDialogViewModel ConnectionDialogViewModel
        {
            get { return (ConnectionDialogViewModel)GetValue(ConnectionDialogViewModelProperty); }
            set { SetValue(ConnectionDialogViewModelProperty, value); }
        }
        
        
        /// <summary>
        /// The three step models start null. UpdateWindowState creates each one on first need and
        /// reuses it for later state reports.
        /// </summary>
        public static readonly DependencyProperty TDStartViewModelProperty =
            DependencyProperty.Register("TDStartViewModel",
                                        typeof(TDStartViewModel),
                                        typeof(TestDeviceDialogViewModel));

        public TDStartViewModel TDStartViewModel
        {
            get { return (TDStartViewModel)GetValue(TDStartViewModelProperty); }
            set { SetValue(TDStartViewModelProperty, value); }
        }
  
        
        public static readonly DependencyProperty TDSelectionViewModelProperty =
            DependencyProperty.Register("TDSelectionViewModel",
                                        typeof(TDSelectionViewModel),
                                        typeof(TestDeviceDialogViewModel));

        public TDSelectionViewModel TDSelectionViewModel
        {
            get { return (TDSelectionViewModel)GetValue(TDSelectionViewModelProperty); }
            set { SetValue(TDSelectionViewModelProperty, value); }
        }
  
        
        public static readonly DependencyProperty TDTestViewModelProperty =
            DependencyProperty.Register("TDTestViewModel",
                                        typeof(TDTestViewModel),
                                        typeof(TestDeviceDialogViewModel));

        public TDTestViewModel TDTestViewModel
        {
            get { return (TDTestViewModel)GetValue(TDTestViewModelProperty); }
            set { SetValue(TDTestViewModelProperty, value); }
        }
  
        #endregion

        /// <summary>
        /// Parameterless form with no session, framework controller, string service or close
        /// command, starting in TestModeNotConnected with showCommDevice false.
        /// </summary>
        public TestDeviceDialogViewModel() : this(null, null, null, TestDeviceWindowState.TestModeNotConnected, null, false) { }

        public TestDeviceDialogViewModel(ISession session, 
                                         IFrameWorkController frameworkController,
                                         IStringServiceManager stringService,
                                         TestDeviceWindowState testDeviceWindowState,
                                         DelegateCommand closeCommand,
                                         bool showCommDevice) : base (stringService, closeCommand)
        {                                                                  
            _Session             = session;
            _FrameworkController = frameworkController;

            // Child models are built before the navigation steps are filled. When starting in
            // TestModeConnected this already creates the Start and Test models, which is why
            // _Session and _FrameworkController are assigned just above.
            InitializeViewModels(testDeviceWindowState, closeCommand, showCommDevice);

            // Design mode returns early, so the run-time string lookups never run there. Both
            // branches add the same four steps in the same order.
            if (IsInDesignMode)
            {
                InitializeDesignFields(testDeviceWindowState);
                return;
            }

            InitializeRunTimeFields(testDeviceWindowState);
        }

        /// <summary>
        /// Handler for the connection model's state reports. The step indicator moves first, then
        /// the screen model for that state is made ready. For example, TDSelection selects the
        /// Selection step and creates TDSelectionViewModel and TDTestViewModel if they are missing.
        /// </summary>
        private void ConnectionDialogViewModel_UpdateConnectionState(ConnectionStates connectionState)
        {
            NavigationViewModel.SetCurrrentNavigationObjectBasedOnHeader(GetNavigationHeader(connectionState));
            UpdateWindowState(connectionState);
        }

        private void InitializeRunTimeFields(TestDeviceWindowState testDeviceWindowState)
        {
            // Registers the run-time keys before GetString is called below.
            AddStrings(typeof(RunTimeStringIDs));

            // Each step gets its own command whose action does nothing and whose predicate returns
            // false. In this class the current step is set only through CurrrentNavigationObject
            // and SetCurrrentNavigationObjectBasedOnHeader.
            DelegateCommand<int?> navigationCommand = new DelegateCommand<int?>(c => { }, 
                                                                                c => { return false; }, 
                                                                                null, null, null);
            
            // Insertion order fixes the indexes used below: Connection 0, Start 1, Selection 2,
            // Test 3.
            NavigationViewModel.NavigationObjects.Add(new NavigationControl.Models.NavigationItem(GetString(RunTimeStringIDs.Connection), navigationCommand));

            navigationCommand = new DelegateCommand<int?>(c => { },
                                                       c => { return false; },
                                                       null, null, null);

            NavigationViewModel.NavigationObjects.Add(new NavigationControl.Models.NavigationItem(GetString(RunTimeStringIDs.Start), navigationCommand));

            navigationCommand = new DelegateCommand<int?>( c => { },
                                                         c => { return false; },
                                                         null, null, null);

            NavigationViewModel.NavigationObjects.Add(new NavigationControl.Models.NavigationItem(GetString(RunTimeStringIDs.Selection), navigationCommand));

            navigationCommand = new DelegateCommand<int?>(c => { },
                                                         c => { return false; },
                                                         null, null, null);

            NavigationViewModel.NavigationObjects.Add(new NavigationControl.Models.NavigationItem(GetString(RunTimeStringIDs.Test), navigationCommand));

            // Index 1 is the Start step, which matches the TDStart state set for TestModeConnected in
            // InitializeViewModels; every other state starts on Connection at index 0.
            if (testDeviceWindowState == TestDeviceWindowState.TestModeConnected)
            {
                NavigationViewModel.CurrrentNavigationObject = NavigationViewModel.NavigationObjects[1];
            }
            else
            {
                NavigationViewModel.CurrrentNavigationObject = NavigationViewModel.NavigationObjects[0];
            }
        }

        /// <summary>
        /// Same steps, order and indexes as InitializeRunTimeFields, but the labels come straight
        /// from DesignTimeStringIDs. Any change to the step list must be made in both methods.
        /// </summary>
        private void InitializeDesignFields(TestDeviceWindowState testDeviceWindowState)
        {
            AddStrings(typeof(DesignTimeStringIDs));

            DelegateCommand<int?> navigationCommand = new DelegateCommand<int?>(c => { },
                                                                                 c => { return false; },
                                                                                 null, null, null);

            NavigationViewModel.NavigationObjects.Add(new NavigationControl.Models.NavigationItem(DesignTimeStringIDs.Connection.Item2, navigationCommand));

            navigationCommand = new DelegateCommand<int?>(c => { },
                                                         c => { return false; },
                                                         null, null, null);

            NavigationViewModel.NavigationObjects.Add(new NavigationControl.Models.NavigationItem(DesignTimeStringIDs.Start.Item2, navigationCommand));

            navigationCommand = new DelegateCommand<int?>(c => { },
                                                         c => { return false; },
                                                         null, null, null);

            NavigationViewModel.NavigationObjects.Add(new NavigationControl.Models.NavigationItem(DesignTimeStringIDs.Selection.Item2, navigationCommand));

            navigationCommand = new DelegateCommand<int?>(c => { },
                                                         c => { return false; },
                                                         null, null, null);

            NavigationViewModel.NavigationObjects.Add(new NavigationControl.Models.NavigationItem(DesignTimeStringIDs.Test.Item2, navigationCommand));

            if (testDeviceWindowState == TestDeviceWindowState.TestModeConnected)
            {
                NavigationViewModel.CurrrentNavigationObject = NavigationViewModel.NavigationObjects[1];
            }
            else
            {
                NavigationViewModel.CurrrentNavigationObject = NavigationViewModel.NavigationObjects[0];
            }
        }

        private void InitializeViewModels(TestDeviceWindowState testDeviceWindowState, 
                                          DelegateCommand       closeCommand,
                                          bool                  showCommDevice)
        {
            NavigationViewModel = new NavigationViewModel();

            // The test-device state is carried over to the connection model by member name. For
            // example, TestModeNotConnected becomes ConnectionWindowState.TestModeNotConnected, so
            // both enums must keep matching names for the values passed in.
            ConnectionWindowState newState = ConnectionWindowState.TestModeNotConnected;
            Enum.TryParse(testDeviceWindowState.ToString(), out newState);

            ConnectionDialogViewModel = new ConnectionDialogViewModel(_Session,
                                                                      _FrameworkController,
                                                                      StringService,
                                                                      newState,
                                                                      closeCommand,
                                                                      showCommDevice);

            // Removed again in Dispose before the connection model is disposed, so no report
            // reaches this object during teardown.
            ConnectionDialogViewModel.UpdateConnectionState += ConnectionDialogViewModel_UpdateConnectionState;

            // Opening directly in Test behaves as if TDStart had already been reported, so
            // the Start and Test screen models exist from the outset.
            if (testDeviceWindowState == TestDeviceWindowState.TestModeConnected)
            {
                UpdateWindowState(ConnectionStates.TDStart);
            }
        }

        /// <summary>
        /// Maps a connection state to the label of the step that should be current. For example,
        /// TDRestoring falls in the transfer and test group and yields the Test label. Any state
        /// not listed falls through to Connection.
        /// </summary>
        private ObjectName GetNavigationHeader(ConnectionStates connectionState)
        {
            switch (connectionState)
            {
                case ConnectionStates.TDStart:
                    return GetString(RunTimeStringIDs.Start);

                case ConnectionStates.TDSelection:
                    return GetString(RunTimeStringIDs.Selection);

                case ConnectionStates.TDBackupTransfer:
                case ConnectionStates.TDTransfering:
                case ConnectionStates.TDTest:
                case ConnectionStates.TDRestore:
                case ConnectionStates.TDRestoring:
                    return GetString(RunTimeStringIDs.Test);

                // The warning and connection-lost screens keep whichever step is current; this needs
                // CurrrentNavigationObject to be set already.
                case ConnectionStates.TDWarning:
                case ConnectionStates.TDConnectionLost:
                    return NavigationViewModel.CurrrentNavigationObject.Header;
            }

            // Fallback for every unlisted state, looked up with the run-time key.
            return GetString(RunTimeStringIDs.Connection);
        }

        /// <summary>
        /// Creates the screen model for a state on first need and refreshes the Test model for
        /// every listed state. Start and Selection also prepare the Test model, so it exists before
        /// any transfer or test state arrives. Unlisted states change nothing here.
        /// </summary>
        private void UpdateWindowState(ConnectionStates connectionState)
        {
            switch (connectionState)
            {
                case ConnectionStates.TDStart:
                {
                    // The null check makes creation one-time: a second TDStart report reuses the
                    // existing model, along with the state machine it was given.
                    if (TDStartViewModel == null)
                    {
                        TDStartViewModel = new TDStartViewModel(_Session,
                                                                StringService,
                                                                ConnectionDialogViewModel.StateMachine);
                    }

                    InitializeTDTestViewModel();
                    break;
                }

                case ConnectionStates.TDSelection:
                {
                    if (TDSelectionViewModel == null)
                    {
                        TDSelectionViewModel = new TDSelectionViewModel(_Session,
                                                                        StringService,
                                                                        ConnectionDialogViewModel.StateMachine);
                    }

                    InitializeTDTestViewModel();
                    break;
                }

                case ConnectionStates.TDBackupTransfer:
                case ConnectionStates.TDTransfering:
                case ConnectionStates.TDTest:
                case ConnectionStates.TDRestore:
                case ConnectionStates.TDRestoring:
                case ConnectionStates.TDWarning:
                case ConnectionStates.TDConnectionLost:
                {
                    InitializeTDTestViewModel();
                    break;
                }
            }
        }

        /// <summary>
        /// Shared by every case of UpdateWindowState. It creates the Test model once, then calls
        /// UpdateControls on each call, including the first call right after construction.
        /// </summary>
        private void InitializeTDTestViewModel()
        {
            if (TDTestViewModel == null)
            {
                TDTestViewModel = new TDTestViewModel(_Session,
                                                      StringService,
                                                      ConnectionDialogViewModel.StateMachine);
            }

            TDTestViewModel.UpdateControls();
        }

        /// <summary>
        /// Tears down in order. The navigation model is dropped first. The event is unhooked before
        /// the connection model is disposed. Then each step model that was created is disposed and
        /// cleared, and the base class is disposed last. The null checks skip step models never
        /// created because their state was never reported, and setting each reference to null makes
        /// a later call skip those blocks.
        /// </summary>
        public void Dispose()
        {
            if (NavigationViewModel != null)
            {
                NavigationViewModel = null;
            }

            if (ConnectionDialogViewModel != null)
            {
                ConnectionDialogViewModel.UpdateConnectionState -= ConnectionDialogViewModel_UpdateConnectionState;
                ConnectionDialogViewModel.Dispose();
                ConnectionDialogViewModel = null;
            }

            if (TDStartViewModel != null)
            {
                TDStartViewModel.Dispose();
                TDStartViewModel = null;
            }

            if (TDSelectionViewModel != null)
            {
                TDSelectionViewModel.Dispose();
                TDSelectionViewModel = null;
            }

            if (TDTestViewModel != null)
            {
                TDTestViewModel.Dispose();
                TDTestViewModel = null;
            }

            base.Dispose();
        }
    }
}
