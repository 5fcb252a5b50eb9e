/*
 * Code-behind for the express-fit dialog window. It creates the dialog view model and reacts to
 * each connection state change by swapping keyboard shortcuts and animating the window to the size
 * set for that state. ConnectionDialogViewModel_UpdateConnectionViewModelState drives this. It
 * sets _PreviousConnectionViewModelState, which the animation-finished handler reads again to
 * decide whether the window sizes itself to its content during AutoREM. On close, the window
 * copies the result and the firmware-corrupted ear side into public properties and then disposes
 * itself, so callers read those properties after the dialog returns.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.ExpressFit.ViewModels;
using CyveZo.Fuse.UI.Support;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.ExpressFit.Views
{
    /// <summary>
    /// Interaction logic for ExpressFitDialog.xaml
    /// </summary>
    public partial class ExpressFitDialog : RoundedDialog
    {
        /// <summary>
        /// Created in the constructor whether or not the initial state parameter is available, so
        /// UpdateWindowSize always has it.
        /// </summary>
        private ConnectionWindowSizes _ConnectionWindowSize;
        /// <summary>
        /// Despite its name, this holds the state most recently entered. The state handler
        /// overwrites it before starting the animation, so when ExpressFitDialog_AnimationCompleted
        /// reads it, it is the current state. Before the first change it holds the enum's default
        /// value.
        /// </summary>
        private ConnectionViewModelStates _PreviousConnectionViewModelState;
        private string _BrandName;

        /// <summary>
        /// The view model is built by the window itself in InitializeViewModels, and the event
        /// subscriptions are made on that instance. Dispose unhooks through whatever value this
        /// property holds at that time.
        /// </summary>
        public static readonly DependencyProperty ExpressFitDialogViewModelProperty = DependencyProperty.Register("ExpressFitDialogViewModel", typeof(ExpressFitDialogViewModel), typeof(ExpressFitDialog));

        /// <summary>
        /// Set only in ExpressFitDialog_Closed, and only when DialogResult holds a
        /// ConnectionWindowResults; otherwise it keeps the type's default.
        /// </summary>
        public ConnectionWindowResults ConnectionWindowResult { get; private set; }

        /// <summary>
        /// Also set only on close, from the state machine's FirmwareCorruptedSide. That happens
        /// only when a result was set and the whole chain down to the state machine exists.
        /// </summary>
        public EarSide FullRestoreSide { get; private set; }

        static ExpressFitDialog()
        {
            // Overrides the default for this dialog type only, so other windows keep their
            // normal tab focus.
            Control.IsTabStopProperty.OverrideMetadata(typeof(ExpressFitDialog), new FrameworkPropertyMetadata(false));
        }

        public ExpressFitDialogViewModel ExpressFitDialogViewModel
        {
            set { SetValue(ExpressFitDialogViewModelProperty, value); }
            get { return (ExpressFitDialogViewModel)GetValue(ExpressFitDialogViewModelProperty); }
        }

        /// <summary>
        /// Parameterless form for the designer and XAML: null services, the full express-fit
        /// window, all power bands and an empty Size (0 by 0) as the size adjustment.
        /// </summary>
        public ExpressFitDialog() : this((ISession)null, (IFrameWorkController)null, (IConfigMan)null, (IStringServiceManager)null, ExpressFitWindowState.ExpressFitFull, PowerBands.All, new Size(), false)
        {
            
        }

        public ExpressFitDialog(ISession session,  IFrameWorkController frameworkController,
                                IConfigMan configMan, IStringServiceManager stringService,
                                ExpressFitWindowState expressFitWindowState, PowerBands powerBands, Size sizeAdjustment, bool showCommDevice) : base(true, true)
        {
            // Runs first so the XAML-defined window exists before the view model is created and a
            // size is assigned.
            InitializeComponent();

            InitializeViewModels(session, frameworkController, configMan, stringService, expressFitWindowState, powerBands, showCommDevice);
            
            // Hooked once here and unhooked in Dispose; the handler passes each finished animation
            // on to the view model.
            AnimationCompleted += ExpressFitDialog_AnimationCompleted;

            // Built from the caller's size adjustment. The initial size and every later animated
            // size come from this one object.
            _ConnectionWindowSize = new ConnectionWindowSizes(sizeAdjustment);

            // We need initial state to set inital window size
            if (ExpressFitDialogViewModel != null && ExpressFitDialogViewModel.ExpressFitViewModel != null && ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel != null &&
                ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter != null)
            {
                // Sizing needs the first connection state; without it the window keeps its XAML
                // size until the first state change.
                SetWindowSize(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter.ConnectionState, expressFitWindowState);
            }

            _BrandName = session.Brand.ToUpper(); // Only need Brand to be updated here
        }

        private void InitializeViewModels(ISession session,  IFrameWorkController frameworkController,
                                          IConfigMan configMan, IStringServiceManager stringService, 
                                          ExpressFitWindowState expressFitWindowState, PowerBands powerBand, bool showCommDevice)
        {
            // Passes the base window's CloseCommand down to the view model.
            ExpressFitDialogViewModel = new ExpressFitDialogViewModel(session, frameworkController, configMan, stringService, expressFitWindowState, powerBand, CloseCommand, showCommDevice);

            // Without a connection dialog view model there is no state event to follow, so the
            // window keeps its initial size and its key bindings never change.
            if (ExpressFitDialogViewModel.ExpressFitViewModel != null && ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel != null)
            {
                ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.UpdateConnectionViewModelState += ConnectionDialogViewModel_UpdateConnectionViewModelState;
            }
        }
        
        /// <summary>
        /// Uses the _ConnectionWindowSize created in the constructor.
        /// </summary>
        private void SetWindowSize(ConnectionViewModelStates initialState, ExpressFitWindowState expressFitWindowState)
        {

            // Sets Width and Height directly, with no animation, and only for the first state;
            // later states go through UpdateWindowSize.
            Size windowSize = _ConnectionWindowSize.GetWindowSize(initialState);
            Width = windowSize.Width;
            Height = windowSize.Height;
        }
            
        /// <summary>
        /// Runs in a fixed order: undo AutoREM's content sizing, record the new state, set up
        /// AutoREM when entering it, replace the shortcuts, then animate to the new size. Example:
        /// going from Connect to AutoREM leaves SizeToContent alone, stores AutoREM, calls
        /// InitializeAutoREM and animates. The next change, from AutoREM to Save, first sets
        /// SizeToContent back to Manual.
        /// </summary>
        private void ConnectionDialogViewModel_UpdateConnectionViewModelState(ConnectionViewModelStates connectionViewModelState)
        {
            // AutoREM leaves the window at SizeToContent.Height, which would fight the
            // animation that follows, so it is reset to Manual first.
            if (_PreviousConnectionViewModelState == ConnectionViewModelStates.AutoREM)
            {
                SizeToContent = SizeToContent.Manual; // Need to do this to make way for next animation
            }

            _PreviousConnectionViewModelState = connectionViewModelState;

            if (ExpressFitDialogViewModel.ExpressFitViewModel != null && ExpressFitDialogViewModel.ExpressFitViewModel != null && connectionViewModelState == ConnectionViewModelStates.AutoREM)
            {
                // Passes the window itself to the view model; DestructAutoREM in Dispose receives
                // the same window.
                ExpressFitDialogViewModel.ExpressFitViewModel.InitializeAutoREM(this);
            }

            UpdateKeyBindings(connectionViewModelState);

            UpdateWindowSize(connectionViewModelState);
        }
        
        private void UpdateKeyBindings(ConnectionViewModelStates connectionViewModelState)
        {
            // Bindings from the previous step are always dropped, so states without a case (Progress,
            // AutoREM and any others) end up with no shortcuts.
            InputBindings.Clear();

            // If any link in this chain is null, the collection stays empty after the Clear above.
            if (ExpressFitDialogViewModel != null && ExpressFitDialogViewModel.ExpressFitViewModel != null && ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel != null)
            {
                // Each case asks the child view model for that state for its own key bindings; a
                // null child leaves the state without shortcuts.
                switch (connectionViewModelState)
                {
                    case ConnectionViewModelStates.CommunicationInterface:
                        if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionTypeViewModel != null)
                        {
                            InputBindings.AddRange(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionTypeViewModel.GetKeyBindings());
                        }
                        break;

                    case ConnectionViewModelStates.DetectWireless:
                        if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionWirelessViewModel != null)
                        {
                            InputBindings.AddRange(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionWirelessViewModel.GetKeyBindings());
                        }
                        break;

                    case ConnectionViewModelStates.Connect:
                        if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionViewModel != null)
                        {
                            InputBindings.AddRange(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionViewModel.GetKeyBindings());
                        }
                        break;

                    case ConnectionViewModelStates.ValidatePinCode:
                        if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel != null)
                        {
                            InputBindings.AddRange(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.GetKeyBindings());
                        }
                        break;

                    case ConnectionViewModelStates.CompressionSelection:
                        if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionCompressionSelectionViewModel != null)
                        {
                            InputBindings.AddRange(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionCompressionSelectionViewModel.GetKeyBindings());
                        }
                        break;

                    case ConnectionViewModelStates.Disconnect:
                        if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.DisconnectViewModel != null)
                        {
                            InputBindings.AddRange(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.DisconnectViewModel.GetKeyBindings());
                        }
                        break;

                    case ConnectionViewModelStates.DFS:
                        if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionDFSViewModel != null)
                        {
                            InputBindings.AddRange(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionDFSViewModel.GetKeyBindings());
                        }
                        break;

                    case ConnectionViewModelStates.Warning:
                        if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionWarningViewModel != null)
                        {
                            InputBindings.AddRange(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.ConnectionWarningViewModel.GetKeyBindings());
                        }
                        break;

                    case ConnectionViewModelStates.Save:
                        if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.SaveViewModel != null)
                        {
                            InputBindings.AddRange(ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.SaveViewModel.GetKeyBindings());
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up the same size table as SetWindowSize, but passes the target to
        /// InitializeWindowAnimation instead of assigning Width and Height directly.
        /// </summary>
        private void UpdateWindowSize(ConnectionViewModelStates connectionViewModelState)
        {
            Size requestedWindowSize = _ConnectionWindowSize.GetWindowSize(connectionViewModelState);

            InitializeWindowAnimation(requestedWindowSize);
        }

        /// <summary>
        /// _PreviousConnectionViewModelState was updated before the animation started, so the check
        /// below tests the state that was just entered.
        /// </summary>
        private void ExpressFitDialog_AnimationCompleted()
        {
            if (_PreviousConnectionViewModelState == ConnectionViewModelStates.AutoREM)
            {
                // During AutoREM the content height varies, so the window follows it; the next
                // state change switches back to Manual.
                SizeToContent = SizeToContent.Height;  //Need to do this to allow window to resize on its on during AutoREM
            }

            // Runs for every state, after the optional SizeToContent switch, so the view model
            // sees the window already in its final sizing mode.
            ExpressFitDialogViewModel.AnimationCompleted();
        }

        // Closed Event Handler because we are using ShowDialog on the Window
        private void ExpressFitDialog_Closed(object sender, System.EventArgs e)
        {
            // The type test guards the cast; any other DialogResult leaves both result properties
            // at their defaults.
            if (DialogResult is ConnectionWindowResults)
            {
                ConnectionWindowResult = (ConnectionWindowResults)DialogResult;

                if (ExpressFitDialogViewModel != null && ExpressFitDialogViewModel.ExpressFitViewModel != null && ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel != null &&
                    ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.StateMachine != null)
                {
                    // Read here, before the Dispose call below tears down the view models that
                    // hold the state machine.
                    FullRestoreSide = ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.StateMachine.FirmwareCorruptedSide;
                }
            }

            // Disposes on every close, with or without a result, so the view models should not be
            // used once the dialog has closed.
            Dispose();
        }

        /// <summary>
        /// Declared with new, so a call through a RoundedDialog reference reaches only the base
        /// version. The order is: remove the state handler and tear down AutoREM while the view
        /// model chain is intact, unhook the animation event, dispose the view model (which removes
        /// its own property watchers), and finally dispose the base window.
        /// </summary>
        public new void Dispose()
        {
            if (ExpressFitDialogViewModel != null && ExpressFitDialogViewModel.ExpressFitViewModel != null)
            {
                if (ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel != null)
                {
                    ExpressFitDialogViewModel.ExpressFitViewModel.ConnectionDialogViewModel.UpdateConnectionViewModelState -= ConnectionDialogViewModel_UpdateConnectionViewModelState;
                }

                // Called whenever the express-fit view model exists, whether or not AutoREM was
                // ever entered.
                ExpressFitDialogViewModel.ExpressFitViewModel.DestructAutoREM(this);
            }

            AnimationCompleted -= ExpressFitDialog_AnimationCompleted;

            ExpressFitDialogViewModel.Dispose();
            base.Dispose();
        }
    }
}
