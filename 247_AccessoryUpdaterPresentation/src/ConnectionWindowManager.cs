using System;
using System.Windows;
using System.Windows.Threading;
using AccessoryUpdater.Presentation.Interfaces;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;

namespace AccessoryUpdater.Presentation
{
    /// <summary>
    /// Keeps the connect and disconnect prompts in step with the device count so that exactly one
    /// accessory stays attached.
    /// </summary>
    public class ConnectionWindowManager
    {
        private IAccessoryUpdateController _Controller;
        private IAccessoryUpdateViewModel _MainViewModel;
        private IConnectMessageView _ConnectView;
        private IConnectMessageView _DisconnectView;
        private ArgumentValidator _Validator = new ArgumentValidator();

        public ConnectionWindowManager(IAccessoryUpdateController controller, IAccessoryUpdateViewModel mainViewModel, IConnectMessageView connectView, IConnectMessageView disconnectView)
        {
            _Validator.VerifyParamsNonNull(controller, mainViewModel, connectView, disconnectView);
            _Controller = controller;
            _MainViewModel = mainViewModel;
            _ConnectView = connectView;
            _DisconnectView = disconnectView;
            // Arrival and removal share one handler because each simply re-counts the devices.
            _Controller.DeviceArrived += Controller_ConnectionChanged;
            _Controller.DeviceRemoved += Controller_ConnectionChanged;
            // Evaluates once at construction, so a prompt appears even if no device event ever
            // fires.
            EvalueateConnection();
        }

        private void Controller_ConnectionChanged(object sender, EventArgs e)
        {
            // Application.Current must exist; the prompts are WPF dialogs and have to be shown on
            // its UI thread.
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (null == dispatcher)
                throw new Exception("This is not a WPF application!");

            // We may have been called from another thread. If we are we will access the dispatcher object
            // and start a new dispatch action. If the status of the service changes while the dispatcher
            // is on the way to us, then we are pretty much hosed.
            // When the dispatcher action calls back, then check the status service again for the
            // most up-to-date status.
            if (!dispatcher.CheckAccess())
            {
                // Not on the UI thread, so we need to call back on the UI thread.
                dispatcher.BeginInvoke(new Action(() => EvalueateConnection()), DispatcherPriority.ContextIdle);
            }
            else
            {
                EvalueateConnection();
            }
        }


        /// <summary>
        /// Zero devices shows the connect prompt, more than one shows the disconnect prompt, and
        /// exactly one hides both.
        /// </summary>
        private void EvalueateConnection()
        {
            // The count is read again at evaluation time, not taken from the event, so a queued
            // call acts on the latest state.
            int numConnected = _Controller.GetConnectedDeviceCount();

            if (numConnected < 1)
            {
                SwitchView(_ConnectView, _DisconnectView);
            }
            else if (numConnected > 1)
            {
                SwitchView(_DisconnectView, _ConnectView);
            }
            else
            {
                HideAllWindows();
            }
        }


        private void HideAllWindows()
        {
            if (_ConnectView.IsVisible)
                _ConnectView.Hide();

            if (_DisconnectView.IsVisible)
                _DisconnectView.Hide();

            // Unshades the main window only after both prompts are hidden.
            _MainViewModel.Shaded = false;
        }

        /// <summary>
        /// Does nothing if the wanted prompt is already up, so repeated events never open a second
        /// modal dialog.
        /// </summary>
        private void SwitchView(IConnectMessageView view, IConnectMessageView viewToHide)
        {
            if (view.IsVisible)
                return;

            if (viewToHide.IsVisible)
                viewToHide.Hide();

            _MainViewModel.Shaded = true;
            // ShowDialog blocks until the prompt closes, so later device events that arrive on the
            // UI thread re-enter through the dispatcher while it is open.
            view.ShowDialog();
        }
    }
}
