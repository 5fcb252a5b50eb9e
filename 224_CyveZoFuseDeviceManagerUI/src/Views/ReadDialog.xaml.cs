/*
 * Hosts a read dialog whose ReadDialogViewModel is built from the session, framework controller
 * and string service, with this dialog's CloseCommand handed in so the view model can close it.
 * State changes from the connection view model rebuild the key bindings and animate the window to
 * new bounds, while the first size is applied directly at construction. While open, the dialog
 * installs its own connection-lost override on the framework controller, so a dropped connection
 * closes it with DeviceNotConnected and sets ReconnectRequested. On close it keeps a
 * CommunicationStatusMessage result, if there is one, and then unhooks every handler and disposes
 * the view model.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Views
{
    /// <summary>
    /// Interaction logic for ReadDialog.xaml
    /// </summary>
    public partial class ReadDialog : RoundedDialog
    {
        /// <summary>
        /// Registered as a dependency property so the view model can serve as a binding source; the
        /// accessors below only wrap GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty ReadDialogViewModelProperty = DependencyProperty.Register(nameof(ReadDialogViewModel), typeof(ReadDialogViewModel), typeof(ReadDialog));

        private readonly IFrameWorkController _FrameworkController;
        /// <summary>
        /// SetWindowSize creates a new instance, and UpdateWindowSize later reads it to get the
        /// target bounds for each state change.
        /// </summary>
        private ConnectionWindowSizes _ConnectionWindowSize;

        /// <summary>
        /// Only OnConnectDisconnectHandler sets this to true, so after the dialog closes a caller
        /// can tell a lost connection apart from an ordinary close.
        /// </summary>
        public bool ReconnectRequested { get; private set; } = false;

        public CommunicationStatusMessage ReadDialogResult { get; private set; }

        public ReadDialogViewModel ReadDialogViewModel
        {
            get { return (ReadDialogViewModel)GetValue(ReadDialogViewModelProperty); }
            set { SetValue(ReadDialogViewModelProperty, value); }
        }

        /// <summary>
        /// Passes null for every dependency, and the controller hook in the main constructor is
        /// skipped when the controller is null.
        /// </summary>
        public ReadDialog()
            : this(null /*session*/, null /*frameWorkController*/, null /*stringService*/)
        { }

        public ReadDialog(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService)
            : base(true, true)
        {
            InitializeComponent();

            _ConnectionWindowSize = new ConnectionWindowSizes();

            // The view models are built before the initial size is read, because that size comes
            // from the connection view model's current state.
            InitializeViewModels(session, frameworkController, stringService);

            _FrameworkController = frameworkController;
            if (_FrameworkController != null)
            {
                // Any earlier override is cleared before this dialog's handler is installed, and
                // Dispose resets it to null again.
                _FrameworkController.ConnectionLostEventOverride = null;
                _FrameworkController.ConnectionLostEventOverride = OnConnectDisconnectHandler;
            }

            AnimationCompleted += OnAnimationCompleted;

            if (ReadDialogViewModel != null
                && ReadDialogViewModel.ConnectionDialogViewModel != null
                && ReadDialogViewModel.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter != null)
            {
                // The first size is set at once without animation, and every later state change is
                // animated through UpdateWindowSize.
                SetWindowSize(ReadDialogViewModel.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter.ConnectionState);
            }        
        }
       
        /// <summary>
        /// Subscribed in InitializeViewModels, this handler updates the key bindings before it
        /// starts the resize animation for the new state.
        /// </summary>
        private void ConnectionDialogViewModel_UpdateConnectionViewModelState(ConnectionViewModelStates connectionViewModelState)
        {
            UpdateKeyBindings(connectionViewModelState);
            UpdateWindowSize(connectionViewModelState);
        }        

        /// <summary>
        /// Passes the base dialog's AnimationCompleted on to the connection view model, and the
        /// null checks guard against a view model that is missing or already cleared.
        /// </summary>
        private void OnAnimationCompleted()
        {
            if (ReadDialogViewModel != null
                && ReadDialogViewModel.ConnectionDialogViewModel != null)
            {
                ReadDialogViewModel.ConnectionDialogViewModel.AnimationCompleted();
            }
        }
        
        private void ReadDialog_Closed(object sender, EventArgs e)
        {
            // Because of the type test, any other DialogResult value leaves ReadDialogResult
            // unset.
            if (DialogResult is CommunicationStatusMessage)
            {
                ReadDialogResult = (CommunicationStatusMessage)DialogResult;
            }

            // The result is copied before Dispose tears down the view model.
            this.Dispose();
        }

        /// <summary>
        /// The side that disconnected is ignored; any loss closes the dialog with
        /// DeviceNotConnected and flags a reconnect.
        /// </summary>
        private void OnConnectDisconnectHandler(EarSide side)
        {
            // The flag is set before CloseCommand runs, so it is already true when the Closed
            // handler and the caller see the dialog finish.
            ReconnectRequested = true;
            CloseCommand.Execute(CommunicationStatusMessage.DeviceNotConnected);
        }

        /// <summary>
        /// CloseCommand is passed to the view model, and the state handler is attached only when a
        /// connection view model exists.
        /// </summary>
        private void InitializeViewModels(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService)
        {
            ReadDialogViewModel = new ReadDialogViewModel(session, frameworkController, stringService, CloseCommand);

            if (ReadDialogViewModel.ConnectionDialogViewModel != null)
            {
                ReadDialogViewModel.ConnectionDialogViewModel.UpdateConnectionViewModelState += ConnectionDialogViewModel_UpdateConnectionViewModelState;
            }
        }

        private void UpdateKeyBindings(ConnectionViewModelStates connectionViewModelState)
        {
            // Bindings are cleared first, so every state except ExplicitRead leaves the window
            // with no key bindings.
            InputBindings.Clear();

            if (ReadDialogViewModel != null
                && ReadDialogViewModel.ConnectionDialogViewModel != null)
            {
                switch (connectionViewModelState)
                {
                    case ConnectionViewModelStates.ExplicitRead:
                        if (ReadDialogViewModel.ReadViewModel != null)
                        {
                            InputBindings.AddRange(ReadDialogViewModel.ReadViewModel.GetKeyBindings());
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The sizes helper is replaced by a new instance, and Width and Height are applied right
        /// away.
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
            var bounds = _ConnectionWindowSize.GetWindowSize(connectionViewModelState);

            // Unlike SetWindowSize, the bounds go to the base dialog's InitializeWindowAnimation
            // instead of being assigned at once.
            InitializeWindowAnimation(bounds);           
        }

        /// <summary>
        /// Reverses each of the three hooks the constructor made, which are the animation handler,
        /// the controller override and the state handler, then disposes the view model and finally
        /// the base dialog.
        /// </summary>
        public void Dispose()
        {
            AnimationCompleted -= OnAnimationCompleted;

            if (_FrameworkController != null)
            {
                // Set to null rather than put back to any earlier handler, so no connection-lost
                // override is left once the dialog is gone.
                _FrameworkController.ConnectionLostEventOverride = null;
            }

            if (ReadDialogViewModel != null)
            {
                if (ReadDialogViewModel.ConnectionDialogViewModel != null)
                {
                    ReadDialogViewModel.ConnectionDialogViewModel.UpdateConnectionViewModelState -= ConnectionDialogViewModel_UpdateConnectionViewModelState;
                }

                ReadDialogViewModel.Dispose();
                // With the property cleared, a second call to Dispose skips the view model block.
                ReadDialogViewModel = null;
            }

            base.Dispose();
        }
    }
}
