/*
 * Builds a communication view model for each side, left and right, for every active product in the
 * session, and exposes combined flags over both sides in which an absent side never blocks a
 * result. Construction runs Initialize, which creates the sides and then lets the subclass fill
 * its design-time or run-time fields. It then subscribes to the framework controller's reconnect
 * result and asks the subclass for its view model setup and commands. When a reconnect reports the
 * device as not connected, the side named by the event sender is disposed and dropped. Dispose
 * clears the controller's test and restore flags for both ears, unsubscribes, and releases both
 * sides before the base cleanup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.TestDevice.Common;

namespace CyveZo.Fuse.UI.TestDevice.ViewModels
{
    /// <summary>
    /// Subclasses supply the five abstract setup and navigation steps plus their key bindings,
    /// while this base owns both side view models and their disposal.
    /// </summary>
    public abstract class TestBaseViewModel : ConnectionBaseViewModel
    {
        #region DependencyProperties

        public DeviceCommunicationViewModel RightDevice
        {
            get { return (DeviceCommunicationViewModel)GetValue(RightDeviceProperty); }
            set { SetValue(RightDeviceProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so the value starts null and a side stays null when the
        /// session has no product for it.
        /// </summary>
        public static readonly DependencyProperty RightDeviceProperty = DependencyProperty.Register("RightDevice", typeof(DeviceCommunicationViewModel), typeof(TestBaseViewModel));

        public DeviceCommunicationViewModel LeftDevice
        {
            get { return (DeviceCommunicationViewModel)GetValue(LeftDeviceProperty); }
            set { SetValue(LeftDeviceProperty, value); }
        }
        public static readonly DependencyProperty LeftDeviceProperty = DependencyProperty.Register("LeftDevice", typeof(DeviceCommunicationViewModel), typeof(TestBaseViewModel));

        /// <summary>
        /// True when either present side asks for a warning on exit; a null side contributes false.
        /// </summary>
        public bool ShowWarningIfExit { get { return (RightDevice != null && RightDevice.ShowWarningIfExit) || (LeftDevice != null && LeftDevice.ShowWarningIfExit); } }

        public bool AnyDetected { get { return (RightDevice != null && RightDevice.DeviceState == DeviceCommunicationState.Detected) || (LeftDevice != null && LeftDevice.DeviceState == DeviceCommunicationState.Detected); } }

        /// <summary>
        /// Reads connection from the session's products rather than from the side view models, so
        /// it can stay true after RemoveTestSide has cleared a side.
        /// </summary>
        public bool AnyConnected { get { return (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsConnected) || (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsConnected); } }

        /// <summary>
        /// A missing side counts as ready: with only a right device that is ready, the left null
        /// check passes and the result is true. IsRestored below follows the same rule.
        /// </summary>
        public bool IsReadyForTest { get { return (LeftDevice == null || LeftDevice.IsReadyForTest) && (RightDevice == null || RightDevice.IsReadyForTest); } }

        public bool AnyError { get { return (LeftDevice != null && LeftDevice.DeviceState == DeviceCommunicationState.Error) || (RightDevice != null && RightDevice.DeviceState == DeviceCommunicationState.Error); } }

        public bool IsRestored { get { return (LeftDevice == null || LeftDevice.IsRestored) && (RightDevice == null || RightDevice.IsRestored); } }

        /// <summary>
        /// True as soon as any present side reports Disconnected; null sides are ignored.
        /// </summary>
        public bool IsConnectionMissing { get { return (LeftDevice != null && LeftDevice.DeviceState == DeviceCommunicationState.Disconnected) || (RightDevice != null && RightDevice.DeviceState == DeviceCommunicationState.Disconnected); } }

        #endregion // DependencyProperties

        #region Commands

        public DelegateCommand<Window> BackCommand { get; protected set; }
        public DelegateCommand<Window> NextCommand { get; protected set; }
        #endregion // Commands

        #region Protected Fields

        /// <summary>
        /// Dereferenced without a null check in Initialize and AnyConnected.
        /// </summary>
        protected readonly ISession _Session;

        #endregion

        // Constructor
        public TestBaseViewModel()
            : this(null, null, null)
        {
        }

        #region Constructor

        /// <summary>
        /// Initialize is virtual and called here, so an override in a derived class runs before
        /// that class's own constructor body.
        /// </summary>
        public TestBaseViewModel(ISession session, IStringServiceManager stringService, StateMachine stateMachine)
            : base(stringService, stateMachine)
        {
            _Session = session;

            Initialize();
        }

        #endregion

        #region Protected Methods

        protected virtual void Initialize()
        {
            // Skipped when the side already exists, so running Initialize again does not replace a
            // live side view model.
            if (RightDevice == null && _Session.ActiveProductRight != null)
            {
                // A product passes only if it has a specification list with at least one entry
                // flagged for test mode; a null list or a list with no such entry shows an error
                // and executes the close command.
                if (_Session.ActiveProductRight.ProductStore.Specifications == null || !_Session.ActiveProductRight.ProductStore.Specifications.Where(s => s.IsTestModeSpec).Any())
                {
                    MessageBoxDialog.ShowGeneralMessage(string.Format("Specification file for product {0} is not ready for Test Mode", _Session.ActiveProductRight.ProductStore.ProductName),
                                                                                StringService.GetString("8248"), MessageBoxButtonOptions.OK, DialogImages.Error);
                    this.CloseCommand.Execute(null);
                }

                // The side view model shares the session, the string service and the base state
                // machine with this view model.
                RightDevice = new DeviceCommunicationViewModel(_Session.ActiveProductRight, _Session, StringService, base.StateMachine);
                Logger.LogData("Test Mode: Initialize RightDevice: " + (RightDevice != null), false);
            }

            if (LeftDevice == null && _Session.ActiveProductLeft != null)
            {
                if (_Session.ActiveProductLeft.ProductStore.Specifications == null || !_Session.ActiveProductLeft.ProductStore.Specifications.Where(s => s.IsTestModeSpec).Any())
                {
                    MessageBoxDialog.ShowGeneralMessage(string.Format("Specification file for product {0} is not ready for Test Mode", _Session.ActiveProductLeft.ProductStore.ProductName),
                                                                                StringService.GetString("8248"), MessageBoxButtonOptions.OK, DialogImages.Error);
                    this.CloseCommand.Execute(null);
                }

                LeftDevice = new DeviceCommunicationViewModel(_Session.ActiveProductLeft, _Session, StringService, base.StateMachine);
                Logger.LogData("Test Mode: Initialize LeftDevice: " + (LeftDevice != null), false);
            }

            // The sides are created first so that the subclass setup can read LeftDevice and
            // RightDevice.
            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields();

            // Removed again in Dispose; while subscribed, the controller's event keeps this view
            // model reachable.
            StateMachine.FrameworkController.ReconnectCompleted += FrameworkController_ReconnectCompleted;

            InitializeViewModel();
            InitializeCommands();
        }

        /// <summary>
        /// Expects the sender to be a boxed EarSide; any other sender, and the BOTH_EARS value,
        /// leave both sides in place. The matched side is disposed before its property is cleared.
        /// </summary>
        private void RemoveTestSide(object sender)
        {
            if (sender is EarSide)
            {
                EarSide lossEarSide = (EarSide)sender;

                switch(lossEarSide)
                {
                    case EarSide.LEFT_EAR:
                    {
                        LeftDevice?.Dispose();
                        LeftDevice = null;
                        break;
                    }

                    case EarSide.RIGHT_EAR:
                    {
                        RightDevice?.Dispose();
                        RightDevice = null;
                        break;
                    }
                }
            }
        }

        protected virtual void InitializeCommands()
        {
            BackCommand = new DelegateCommand<Window>(c => ExecuteBack(c));
            NextCommand = new DelegateCommand<Window>(c => ExecuteNext(c));
        }

        /// <summary>
        /// The result is cast without a type check, so the controller must deliver a
        /// CommunicationStatusMessage here; only DeviceNotConnected removes a side.
        /// </summary>
        protected virtual void FrameworkController_ReconnectCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if((CommunicationStatusMessage) e.Result == CommunicationStatusMessage.DeviceNotConnected)
                RemoveTestSide(sender);
        }

        #endregion

        #region Abstract Methods

        protected abstract void InitializeRunTimeFields();
        protected abstract void InitializeDesignFields();
        protected abstract void InitializeViewModel();
        protected abstract void ExecuteNext(Window window);
        protected abstract void ExecuteBack(Window window);

        public abstract List<KeyBinding> GetKeyBindings();

        #endregion

        #region Public Methods

        /// <summary>
        /// The controller flags and backups are reset first, and the reconnect handler is removed
        /// before the sides are disposed, so no later reconnect result reaches a side that is being
        /// torn down.
        /// </summary>
        public void Dispose()
        {
            StateMachine.FrameworkController.SetIsReadyForTest(EarSide.BOTH_EARS, false);
            StateMachine.FrameworkController.SetIsRestored(EarSide.BOTH_EARS, false);
            StateMachine.FrameworkController.DisposeBackupObjects();
            StateMachine.FrameworkController.ReconnectCompleted -= FrameworkController_ReconnectCompleted;

            if (RightDevice != null)
            {
                RightDevice.Dispose();
                RightDevice = null;
            }

            if (LeftDevice != null)
            {
                LeftDevice.Dispose();
                LeftDevice = null;
            }

            base.Dispose();
        }

        #endregion
    }
}
