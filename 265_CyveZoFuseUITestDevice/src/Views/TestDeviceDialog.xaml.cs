/*
 * Hosts the test-device flow in a rounded dialog whose content is driven by a connection dialog
 * view model. The constructor builds the dialog view model with the window's close command,
 * listens for its state changes and sets the first window size directly from a size table. Each
 * later state change rebuilds the keyboard shortcuts from the view model that owns that step and
 * animates the window to that step's size. When the animation ends, the connection view model is
 * told. In the Disconnect step the height follows the content until the next state change restores
 * manual sizing. Dispose unhooks both handlers, records the side with corrupted firmware in
 * FullRestoreSide and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.TestDevice.Common;
using CyveZo.Fuse.UI.TestDevice.ViewModels;

namespace CyveZo.Fuse.UI.TestDevice.Views
{
    public partial class TestDeviceDialog : RoundedDialog
    {
        #region Properties

        /// <summary>
        /// Set once by InitializeViewModels and cleared to null in Dispose, which is why every
        /// reader here null-checks it.
        /// </summary>
        public static readonly DependencyProperty TestDeviceViewModelProperty = DependencyProperty.Register("TestDeviceViewModel", typeof(TestDeviceDialogViewModel), typeof(TestDeviceDialog));
        public TestDeviceDialogViewModel TestDeviceViewModel
        {
            get { return (TestDeviceDialogViewModel)GetValue(TestDeviceViewModelProperty); }
            set { SetValue(TestDeviceViewModelProperty, value); }
        }

        /// <summary>
        /// Assigned only in Dispose, from the state machine's firmware-corrupted side, so callers
        /// must read it after the dialog has closed; until then, or when the view model or state
        /// machine is null, it holds default(EarSide).
        /// </summary>
        public EarSide FullRestoreSide { get; private set; }

        #endregion

        #region Private Fields

        private ConnectionWindowSizes _ConnectionWindowSize;
        /// <summary>
        /// Last state reported by the connection view model; both the state-change handler and the
        /// animation-completed handler test it for the Disconnect sizing rule.
        /// </summary>
        private ConnectionViewModelStates _PreviousConnectionViewModelState;

        #endregion

        #region Constructors

        public TestDeviceDialog(): this(null, null, null, default(TestDeviceWindowState), new Size(0, 0), false)
        {
        }

        public TestDeviceDialog(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService, TestDeviceWindowState testDeviceWindowState, Size sizeAdjustment, bool showCommDevice)
            : base(true, true)
        {
            // Runs first so the window's generated parts exist before the view model and handlers
            // are attached.
            InitializeComponent();

            InitializeViewModels(session, frameworkController, stringService, testDeviceWindowState, showCommDevice);

            AnimationCompleted += TestDeviceDialog_AnimationCompleted;

            // _ConnectionWindowSize is created before this guard, whether or not it passes, so any
            // later state change reaches UpdateWindowSize with a size table.
            _ConnectionWindowSize = new ConnectionWindowSizes(sizeAdjustment);
            // Sets Width and Height at once, without animation, for whatever state the connection
            // view model starts in; if any link in this chain is null, the window keeps its
            // current size.
            if (TestDeviceViewModel != null && TestDeviceViewModel.ConnectionDialogViewModel != null && TestDeviceViewModel.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter != null)
                SetWindowSize(TestDeviceViewModel.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter.ConnectionState);
        }

        #endregion

        #region Events

        /// <summary>
        /// The check reads the previous state before it is overwritten below, so manual sizing
        /// returns only when the state before this one was Disconnect, undoing the content-height
        /// sizing applied when that step's animation ended.
        /// </summary>
        private void ConnectionDialogViewModel_UpdateConnectionViewModelState(ConnectionViewModelStates connectionViewModelState)
        {
            // Reset window size if we are showing disconnect dialog
            if(_PreviousConnectionViewModelState == ConnectionViewModelStates.Disconnect)
                SizeToContent = SizeToContent.Manual;

            _PreviousConnectionViewModelState = connectionViewModelState;

            // Shortcuts are rebuilt before the size animation for the new step starts.
            UpdateKeyBindings(connectionViewModelState);
            UpdateWindowSize(connectionViewModelState);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Raised by the base window; the connection view model is told only after the Disconnect
        /// sizing rule has been applied.
        /// </summary>
        private void TestDeviceDialog_AnimationCompleted()
        {
            // Adjust window size if restoration is completed and we are going to show the disconnect dialog
            if (_PreviousConnectionViewModelState == ConnectionViewModelStates.Disconnect)
                SizeToContent = SizeToContent.Height;

            if (TestDeviceViewModel != null && TestDeviceViewModel.ConnectionDialogViewModel != null)
                TestDeviceViewModel.ConnectionDialogViewModel.AnimationCompleted();
        }

        /// <summary>
        /// Closing the window runs the full cleanup in Dispose.
        /// </summary>
        private void TestDeviceDialog_Closed(object sender, EventArgs e)
        {
            this.Dispose();
        }

        private void InitializeViewModels(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService, TestDeviceWindowState testDeviceWindowState, bool showCommDevice)
        {
            // Passes the window's CloseCommand so that the view model can close this dialog
            // itself.
            this.TestDeviceViewModel = new TestDeviceDialogViewModel(session, frameworkController, stringService, testDeviceWindowState, CloseCommand, showCommDevice);

            // Without a connection dialog view model, no state changes arrive, so the window is
            // never resized or rebound after construction.
            if (TestDeviceViewModel.ConnectionDialogViewModel != null)
                this.TestDeviceViewModel.ConnectionDialogViewModel.UpdateConnectionViewModelState += ConnectionDialogViewModel_UpdateConnectionViewModelState;
        }

        /// <summary>
        /// Used only for the starting state; later sizes go through UpdateWindowSize.
        /// </summary>
        private void SetWindowSize(ConnectionViewModelStates initialState)
        {
            Size appWindowSize = _ConnectionWindowSize.GetWindowSize(initialState);

            this.Width = appWindowSize.Width;
            this.Height = appWindowSize.Height;
        }

        private void UpdateKeyBindings(ConnectionViewModelStates connectionViewModelState)
        {
            // Cleared first so that shortcuts from the previous step never linger; when the view
            // model is missing, or the state has no case below, the window ends with no bindings
            // at all.
            this.InputBindings.Clear();

            if (TestDeviceViewModel == null || TestDeviceViewModel.ConnectionDialogViewModel == null)
                return;

            // Connection steps take their bindings from the matching child of the connection
            // dialog view model, while the TD steps take them from the test-device view model's
            // own children; a null child leaves the collection empty.
            switch (connectionViewModelState)
            {
                case ConnectionViewModelStates.CommunicationInterface:
                    if (TestDeviceViewModel.ConnectionDialogViewModel.ConnectionTypeViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.ConnectionDialogViewModel.ConnectionTypeViewModel.GetKeyBindings());
                    break;
                case ConnectionViewModelStates.DetectWireless:
                    if (TestDeviceViewModel.ConnectionDialogViewModel.ConnectionWirelessViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.ConnectionDialogViewModel.ConnectionWirelessViewModel.GetKeyBindings());
                    break;
                case ConnectionViewModelStates.Connect:
                    if (TestDeviceViewModel.ConnectionDialogViewModel.ConnectionViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.ConnectionDialogViewModel.ConnectionViewModel.GetKeyBindings());
                    break;
                case ConnectionViewModelStates.ValidatePinCode:
                    if (TestDeviceViewModel.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.GetKeyBindings());
                    break;
                case ConnectionViewModelStates.Disconnect:
                    if (TestDeviceViewModel.ConnectionDialogViewModel.DisconnectViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.ConnectionDialogViewModel.DisconnectViewModel.GetKeyBindings());
                    break;
                case ConnectionViewModelStates.Warning:
                    if (TestDeviceViewModel.ConnectionDialogViewModel.ConnectionWarningViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.ConnectionDialogViewModel.ConnectionWarningViewModel.GetKeyBindings());
                    break;
                case ConnectionViewModelStates.Save:
                    if (TestDeviceViewModel.ConnectionDialogViewModel.SaveViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.ConnectionDialogViewModel.SaveViewModel.GetKeyBindings());
                    break;
                case ConnectionViewModelStates.TDStart:
                    if (TestDeviceViewModel.TDStartViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.TDStartViewModel.GetKeyBindings());
                    break;
                case ConnectionViewModelStates.TDSelection:
                    if (TestDeviceViewModel.TDSelectionViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.TDSelectionViewModel.GetKeyBindings());
                    break;
                // The backup-transfer, transfer, test, restore, warning and connection-lost steps all share the shortcuts of the
                // single test view model.
                case ConnectionViewModelStates.TDBackupTransfer:
                case ConnectionViewModelStates.TDTransfering:
                case ConnectionViewModelStates.TDTest:
                case ConnectionViewModelStates.TDRestore:
                case ConnectionViewModelStates.TDRestoring:
                case ConnectionViewModelStates.TDWarning:
                case ConnectionViewModelStates.TDConnectionLost:
                    if (TestDeviceViewModel.TDTestViewModel != null)
                        this.InputBindings.AddRange(TestDeviceViewModel.TDTestViewModel.GetKeyBindings());
                    break;
            }
        }

        /// <summary>
        /// Hands the target size to InitializeWindowAnimation instead of setting Width and Height
        /// directly as SetWindowSize does.
        /// </summary>
        private void UpdateWindowSize(ConnectionViewModelStates connectionViewModelState)
        {
            // Set the size of the window based on which page is shown
            Size appWindowSize = _ConnectionWindowSize.GetWindowSize(connectionViewModelState);

            InitializeWindowAnimation(appWindowSize);
        }

        /// <summary>
        /// Unsubscribes before capturing FullRestoreSide and disposing the view model, then runs
        /// the base cleanup; TestDeviceViewModel is null afterwards, so a second call skips those
        /// steps.
        /// </summary>
        public void Dispose()
        {
            if (TestDeviceViewModel != null && TestDeviceViewModel.ConnectionDialogViewModel != null)
            {
                TestDeviceViewModel.ConnectionDialogViewModel.UpdateConnectionViewModelState -= ConnectionDialogViewModel_UpdateConnectionViewModelState;

                // Save the state of the the communication device after the app is closed
                // so that we can perform a full restoration if there is corruption detected
                if (TestDeviceViewModel.ConnectionDialogViewModel.StateMachine != null)
                    FullRestoreSide = TestDeviceViewModel.ConnectionDialogViewModel.StateMachine.FirmwareCorruptedSide;
            }

            AnimationCompleted -= TestDeviceDialog_AnimationCompleted;

            if (TestDeviceViewModel != null)
            {
                TestDeviceViewModel.Dispose();
                TestDeviceViewModel = null;
            }

            base.Dispose();
        }

        #endregion
    }
}
