/*
 * Drives a restore-to-factory-settings flow for one chosen ear side, layered on the shared reset
 * base view model and a connection state machine. Initialization sets the header and body text,
 * builds a two-entry side list that defaults to the right side, and registers either the runtime
 * or the design-time string set. Changing the selected side marks the status not ready and sends
 * the machine back with StartOver, unless it is already in the factory-reset state. Executing
 * stores the chosen side on the state machine before the base reset runs. The pre-reset handler
 * then sends either Continue or Failed, and the completion handler records the outcome and starts
 * over.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using Common;
    using ConnectionStateMachine;
    using Domain.Interfaces;
    using Library.StringService;
    using Models;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.UI.Support;
    using CyveZo.Fuse.Support;

    /// <summary>
    /// The factory reset view model.
    /// </summary>
    public class FactoryResetViewModel : ResetInstrumentBaseViewModel
    {
        /// <summary>
        /// Identifies the EarSides dependency property.
        /// </summary>
        public static readonly DependencyProperty EarSidesProperty =
            DependencyProperty.Register(
                "EarSides", typeof(ObservableCollection<EarSideObject>), typeof(FactoryResetViewModel));

        /// <summary>
        /// Identifies the SelectedSideProperty dependency property
        /// </summary>
        public static readonly DependencyProperty SelectedSideProperty =
            DependencyProperty.Register(
                "SelectedSide", typeof(EarSideObject), typeof(FactoryResetViewModel),
                new PropertyMetadata(OnSelectedSideChanged));

        /// <summary>
        /// Class RunTimeStringIDs.
        /// </summary>
        private static class RunTimeStringIDs
        {
            /// <summary>
            /// The restore instrument
            /// </summary>
            public static readonly string RestoreInstrument = "7511";

            /// <summary>
            /// The right only
            /// </summary>
            public static readonly string RightOnly = "2905";

            /// <summary>
            /// The left only
            /// </summary>
            public static readonly string LeftOnly = "2906";

            /// <summary>
            /// The ear side
            /// </summary>
            public static readonly string EarSide = "4053";

            /// <summary>
            /// The factory reset reminder
            /// </summary>
            public static readonly string FactoryResetReminder = "4052";

            /// <summary>
            /// The success factory reset right
            /// </summary>
            public static readonly string SuccessFactoryResetRight = "7543";

            /// <summary>
            /// The success factory reset left
            /// </summary>
            public static readonly string SuccessFactoryResetLeft = "7544";
        }

        /// <summary>
        /// Class DesignTimeStringIDs.
        /// </summary>
        private static class DesignTimeStringIDs
        {
            /// <summary>
            /// Each design-time entry pairs a key name with an ObjectName that holds literal
            /// display text, so the view shows readable text when IsInDesignMode selects this class
            /// in InitializeViewModel.
            /// </summary>
            public static readonly Tuple<string, ObjectName> RestoreInstrument = new Tuple<string, ObjectName>(
                "RestoreInstrument", new ObjectName(-1, "Restore Instrument"));

            public static readonly Tuple<string, ObjectName> RightOnly = new Tuple<string, ObjectName>(
                "RightOnly", new ObjectName(-1, "Right Only"));

            public static readonly Tuple<string, ObjectName> LeftOnly = new Tuple<string, ObjectName>(
                "LeftOnly",
                new ObjectName(-1, "Left Only"));

            public static readonly Tuple<string, ObjectName> EarSide = new Tuple<string, ObjectName>(
                "EarSide", new ObjectName(-1, "Ear Side:"));

            public static readonly Tuple<string, ObjectName> FactoryResetReminder = new Tuple<string, ObjectName>(
                "FactoryResetReminder",
                new ObjectName(
                    -1,
                    "Restoring the instrument will reset instrument program and features to default(factory) settings, remove MSG calibration, and accessory pairing.  It will take a minimum of 30 seconds to finish, and CANNOT be canceled.  WIRED programming interface is required.  Note:  All data will be lost. This process does NOT update the instrument. Click Close to exit without resetting."));

            public static readonly Tuple<string, ObjectName> SuccessFactoryResetRight = new Tuple<string, ObjectName>(
                "SuccessFactoryResetRight",
                new ObjectName(-1, "Successfully restored to factory settings for right device."));

            public static readonly Tuple<string, ObjectName> SuccessFactoryResetLeft = new Tuple<string, ObjectName>(
                "SuccessFactoryResetLeft",
                new ObjectName(-1, "Successfully restored to factory settings for left device."));
        }

        /// <summary>
        /// Gets or sets the EarSides.
        /// </summary>
        /// <value>The EarSides.</value>
        public ObservableCollection<EarSideObject> EarSides
        {
            get
            {
                // The property is registered without a default value, so this is null until
                // InitializeSides assigns the list.
                return (ObservableCollection<EarSideObject>)this.GetValue(EarSidesProperty);
            }

            set
            {
                this.SetValue(EarSidesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected side.
        /// </summary>
        /// <value>The selected side.</value>
        public EarSideObject SelectedSide
        {
            get
            {
                // This is null until InitializeSides runs. SetSuccessMessage and ExecuteReset read
                // its ID without a null check, so both need a side to be selected.
                return (EarSideObject)this.GetValue(SelectedSideProperty);
            }

            set
            {
                // Because the property metadata names OnSelectedSideChanged, assigning a value
                // that differs from the current one also runs the selection-change logic.
                this.SetValue(SelectedSideProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryResetViewModel"/> class.
        /// </summary>
        public FactoryResetViewModel()
            : this(null, null, null, null)
        {
            // Empty!
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryResetViewModel"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="stringService">The string service.</param>
        /// <param name="connectionStateMachine">State machine reference</param>
        /// <param name="closeCommand">Close command reference</param>
        public FactoryResetViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine, DelegateCommand closeCommand)
            : base(session, stringService, connectionStateMachine, closeCommand)
        {

        }

        #region Static methods

        /// <summary>
        /// Executes the Ear side value changed code.
        /// </summary>
        /// <param name="d">The dependency object instance.</param>
        /// <param name="e">Property changed arguments.</param>
        private static void OnSelectedSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The type test rejects null as well as any other dependency object, so only this view
            // model reaches the cast below.
            if (d == null || !(d is FactoryResetViewModel))
            {
                return;
            }

            FactoryResetViewModel viewModel = (FactoryResetViewModel)d;
            viewModel.OnSelectionChanged();
        }

        #endregion

        /// <summary>
        /// Initializes the view-model
        /// </summary>
        protected override void InitializeViewModel()
        {
            base.InitializeViewModel();

            this.Header = this.GetString(FactoryResetViewModel.RunTimeStringIDs.RestoreInstrument);

            this.Body = this.GetString(FactoryResetViewModel.RunTimeStringIDs.FactoryResetReminder);

            // The sides are built before AddStrings. Setting SelectedSide from null to the right
            // entry fires OnSelectedSideChanged, so during initialization the status already
            // becomes NotReady and the machine may receive StartOver.
            this.InitializeSides();
            // The design-time set has readable literal text, while the runtime set holds the
            // numeric string IDs that GetString resolves.
            if (this.IsInDesignMode)
            {
                this.AddStrings(typeof(FactoryResetViewModel.DesignTimeStringIDs));
            }
            else
            {
                this.AddStrings(typeof(FactoryResetViewModel.RunTimeStringIDs));
            }
        }

        /// <summary>
        /// Set the virtual success message
        /// </summary>
        protected override ObjectName SetSuccessMessage()
        {
            // Any ID other than RIGHT_EAR selects the left text. With the two sides built in
            // InitializeSides, LEFT_EAR gives the left message and RIGHT_EAR gives the right one.
            return this.SelectedSide.ID != EarSide.RIGHT_EAR
                   ? this.GetString(FactoryResetViewModel.RunTimeStringIDs.SuccessFactoryResetLeft)
                   : this.GetString(FactoryResetViewModel.RunTimeStringIDs.SuccessFactoryResetRight);
        }

        /// <summary>
        /// Fires when the CommunicationDevices selection changes
        /// </summary>
        protected override void OnSelectionChanged()
        {
            // The base handling runs first, then the status is forced back to NotReady so a new
            // side must be reset from the start.
            base.OnSelectionChanged();

            this.ResetStatus = ResetStatus.NotReady;

            // StartOver is skipped while the machine is in the FactoryResetCommDevice state, and
            // it is skipped entirely when no state machine is present.
            if (StateMachine != null && StateMachine.ConnectionState != ConnectionStates.FactoryResetCommDevice)
            {
                this.StateMachine.SetNextState(ConnectionStateEvents.StartOver);
            }
        }

        /// <summary>
        /// Fires after ensuring device can be reset
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The completed event</param>
        protected override void OnPreResetCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            base.OnPreResetCompleted(sender, e);

            if (e == null)
            {
                return;
            }

            try
            {
                // The result must be a boxed CommunicationStatusMessage. A null or different
                // result throws here, and the catch below handles it, so no state event is sent.
                var result = (CommunicationStatusMessage)e.Result;
                // The status text is set from the result before branching, so both success and
                // failure show a message.
                this.ResetStatusText = this.SetResetCompletedMessage(result);

                if (result == CommunicationStatusMessage.Success)
                {
                    // Only a Success result advances the machine with Continue. ResetStatus is not
                    // changed on this path.
                    this.StateMachine.SetNextState(ConnectionStateEvents.Continue);
                }
                else
                {
                    // On failure the status is marked Failed and visibility is refreshed before
                    // the machine receives Failed, so the view reflects the failure when the state
                    // changes.
                    this.ResetStatus = ResetStatus.Failed;
                    this.ResetVisibilityAndStatus();
                    this.StateMachine.SetNextState(ConnectionStateEvents.Failed);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Fires once resetting is complete
        /// </summary>
        /// <param name="sender">Instance of the sender</param>
        /// <param name="e">Status information</param>
        protected override void OnResetProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            base.OnResetProcessCompleted(sender, e);

            if (e == null)
            {
                return;
            }

            try
            {
                var result = (CommunicationStatusMessage)e.Result;
                // Every result other than Success counts as a failure.
                this.ResetStatus = result == CommunicationStatusMessage.Success
                                        ? ResetStatus.Success
                                        : ResetStatus.Failed;

                this.ResetStatusText = this.SetResetCompletedMessage(result);

                this.ResetVisibilityAndStatus();
                // StartOver is sent after both success and failure, so the machine returns to its
                // start once the outcome has been shown.
                this.StateMachine.SetNextState(ConnectionStateEvents.StartOver);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Execute the reset
        /// </summary>
        protected override void ExecuteReset()
        {
            // The side must be stored on the state machine before base.ExecuteReset runs, so the
            // reset targets the side chosen in the view.
            this.StateMachine.RestoreSide = this.SelectedSide.ID;
            this.UpdateDefaultCommunicationDevice();
            base.ExecuteReset();
        }

        /// <summary>
        /// Add side options
        /// </summary>
        private void InitializeSides()
        {
            // The order is fixed: left at index 0, right at index 1. The selection below relies on
            // this indexing.
            this.EarSides = new ObservableCollection<EarSideObject>
            {
                new EarSideObject { ID = EarSide.LEFT_EAR, Name = this.GetString(FactoryResetViewModel.RunTimeStringIDs.LeftOnly) },
                new EarSideObject { ID = EarSide.RIGHT_EAR, Name = this.GetString(FactoryResetViewModel.RunTimeStringIDs.RightOnly) }
            };
            // Index 1 is the right-side entry, so the right ear is preselected. This assignment
            // also triggers the selection-change handling described in InitializeViewModel.
            this.SelectedSide = this.EarSides[1];
        }

        /// <summary>
        /// Tear down 
        /// </summary>
        public override void Dispose()
        {
            // No teardown of its own beyond the base class.
            base.Dispose();
        }
    }
}
