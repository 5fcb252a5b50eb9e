/*
 * Builds the view model behind the express fitting window. It owns a navigation list whose entries
 * follow the fitting steps, a connection dialog view model that drives those steps, and, on
 * demand, an AutoREM wizard view model. The constructor first narrows the requested window state
 * by power band, then creates the navigation and connection view models, and then fills the
 * navigation list with runtime or design-time titles. Afterwards the connection dialog raises
 * UpdateConnectionState, and the handler moves the navigation selection to the item whose title
 * matches the new state. InitializeAutoREM and DestructAutoREM bracket the wizard's lifetime, and
 * finishing the wizard advances the connection state machine.
 */
using System;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.UI.NavigationControl.ViewModels;
using CyveZo.Fuse.UI.NavigationControl.Models;
using CyveZo.Fuse.UI.AutoREMControls;
using CyveZo.Fuse.DeviceManager.UI.Common;

namespace CyveZo.Fuse.UI.ExpressFit.ViewModels
{
	/// <summary>
	/// Lists IDisposable directly as well as deriving from BaseViewModel, so the hiding Dispose
	/// below is the method that the interface maps to for this type.
	/// </summary>
	public class ExpressFitViewModel : BaseViewModel, IDisposable
	{
		#region Fields

		/// <summary>
		/// Kept for passing on: the session and framework controller go to the connection dialog
		/// view model, and all three go to the AutoREM wizard when InitializeAutoREM builds it. The
		/// parameterless constructor leaves them null.
		/// </summary>
		private readonly ISession                            _Session;
		private readonly IFrameWorkController                _FrameworkController;
		private readonly IConfigMan                          _ConfigMan;
        /// <summary>
        /// Fixed at construction. It decides which window states survive
        /// VerifyExpressFitWindowState and which three input levels the AutoREM wizard gets.
        /// </summary>
        private readonly PowerBands                          _PowerBand;

        /// <summary>
        /// IDs resolved through GetString at runtime. The same ID titles a navigation item and maps
        /// a connection state to a header, which is how the state handler finds the matching item.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string Connection = "7814";
            public static readonly string Reconfiguration = "7817";
            public static readonly string Fit = "1572";
            public static readonly string CalibrateDFS = "3881";
            public static readonly string AutoREM = "6079";
            public static readonly string Save = "2184";
            public static readonly string Physical_Properties = "3052";
        }

        /// <summary>
        /// Design-time titles. Item2 is used directly as the item title, so the designer needs no
        /// string service lookup.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Connection = new Tuple<string, ObjectName>("Connection", new ObjectName(-1L, "Connection"));
            public static readonly Tuple<string, ObjectName> Reconfiguration = new Tuple<string, ObjectName>("Reconfiguration", new ObjectName(-1L, "Reconfiguration"));
            public static readonly Tuple<string, ObjectName> Fit = new Tuple<string, ObjectName>("Fit", new ObjectName(-1L, "Fit"));
            public static readonly Tuple<string, ObjectName> CalibrateDFS = new Tuple<string, ObjectName>("CalibrateDFS", new ObjectName(-1L, "Calibrate DFS"));
            public static readonly Tuple<string, ObjectName> AutoREM = new Tuple<string, ObjectName>("AutoREM", new ObjectName(-1L, "AutoREM"));
            public static readonly Tuple<string, ObjectName> Save = new Tuple<string, ObjectName>("Save", new ObjectName(-1L, "Save"));
            public static readonly Tuple<string, ObjectName> Physical_Properties = new Tuple<string, ObjectName>("Physical Properties", new ObjectName(-1L, "Physical Properties"));
        }

        /// <summary>
        /// Stored as dependency properties so that bindings see replacements, such as the AutoREM
        /// wizard view model being set and later cleared.
        /// </summary>
        public static readonly DependencyProperty 
        NavigationViewModelProperty = DependencyProperty.Register("NavigationViewModel", typeof (NavigationViewModel), typeof (ExpressFitViewModel));

        public NavigationViewModel NavigationViewModel
        {
            get { return (NavigationViewModel)GetValue(NavigationViewModelProperty); }
            set { SetValue(NavigationViewModelProperty, value); }
        }

        public static readonly DependencyProperty
        ConnectionDialogViewModelProperty = DependencyProperty.Register("ConnectionDialogViewModel", typeof(ConnectionDialogViewModel), typeof(ExpressFitViewModel));

        public ConnectionDialogViewModel ConnectionDialogViewModel
        {
            get { return (ConnectionDialogViewModel)GetValue(ConnectionDialogViewModelProperty); }
            set { SetValue(ConnectionDialogViewModelProperty, value); }
        }

        public static readonly DependencyProperty
        AutoRemWizardMainPageViewModelProperty = DependencyProperty.Register("AutoRemWizardMainPageViewModel", typeof(AutoRemWizardMainPageViewModel), typeof(ExpressFitViewModel));

        public AutoRemWizardMainPageViewModel AutoRemWizardMainPageViewModel
        {
            get { return (AutoRemWizardMainPageViewModel)GetValue(AutoRemWizardMainPageViewModelProperty); }
            set { SetValue(AutoRemWizardMainPageViewModelProperty, value); }
        }

		#endregion

		#region Constructor

		/// <summary>
		/// Parameterless constructor for XAML and designer use. All services are null, the state is
		/// Basic and the band is ThreePowerBands_506580, which VerifyExpressFitWindowState leaves
		/// unchanged.
		/// </summary>
		public ExpressFitViewModel() : this(null, null, null, null, ExpressFitWindowState.ExpressFitBasic, PowerBands.ThreePowerBands_506580, null, false)
		{
		}

        public ExpressFitViewModel(ISession session, IFrameWorkController frameworkController, IConfigMan configMan, IStringServiceManager stringService, ExpressFitWindowState expressFitWindowState, PowerBands powerBand, DelegateCommand closeCommand, bool showCommDevice) : base(stringService, closeCommand)
		{
            _Session = session;
            _FrameworkController = frameworkController;
            _ConfigMan = configMan;
            // Must be assigned before VerifyExpressFitWindowState runs, because that method reads
            // this field rather than its parameter.
            _PowerBand = powerBand;

            expressFitWindowState = VerifyExpressFitWindowState(expressFitWindowState, powerBand);

            // Must run before either field initializer, because it creates the NavigationViewModel
            // that they fill. The connection dialog also receives the already narrowed state.
            InitializeViewModels(stringService, expressFitWindowState, closeCommand, showCommDevice);

            if (IsInDesignMode)
            {
                InitializeDesignFields(expressFitWindowState);
            }
            else
            {
                InitializeRunTimeFields(expressFitWindowState);
            }
		}

        /// <summary>
        /// Only ThreePowerBands_506580 and ThreePowerBands_507090 keep the requested state. For any
        /// other band, Full becomes NoAutoREM and every other state becomes Basic. For example,
        /// NoCalibration with another band gives Basic, so neither DFS calibration nor AutoREM is
        /// offered.
        /// </summary>
        private ExpressFitWindowState VerifyExpressFitWindowState(ExpressFitWindowState expressFitWindowState, PowerBands powerBand)
        {
            if (_PowerBand != PowerBands.ThreePowerBands_506580 && _PowerBand != PowerBands.ThreePowerBands_507090)
            {
                if (expressFitWindowState == ExpressFitWindowState.ExpressFitFull)
                {
                    expressFitWindowState = ExpressFitWindowState.ExpressFitNoAutoREM;
                }
                else
                {
                    expressFitWindowState = ExpressFitWindowState.ExpressFitBasic;
                }
            }

            return expressFitWindowState;
        }

        /// <summary>
        /// Builds the runtime step list in a fixed order: Connection, Reconfiguration, Physical
        /// Properties, Fit, then the optional steps, then Save. Basic yields five items, NoAutoREM
        /// adds Calibrate DFS, NoCalibration adds AutoREM, and Full adds both for seven items.
        /// </summary>
        private void InitializeRunTimeFields(ExpressFitWindowState expressFitWindowState)
        {
            AddStrings(typeof(RunTimeStringIDs));
            DelegateCommand<int?> runCommand;
            NavigationItem n;

            // Every item gets a command that does nothing and reports that it cannot execute. The
            // selection is moved instead by ConnectionDialogViewModel_UpdateConnectionState,
            // through the item titles.
            runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
            n = new NavigationItem(GetString(RunTimeStringIDs.Connection), runCommand);
            NavigationViewModel.NavigationObjects.Add(n);

            runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
            n = new NavigationItem(GetString(RunTimeStringIDs.Reconfiguration), runCommand);
            NavigationViewModel.NavigationObjects.Add(n);

            runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
            n = new NavigationItem(GetString(RunTimeStringIDs.Physical_Properties), runCommand);
            NavigationViewModel.NavigationObjects.Add(n);

            runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
            n = new NavigationItem(GetString(RunTimeStringIDs.Fit), runCommand);
            NavigationViewModel.NavigationObjects.Add(n);

            // The outer test excludes Basic. The inner tests then decide each optional step
            // separately, so Full passes both of them.
            if (expressFitWindowState != ExpressFitWindowState.ExpressFitBasic)
            {
                if (expressFitWindowState == ExpressFitWindowState.ExpressFitFull || expressFitWindowState == ExpressFitWindowState.ExpressFitNoAutoREM)
                {
                    runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
                    n = new NavigationItem(GetString(RunTimeStringIDs.CalibrateDFS), runCommand);
                    NavigationViewModel.NavigationObjects.Add(n);
                }
                if (expressFitWindowState == ExpressFitWindowState.ExpressFitFull || expressFitWindowState == ExpressFitWindowState.ExpressFitNoCalibration)
                {
                    runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
                    n = new NavigationItem(GetString(RunTimeStringIDs.AutoREM), runCommand);
                    NavigationViewModel.NavigationObjects.Add(n);
                }
            }

            runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
            n = new NavigationItem(GetString(RunTimeStringIDs.Save), runCommand);
            NavigationViewModel.NavigationObjects.Add(n);

            // Selects the first item as the starting step. The list holds at least the items added
            // above, so index 0 exists.
            NavigationViewModel.CurrrentNavigationObject = NavigationViewModel.NavigationObjects[0];
        }

        /// <summary>
        /// Same layout as the runtime list, but titled from DesignTimeStringIDs and without a
        /// Physical Properties item. Basic therefore shows four items here and Full shows six.
        /// </summary>
        private void InitializeDesignFields(ExpressFitWindowState expressFitWindowState)
        {
            AddStrings(typeof(DesignTimeStringIDs));
            DelegateCommand<int?> runCommand;
            NavigationItem n;

            runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
            n = new NavigationItem(DesignTimeStringIDs.Connection.Item2, runCommand);
            NavigationViewModel.NavigationObjects.Add(n);

            runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
            n = new NavigationItem(DesignTimeStringIDs.Reconfiguration.Item2, runCommand);
            NavigationViewModel.NavigationObjects.Add(n);

            runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
            n = new NavigationItem(DesignTimeStringIDs.Fit.Item2, runCommand);
            NavigationViewModel.NavigationObjects.Add(n);

            if (expressFitWindowState != ExpressFitWindowState.ExpressFitBasic)
            {
                if (expressFitWindowState == ExpressFitWindowState.ExpressFitFull || expressFitWindowState == ExpressFitWindowState.ExpressFitNoAutoREM)
                {
                    runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
                    n = new NavigationItem(DesignTimeStringIDs.CalibrateDFS.Item2, runCommand);
                    NavigationViewModel.NavigationObjects.Add(n);
                }
                if (expressFitWindowState == ExpressFitWindowState.ExpressFitFull || expressFitWindowState == ExpressFitWindowState.ExpressFitNoCalibration)
                {
                    runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
                    n = new NavigationItem(DesignTimeStringIDs.AutoREM.Item2, runCommand);
                    NavigationViewModel.NavigationObjects.Add(n);
                }
            }

            runCommand = new DelegateCommand<int?>((c) => { }, (c) => { return false; });
            n = new NavigationItem(DesignTimeStringIDs.Save.Item2, runCommand);
            NavigationViewModel.NavigationObjects.Add(n);

            NavigationViewModel.CurrrentNavigationObject = NavigationViewModel.NavigationObjects[0];
        }

        /// <summary>
        /// Creates the child view models that both field initializers and the state handler depend
        /// on.
        /// </summary>
        private void InitializeViewModels(IStringServiceManager stringService, ExpressFitWindowState expressFitWindowState, DelegateCommand closeCommand, bool showCommDevice)
        {
            NavigationViewModel = new NavigationViewModel();

            var state = ConnectionWindowState.ExpressFitBasic;
            // Maps the window state to a connection state by enum member name. If no member has
            // the same name, TryParse returns false and sets state to the zero value of
            // ConnectionWindowState, not to the ExpressFitBasic assigned above.
            Enum.TryParse(expressFitWindowState.ToString(), out state);

            ConnectionDialogViewModel = new ConnectionDialogViewModel(_Session, _FrameworkController, stringService, state, closeCommand, showCommDevice);
            // Both connection sub view models are put into express mode before the state-update
            // subscription is made.
            ConnectionDialogViewModel.ConnectionViewModel.IsInExpressMode = true;
            ConnectionDialogViewModel.ConnectionDFSViewModel.IsInExpressMode = true;
            // This subscription is removed again in Dispose.
            ConnectionDialogViewModel.UpdateConnectionState += ConnectionDialogViewModel_UpdateConnectionState;
        }

        /// <summary>
        /// Translates a connection state into the title of its navigation item.
        /// ReconfigureRecommend, Reconfigure and ValidatePinCode all select the Reconfiguration
        /// item. A state not listed leaves header null. A state whose optional step was not added,
        /// such as AutoREM in Basic mode, yields a title that no item carries. In both cases the
        /// value is passed on unchanged.
        /// </summary>
        private void ConnectionDialogViewModel_UpdateConnectionState(ConnectionStates connectionState)
        {
            ObjectName header = null;
            switch (connectionState)
            {
                case ConnectionStates.Detect:
                    header = GetString(RunTimeStringIDs.Connection);
                    break;
                case ConnectionStates.ReconfigureRecommend:
                case ConnectionStates.Reconfigure:
                case ConnectionStates.ValidatePinCode:
                    header = GetString(RunTimeStringIDs.Reconfiguration);
                    break;
                case ConnectionStates.InitialFit:
                    header = GetString(RunTimeStringIDs.Fit);
                    break;
                case ConnectionStates.PhysicalProperties:
                    header = GetString(RunTimeStringIDs.Physical_Properties);
                    break;
                case ConnectionStates.DfsCalibration:
                    header = GetString(RunTimeStringIDs.CalibrateDFS);
                    break;
                case ConnectionStates.AutoREM:
                    header = GetString(RunTimeStringIDs.AutoREM);
                    break;
                case ConnectionStates.Save:
                    header = GetString(RunTimeStringIDs.Save);
                    break;
            }
            NavigationViewModel.SetCurrrentNavigationObjectBasedOnHeader(header);
        }

        /// <summary>
        /// Builds the AutoREM wizard for the given window, with a close command that tears the
        /// wizard down again and moves the connection flow on.
        /// </summary>
        internal void InitializeAutoREM(Window window)
        {
            var closeCommand = new DelegateCommand((c) =>
            {
                ExecuteAutoREMFinished(window);
            });

            // ThreePowerBands_506580 gets DB50, DB65 and DB80. Every other band, including
            // ThreePowerBands_507090, gets DB50, DB70 and DB90.
            if (_PowerBand == PowerBands.ThreePowerBands_506580)
            {
                AutoRemWizardMainPageViewModel = new AutoRemWizardMainPageViewModel(_Session, _FrameworkController, _ConfigMan, InputLevels.DB50, InputLevels.DB65, InputLevels.DB80, closeCommand);
            }
            else
            {
                AutoRemWizardMainPageViewModel = new AutoRemWizardMainPageViewModel(_Session, _FrameworkController, _ConfigMan, InputLevels.DB50, InputLevels.DB70, InputLevels.DB90, closeCommand);
            }
            // The wizard registers for notifications on this window and hooks it, so
            // DestructAutoREM must receive the same window to dispose against it.
            AutoRemWizardMainPageViewModel.RegisterUsbNotification(window);
            AutoRemWizardMainPageViewModel.SetHook(window, true);
        }

        /// <summary>
        /// Guarded against null and clears the property after disposing, so a second call, or a
        /// call before InitializeAutoREM, does nothing.
        /// </summary>
        internal void DestructAutoREM(Window window)
        {
            if (window != null && AutoRemWizardMainPageViewModel != null)
            {
                AutoRemWizardMainPageViewModel.Dispose(window as Window);
                AutoRemWizardMainPageViewModel = null;
            }
        }

        /// <summary>
        /// Disposes the wizard before advancing the connection state machine with Continue. If
        /// window is not a Window, the cast yields null and nothing is disposed, but the state
        /// still advances.
        /// </summary>
        private void ExecuteAutoREMFinished(object window)
        {
            DestructAutoREM(window as Window);
            ConnectionDialogViewModel.StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Hides the base Dispose with new. This method runs when called through this type or
        /// through IDisposable, but a call through a BaseViewModel reference reaches only the base
        /// method.
        /// </summary>
        public new void Dispose()
        {
            if (ConnectionDialogViewModel != null)
            {
                // Detaches this instance's handler from the connection dialog view model before
                // that view model and the base are disposed.
                ConnectionDialogViewModel.UpdateConnectionState -= ConnectionDialogViewModel_UpdateConnectionState;
            }
            ConnectionDialogViewModel.Dispose();
            base.Dispose();
        }
		#endregion
	}
}
