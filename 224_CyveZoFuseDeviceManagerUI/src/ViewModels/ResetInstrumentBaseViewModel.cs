using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// The factory and firmware reset screens' common part:
    /// the reset's status and message, and the controller's pre-reset and reset events,
    /// which the screens handle.
    /// </summary>
    public abstract class ResetInstrumentBaseViewModel : ResetBaseViewModel
    {
        public static readonly DependencyProperty ResetStatusProperty = DependencyProperty.Register("ResetStatus", typeof(ResetStatus), typeof(ResetInstrumentBaseViewModel), new PropertyMetadata(ResetStatus.NotReady));

        public ResetStatus ResetStatus
        {
            get { return (ResetStatus)GetValue(ResetStatusProperty); }
            set { SetValue(ResetStatusProperty, value); }
        }

        public static readonly DependencyProperty ResetStatusTextProperty = DependencyProperty.Register("ResetStatusText", typeof(ObjectName), typeof(ResetInstrumentBaseViewModel));

        public ObjectName ResetStatusText
        {
            get { return (ObjectName)GetValue(ResetStatusTextProperty); }
            set { SetValue(ResetStatusTextProperty, value); }
        }

        public static readonly DependencyProperty IsResetStatusVisibleProperty = DependencyProperty.Register("IsResetStatusVisible", typeof(bool), typeof(ResetInstrumentBaseViewModel));

        public bool IsResetStatusVisible
        {
            get { return (bool)GetValue(IsResetStatusVisibleProperty); }
            set { SetValue(IsResetStatusVisibleProperty, value); }
        }

        public static readonly DependencyProperty ControlsEnabledProperty = DependencyProperty.Register("ControlsEnabled", typeof(bool), typeof(ResetInstrumentBaseViewModel), new PropertyMetadata(true));

        /// <summary>False while a reset runs, so the screen's choices cannot change.</summary>
        public bool ControlsEnabled
        {
            get { return (bool)GetValue(ControlsEnabledProperty); }
            set { SetValue(ControlsEnabledProperty, value); }
        }

        protected ResetInstrumentBaseViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine, DelegateCommand closeCommand)
            : base(session, stringService, connectionStateMachine, closeCommand)
        {
            if (StateMachine != null && StateMachine.FrameworkController != null)
            {
                StateMachine.FrameworkController.PreResetStarted += OnPreResetStarted;
                StateMachine.FrameworkController.PreResetCompleted += OnPreResetCompleted;
                StateMachine.FrameworkController.ResetProcessCompleted += OnResetProcessCompleted;
            }
        }

        /// <summary>The message shown once the reset has passed.</summary>
        protected abstract ObjectName SetSuccessMessage();

        protected ObjectName SetResetCompletedMessage(CommunicationStatusMessage result)
        {
            return result == CommunicationStatusMessage.Success ? SetSuccessMessage() : new ObjectName(-1, result.ToString());
        }

        /// <summary>The status line shows once a reset has run or is running.</summary>
        protected void ResetVisibilityAndStatus()
        {
            IsResetStatusVisible = ResetStatus != ResetStatus.NotReady;
        }

        protected virtual void OnPreResetStarted(object sender, FuseWorkerCompletedEventArgs e)
        {
        }

        protected virtual void OnPreResetCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
        }

        protected virtual void OnResetProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
        }

        /// <summary>Follows the connection state the dialog reports.</summary>
        public virtual void UpdateState(ConnectionStates connectionState)
        {
        }

        public override List<KeyBinding> GetKeyBindings()
        {
            return new List<KeyBinding>
            {
                new KeyBinding(ResetCommand, Key.Return, ModifierKeys.None),
                new KeyBinding(CloseCommand, Key.Escape, ModifierKeys.None),
            };
        }

        public override void Dispose()
        {
            if (StateMachine != null && StateMachine.FrameworkController != null)
            {
                StateMachine.FrameworkController.PreResetStarted -= OnPreResetStarted;
                StateMachine.FrameworkController.PreResetCompleted -= OnPreResetCompleted;
                StateMachine.FrameworkController.ResetProcessCompleted -= OnResetProcessCompleted;
            }
            base.Dispose();
        }
    }
}
