/*
 * Hosts an instrument reset dialog whose ResetInstrumentDialogViewModel is built with the ear side
 * and window state to reset, and receives CloseCommand. The key bindings follow two events from
 * the connection view model: the view-model state event, which also animates the window size, and
 * the state-machine state event. Each handler clears InputBindings first, so whichever of the two
 * ran last decides the active bindings. The state machine's current state is applied once before
 * these events are subscribed. Unlike ReadDialog, this dialog leaves the controller's
 * connection-lost override untouched and keeps no result when it closes.
 */
using System;
using System.CodeDom.Compiler;

using System.Windows;
using System.Windows.Controls;

using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Common;

using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;

namespace CyveZo.Fuse.DeviceManager.UI.Views
{
    /// <summary>
    /// Interaction logic for ResetInstrumentDialog.xaml
    /// </summary>
    public partial class ResetInstrumentDialog : RoundedDialog
    {
        /// <summary>
        /// Registered as a dependency property so the view model can serve as a binding source.
        /// </summary>
        public static readonly DependencyProperty ResetInstrumentDialogViewModelProperty = DependencyProperty.Register(nameof(ResetInstrumentDialogViewModel), typeof(ResetInstrumentDialogViewModel), typeof(ResetInstrumentDialog));
        public ResetInstrumentDialogViewModel ResetInstrumentDialogViewModel
        {
            get { return (ResetInstrumentDialogViewModel)GetValue(ResetInstrumentDialogViewModelProperty); }
            set { SetValue(ResetInstrumentDialogViewModelProperty, value); }
        }

        /// <summary>
        /// SetWindowSize replaces this instance, and UpdateWindowSize reads it for each animated
        /// resize.
        /// </summary>
        private ConnectionWindowSizes _ConnectionWindowSize;

        /// <summary>
        /// Defaults to both ears and the FactoryReset window state, with no session, string service
        /// or controller.
        /// </summary>
        public ResetInstrumentDialog()
            : this(null, null, null, EarSide.BOTH_EARS, ConnectionWindowState.FactoryReset)
        {
        }

        /// <summary>
        /// Calls the base dialog's parameterless constructor, whereas ReadDialog and SaveDialog
        /// pass true, true.
        /// </summary>
        public ResetInstrumentDialog(ISession session, IStringServiceManager stringService, IFrameWorkController frameWorkController, EarSide fullRestoreSide, ConnectionWindowState state)
        {
            InitializeComponent();

            _ConnectionWindowSize = new ConnectionWindowSizes();

            // The view models must exist before the initial size can be read from the connection
            // view model's state.
            InitializeViewModels(session, frameWorkController, stringService, fullRestoreSide, state);

            AnimationCompleted += OnAnimationCompleted;

            if (ResetInstrumentDialogViewModel != null
                && ResetInstrumentDialogViewModel.ConnectionDialogViewModel != null
                && ResetInstrumentDialogViewModel.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter != null)
            {
                // The first size is applied directly, and later view-model state changes animate
                // through UpdateWindowSize.
                SetWindowSize(ResetInstrumentDialogViewModel.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter.ConnectionState);
            }
        }

        /// <summary>
        /// Runs on each view-model state change and updates the key bindings before it animates to
        /// the bounds for that state.
        /// </summary>
        private void ConnectionDialogViewModel_UpdateConnectionViewModelState(ConnectionViewModelStates connectionViewModelState)
        {
            UpdateKeyBindings(connectionViewModelState);
            UpdateWindowSize(connectionViewModelState);
        }

        /// <summary>
        /// Maps state-machine states to key bindings. The eight factory and firmware pre-reset,
        /// set-properties, reset and info states, together with FactoryResetCommDevice, take the
        /// base reset view model's bindings, FirmwareResetCommDevice takes the comm-device view
        /// model's bindings, and any other state leaves none.
        /// </summary>
        private void ConnectionDialogViewModel_UpdateConnectionState(ConnectionStates connectionState)
        {
            InputBindings.Clear();

            switch (connectionState)
            {
                case ConnectionStates.FactoryResetCommDevice:
                case ConnectionStates.FactoryPreResetInstrument:
                case ConnectionStates.FirmwarePreResetInstrument:
                case ConnectionStates.FactoryResetSetProperties:                
                case ConnectionStates.FirmwareResetSetProperties:
                case ConnectionStates.FactoryReset:
                case ConnectionStates.FirmwareReset:
                case ConnectionStates.FirmwareInfo:
                    if (ResetInstrumentDialogViewModel.ResetInstrumentBaseViewModel != null)
                    {
                        InputBindings.AddRange(ResetInstrumentDialogViewModel.ResetInstrumentBaseViewModel.GetKeyBindings());
                    }
                    break;
                // Of the two comm-device states, only the firmware one uses the comm-device view
                // model, while FactoryResetCommDevice above falls into the base view model's
                // group.
                case ConnectionStates.FirmwareResetCommDevice:
                    if (ResetInstrumentDialogViewModel.ResetInstrumentCommDeviceViewModel != null)
                    {
                        InputBindings.AddRange(ResetInstrumentDialogViewModel.ResetInstrumentCommDeviceViewModel.GetKeyBindings());
                    }
                    break;
            }
        }

        /// <summary>
        /// Forwards the base dialog's AnimationCompleted to the connection view model when both
        /// view models are still present.
        /// </summary>
        private void OnAnimationCompleted()
        {
            if (ResetInstrumentDialogViewModel != null
                && ResetInstrumentDialogViewModel.ConnectionDialogViewModel != null)
            {
                ResetInstrumentDialogViewModel.ConnectionDialogViewModel.AnimationCompleted();
            }
        }

        /// <summary>
        /// No result is copied here, unlike ReadDialog and SaveDialog, and closing only disposes
        /// the dialog.
        /// </summary>
        private void ResetInstrumentDialog_Closed(object sender, EventArgs e)
        {
            this.Dispose();
        }

        /// <summary>
        /// Order matters here: the view model is built, the bindings are seeded from the current
        /// state, and only then are both change events subscribed.
        /// </summary>
        private void InitializeViewModels(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService, EarSide fullRestoreSide, ConnectionWindowState state)
        {
            ResetInstrumentDialogViewModel = new ResetInstrumentDialogViewModel(session, frameworkController, stringService, CloseCommand, fullRestoreSide, state);

            if (ResetInstrumentDialogViewModel.ConnectionDialogViewModel != null)
            {
                // Applying the current state once means the key bindings exist before the first
                // UpdateConnectionState event arrives.
                ConnectionDialogViewModel_UpdateConnectionState(ResetInstrumentDialogViewModel.ConnectionDialogViewModel.StateMachine.ConnectionState);
                ResetInstrumentDialogViewModel.ConnectionDialogViewModel.UpdateConnectionViewModelState += ConnectionDialogViewModel_UpdateConnectionViewModelState;
                ResetInstrumentDialogViewModel.ConnectionDialogViewModel.UpdateConnectionState += ConnectionDialogViewModel_UpdateConnectionState;
            }
        }

        /// <summary>
        /// Switches on the view-model state instead of the state-machine state: the pin-code state
        /// takes the pin-code validator's bindings, the comm-device state takes the comm-device
        /// view model's bindings, and every other state leaves none.
        /// </summary>
        private void UpdateKeyBindings(ConnectionViewModelStates connectionViewModelState)
        {
            InputBindings.Clear();

            if (ResetInstrumentDialogViewModel != null
                && ResetInstrumentDialogViewModel.ConnectionDialogViewModel != null)
            {
                switch (connectionViewModelState)
                {
                    case ConnectionViewModelStates.ResetInstrumentPinCode:
                        if (ResetInstrumentDialogViewModel.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel != null)
                        {
                            InputBindings.AddRange(ResetInstrumentDialogViewModel.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.GetKeyBindings());
                        }
                        break;
                    case ConnectionViewModelStates.ResetInstrumentCommDevice:
                        if (ResetInstrumentDialogViewModel.ResetInstrumentCommDeviceViewModel != null)
                        {
                            InputBindings.AddRange(ResetInstrumentDialogViewModel.ResetInstrumentCommDeviceViewModel.GetKeyBindings());
                        }
                        break;
                }
            }            
        }

        /// <summary>
        /// Replaces the sizes helper and sets Width and Height directly, without animation.
        /// </summary>
        private void SetWindowSize(ConnectionViewModelStates initialState)
        {
            _ConnectionWindowSize = new ConnectionWindowSizes();
            var bounds = _ConnectionWindowSize.GetWindowSize(initialState);
            Width = bounds.Width;
            Height = bounds.Height;
        }

        private void UpdateWindowSize(ConnectionViewModelStates connectionViewModelState)
        {
            // These bounds come from the helper created in the constructor or by SetWindowSize.
            var bounds = _ConnectionWindowSize.GetWindowSize(connectionViewModelState);

            InitializeWindowAnimation(bounds);           
        }

        /// <summary>
        /// Detaches the animation handler and both connection event handlers, then disposes and
        /// clears the view model before disposing the base dialog.
        /// </summary>
        public void Dispose()
        {
            AnimationCompleted -= OnAnimationCompleted;

            if (ResetInstrumentDialogViewModel != null)
            {
                if (ResetInstrumentDialogViewModel.ConnectionDialogViewModel != null)
                {
                    ResetInstrumentDialogViewModel.ConnectionDialogViewModel.UpdateConnectionViewModelState -= ConnectionDialogViewModel_UpdateConnectionViewModelState;
                    ResetInstrumentDialogViewModel.ConnectionDialogViewModel.UpdateConnectionState -= ConnectionDialogViewModel_UpdateConnectionState;
                }

                ResetInstrumentDialogViewModel.Dispose();
                // With the property cleared, a second call to Dispose skips the view model block.
                ResetInstrumentDialogViewModel = null;
            }

            base.Dispose();
        }
    }
}
