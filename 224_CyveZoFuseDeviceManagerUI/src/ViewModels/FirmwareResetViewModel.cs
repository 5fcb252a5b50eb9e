/*
 * Runs a firmware reset dialog on top of a reset base view model. It fills left and right
 * instrument details from the detected devices, marks which sides can be rewritten, and reacts
 * when the pre-reset and reset workers finish. The connection state machine pushes states through
 * UpdateState: FirmwarePreResetInstrument locks the controls, and FirmwareInfo rebuilds the device
 * details and picks the sides to restore. The worker handlers then move the machine on with
 * Continue, Failed or StartOver. The _ProcessCompleted flag is cleared when a pre-reset starts and
 * set after a successful reset, and while it is set UpdateState rebuilds nothing. ContinueEnabled
 * controls the Enter key binding and is turned off once a reset starts or finishes.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.DeviceManager.UI.Models;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// View model for the firmware reset operation
    /// </summary>
    public class FirmwareResetViewModel : ResetInstrumentBaseViewModel
    {
        /// <summary>
        /// Gets or sets the value that defines whether the continue button is enabled
        /// </summary>
        public bool ContinueEnabled
        {
            // Backed by ContinueEnabledProperty, which is registered without metadata, so it
            // starts false until InitializeViewModel sets it. GetKeyBindings reads it to decide
            // whether Enter triggers ResetCommand.
            get { return (bool)GetValue(ContinueEnabledProperty); }
            set { SetValue(ContinueEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the right device fw details
        /// </summary>
        public InstrumentDetails RightDevice
        {
            // Replaced each time the FirmwareInfo state is handled, using a new object from
            // ExtractInstrumentDetails. After a successful reset its UpdateStatus is rewritten in
            // place rather than replaced.
            get { return (InstrumentDetails)GetValue(RightDeviceProperty); }
            set { SetValue(RightDeviceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the left device fw details.
        /// </summary>
        /// <value>
        /// The left device.
        /// </value>
        public InstrumentDetails LeftDevice
        {
            // Has the same lifecycle as RightDevice, but it is filled from the left detected
            // device.
            get { return (InstrumentDetails)GetValue(LeftDeviceProperty); }
            set { SetValue(LeftDeviceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the show MFI message.
        /// </summary>
        /// <value>
        /// The show MFI message.
        /// </value>
        public bool ShowMFIMessage
        {
            // Assigned only in the update-possible branch of UpdateState, as the AND of both
            // sides' IsMFIDevice. When no side can be updated it keeps its previous value.
            get { return (bool)GetValue(ShowMFIMessageProperty); }
            set { SetValue(ShowMFIMessageProperty, value); }
        }

        /// <summary>
        /// Identifies the ContinueEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty ContinueEnabledProperty =
            DependencyProperty.Register(
                "ContinueEnabled",
                typeof(bool),
                typeof(FirmwareResetViewModel));

        /// <summary>
        /// Identifies the RightDevice dependency property.
        /// </summary>
        public static readonly DependencyProperty RightDeviceProperty =
            DependencyProperty.Register(
                "RightDevice",
                typeof(InstrumentDetails),
                typeof(FirmwareResetViewModel));

        /// <summary>
        /// Identifies the LeftDevice dependency property.
        /// </summary>
        public static readonly DependencyProperty LeftDeviceProperty =
            DependencyProperty.Register(
                "LeftDevice",
                typeof(InstrumentDetails),
                typeof(FirmwareResetViewModel));

        /// <summary>
        /// Identifies the ShowMFIMessage dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowMFIMessageProperty =
            DependencyProperty.Register(
                "ShowMFIMessage",
                typeof(bool),
                typeof(FirmwareResetViewModel));

        /// <summary>
        /// Firmware corrupted ear side
        /// </summary>
        private EarSide _FirmwareCorruptedSide;

        /// <summary>
        /// ProcessCompleted flag
        /// </summary>
        private bool _ProcessCompleted = false;

        /// <summary>
        /// Holds the runtime keys passed to GetString and registered through AddStrings outside
        /// design mode. The values are identifiers handed to the string service, not display text.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public static readonly string NoInstrument = "3369";
            public static readonly string NotApplicable = "2881";
            public static readonly string SerialNo = "3103";
            public static readonly string UpdateInstrument = "8918";
            public static readonly string CheckForUpdate = "8919";
            public static readonly string FirmwareVersion = "8229";
            public static readonly string RightOnly = "2905";
            public static readonly string LeftOnly = "2906";
            public static readonly string FirmwareResetReminder = "7540";
            public static readonly string SuccessFirmwareReset = "7541";
            public static readonly string MFIFirmwareMsg = "7542";
            public static readonly string UpdateAvailableMessage = "8920";
            public static readonly string UpToDateMessage = "8921";
            public static readonly string CorruptedDevice = "7794";
        }

        #region Design Time String IDs
        /// <summary>
        /// Design time strings ID
        /// </summary>
        private static class DesignTimeStringIDs
        {
            /// <summary>
            /// Each entry pairs a key name with fallback text under id -1. InitializeViewModel
            /// registers this class instead of RunTimeStringIDs when IsInDesignMode is true.
            /// </summary>
            public static readonly Tuple<string, ObjectName> NoInstrument =
                new Tuple<string, ObjectName>("NoInstrument", new ObjectName(-1, "No Instrument"));
            public static readonly Tuple<string, ObjectName> NotApplicable =
                new Tuple<string, ObjectName>("NotApplicable", new ObjectName(-1, "N/A"));
            public static readonly Tuple<string, ObjectName> SerialNo =
                new Tuple<string, ObjectName>("SerialNo", new ObjectName(-1, "Serial No."));
            public static readonly Tuple<string, ObjectName> UpdateInstrument =
                new Tuple<string, ObjectName>("UpdateInstrument", new ObjectName(-1, "Update Instrument"));
            public static readonly Tuple<string, ObjectName> CheckForUpdate =
                new Tuple<string, ObjectName>("CheckForUpdate", new ObjectName(-1, "Check for Update"));
            public static readonly Tuple<string, ObjectName> FirmwareVersion =
                new Tuple<string, ObjectName>("FirmwareVersion", new ObjectName(-1, "Firmware version:"));
            public static readonly Tuple<string, ObjectName> RightOnly =
                new Tuple<string, ObjectName>("RightOnly", new ObjectName(-1, "Right Only"));
            public static readonly Tuple<string, ObjectName> LeftOnly =
                new Tuple<string, ObjectName>("LeftOnly", new ObjectName(-1, "Left Only"));
            public static readonly Tuple<string, ObjectName> FirmwareResetReminder =
                new Tuple<string, ObjectName>("FirmwareResetReminder", new ObjectName(-1, "Updating the instrument will completely re-write the instrument data, including firmware. It will take a minimum of 30 seconds to finish and CANNOT be canceled.  WIRED programming interface is required. Note:  All data will be lost. Click Close to exit without resetting."));
            public static readonly Tuple<string, ObjectName> SuccessFirmwareReset =
                new Tuple<string, ObjectName>("SuccessFirmwareReset", new ObjectName(-1, "Firmware has been updated successfully for the instrument(s)."));
            public static readonly Tuple<string, ObjectName> MFIFirmwareMsg =
                new Tuple<string, ObjectName>("MFIFirmwareMsg", new ObjectName(-1, "For optimal user experience, it is recommended that wireless hearing instruments have identical firmware versions."));
            public static readonly Tuple<string, ObjectName> UpdateAvailableMessage =
                new Tuple<string, ObjectName>("UpdateAvailableMessage", new ObjectName(-1, "A newer version of firmware is available for this instrument."));
            public static readonly Tuple<string, ObjectName> UpToDateMessage =
                new Tuple<string, ObjectName>("UpToDateMessage", new ObjectName(-1, "Firmware for this instrument is up to date. No updates available"));
            public static readonly Tuple<string, ObjectName> CorruptedDevice =
                new Tuple<string, ObjectName>("CorruptedDevice", new ObjectName(-1, "Corrupted. Firmware reset is required."));
        }
        #endregion

        #region ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareResetViewModel"/> class.
        /// </summary>
        public FirmwareResetViewModel()
            : this(null, null, null, null, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareResetViewModel"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="stringService">The string service.</param>
        /// <param name="connectionStateMachine">The connection state machine.</param>
        /// <param name="closeCommand">The close command.</param>
        /// <param name="firmwareCorruptedSide">The firmware corrupted side.</param>
        public FirmwareResetViewModel(
            ISession session,
            IStringServiceManager stringService,
            StateMachine connectionStateMachine,
            DelegateCommand closeCommand,
            EarSide firmwareCorruptedSide)
            : base(session, stringService, connectionStateMachine, closeCommand)
        {
            // Stored here and copied onto the state machine in InitializeViewModel. The
            // parameterless constructor passes 0, which is the EarSide value whose number is zero.
            _FirmwareCorruptedSide = firmwareCorruptedSide;
        }
        #endregion

        /// <summary>
        /// Initializes the view model
        /// </summary>
        protected override void InitializeViewModel()
        {
            // Base initialisation runs first, before the state machine and the header text are
            // used below.
            base.InitializeViewModel();

            ContinueEnabled = true;
            // Passes the corrupted side given at construction on to the state machine, so later
            // states can read it there.
            StateMachine.FirmwareCorruptedSide = _FirmwareCorruptedSide;
            // Header and body always use the runtime ids, even in design mode. Only the AddStrings
            // call below switches between the two sets.
            Header = GetString(RunTimeStringIDs.UpdateInstrument);
            Body = GetString(RunTimeStringIDs.FirmwareResetReminder);

            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }
        }

        /// <summary>
        /// Sets the success message.
        /// </summary>
        /// <returns>The success message</returns>
        protected override ObjectName SetSuccessMessage()
        {
            // Supplies the text the base class shows on success. The text is the same whichever
            // sides were reset.
            return GetString(RunTimeStringIDs.SuccessFirmwareReset);
        }

        /// <summary>
        /// Executes the reset in background.
        /// </summary>
        protected override void ExecuteReset()
        {
            // Disabled before the base starts the reset, so the Continue button and the Enter
            // binding cannot start a second reset while one is running.
            ContinueEnabled = false;

            base.ExecuteReset();
        }

        /// <summary>
        /// Called when [pre reset started].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FuseWorkerCompletedEventArgs"/> instance containing the event data.</param>
        protected override void OnPreResetStarted(object sender, FuseWorkerCompletedEventArgs e)
        {
            // Clearing _ProcessCompleted lets UpdateState react again to the pre-reset and
            // FirmwareInfo states of this new run.
            base.OnPreResetStarted(sender, e);

            _ProcessCompleted = false;
        }

        /// <summary>
        /// Called when [pre reset completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FuseWorkerCompletedEventArgs"/> instance containing the event data.</param>
        protected override void OnPreResetCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            base.OnPreResetCompleted(sender, e);

            // A null argument skips all handling here; the base handler has already run by this
            // point.
            if (e == null)
            {
                return;
            }

            try
            {
                // The worker's Result must box a CommunicationStatusMessage. A null or different
                // value makes the cast throw, and the catch below hands that exception to
                // ExceptionHandler.
                var resetResult = (CommunicationStatusMessage)e.Result;

                ResetStatusText = SetResetCompletedMessage(resetResult);

                // On success, only the status text is set and the machine gets Continue. On
                // failure, ResetStatus is set to Failed before ResetVisibilityAndStatus runs, so
                // the refresh sees the failure; Continue is then disabled and the Failed event is
                // sent.
                if (resetResult == CommunicationStatusMessage.Success)
                {
                    StateMachine.SetNextState(ConnectionStateEvents.Continue);
                }
                else
                {
                    ResetStatus = ResetStatus.Failed;
                    ResetVisibilityAndStatus();

                    ContinueEnabled = false;
                    StateMachine.SetNextState(ConnectionStateEvents.Failed);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Occurs when [reset process completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FuseWorkerCompletedEventArgs"/> instance containing the event data.</param>
        protected override void OnResetProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            base.OnResetProcessCompleted(sender, e);

            if (e == null)
            {
                return;
            }

            // Result carries the reset worker's CommunicationStatusMessage, the same kind of value
            // the pre-reset handler reads.
            var resetResult = (CommunicationStatusMessage)e.Result;

            if (resetResult == CommunicationStatusMessage.Success)
            {
                // Set first, so that UpdateState ignores any later states and the details adjusted
                // below are not replaced by a new detection.
                _ProcessCompleted = true;

                // A side counts as current after a successful reset if it was UpdateAvailable or
                // Corrupted; a side already at NoUpdateAvailable is left as it is. Example: right
                // UpdateAvailable and left NoUpdateAvailable both end as NoUpdateAvailable.
                if (RightDevice != null)
                {
                    if (RightDevice.UpdateStatus == FirmwareUpdateStatus.UpdateAvailable || RightDevice.UpdateStatus == FirmwareUpdateStatus.Corrupted)
                    {
                        RightDevice.UpdateStatus = FirmwareUpdateStatus.NoUpdateAvailable;
                    }
                }

                if (LeftDevice != null)
                {
                    if (LeftDevice.UpdateStatus == FirmwareUpdateStatus.UpdateAvailable || LeftDevice.UpdateStatus == FirmwareUpdateStatus.Corrupted)
                    {
                        LeftDevice.UpdateStatus = FirmwareUpdateStatus.NoUpdateAvailable;
                    }
                }
            }

            // Status and text are set for both outcomes, and the machine receives StartOver in
            // every case. Success and failure therefore lead to the same next state.
            ResetStatus = resetResult == CommunicationStatusMessage.Success ? ResetStatus.Success : ResetStatus.Failed;
            ResetStatusText = SetResetCompletedMessage(resetResult);
            StateMachine.SetNextState(ConnectionStateEvents.StartOver);

            ResetVisibilityAndStatus();

            // Within this class, ContinueEnabled becomes true again only in InitializeViewModel,
            // or in the FirmwareInfo branch of UpdateState once a new pre-reset has cleared
            // _ProcessCompleted.
            ContinueEnabled = false;
        }

        /// <summary>
        /// Updates the state.
        /// </summary>
        /// <param name="connectionState">State of the connection.</param>
        public override void UpdateState(ConnectionStates connectionState)
        {
            // After a successful reset every incoming state is ignored, so the adjusted device
            // details stay on screen.
            if (!_ProcessCompleted)
            {
                switch (connectionState)
                {
                    // Pre-reset locks all controls and Continue, and marks the reset as InProgress
                    // so FirmwareInfo can tell that it follows a pre-reset.
                    case ConnectionStates.FirmwarePreResetInstrument:
                        {
                            ControlsEnabled = false;
                            ContinueEnabled = false;
                            ResetStatus = ResetStatus.InProgress;
                        }

                        break;

                    // On FirmwareInfo, an InProgress status left by the pre-reset drops back to
                    // NotReady. A Failed status keeps Continue off and also skips the device
                    // refresh below.
                    case ConnectionStates.FirmwareInfo:
                        {
                            if (ResetStatus == ResetStatus.InProgress)
                            {
                                ResetStatus = ResetStatus.NotReady;
                            }

                            if (ResetStatus == ResetStatus.Failed)
                            {
                                ContinueEnabled = false;
                            }

                            // Each link in the chain down to DeviceManager is checked for null
                            // before both sides are rebuilt from the detected devices.
                            if (ResetStatus != ResetStatus.Failed && StateMachine != null && StateMachine.FrameworkController != null && StateMachine.FrameworkController.DeviceManager != null)
                            {
                                RightDevice = ExtractInstrumentDetails(StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice);
                                LeftDevice = ExtractInstrumentDetails(StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice);

                                //Set corrupted side
                                var corruptSide = StateMachine.FrameworkController.GetConnectionValidation().GetFactoryCorruptside();

                                // The factory validation's corrupt side overrides the status from
                                // ExtractInstrumentDetails, which makes a corrupted side eligible
                                // even when no newer firmware exists. Example: a corrupt side
                                // covering both ears marks both devices Corrupted.
                                if (corruptSide.ContainsSide(EarSide.RIGHT_EAR))
                                {
                                    RightDevice.UpdateStatus = FirmwareUpdateStatus.Corrupted;
                                }

                                if (corruptSide.ContainsSide(EarSide.LEFT_EAR))
                                {
                                    LeftDevice.UpdateStatus = FirmwareUpdateStatus.Corrupted;
                                }

                                //Set Restore Combined Side
                                StateMachine.RestoreSide = EarSideExtensions.GetCombinedSide(
                                    (RightDevice != null && RightDevice.UpdateStatus == FirmwareUpdateStatus.UpdateAvailable || RightDevice.UpdateStatus == FirmwareUpdateStatus.Corrupted) ? EarSide.RIGHT_EAR : EarSide.NO_EARS,
                                    (LeftDevice != null && LeftDevice.UpdateStatus == FirmwareUpdateStatus.UpdateAvailable || LeftDevice.UpdateStatus == FirmwareUpdateStatus.Corrupted) ? EarSide.LEFT_EAR : EarSide.NO_EARS);

                                // Runs after RestoreSide is set just above. RestoreSide combines
                                // each side that is UpdateAvailable or Corrupted. Example: right
                                // Corrupted and left NoUpdateAvailable combines RIGHT_EAR with
                                // NO_EARS.
                                ResetVisibilityAndStatus();

                                //Validate update options
                                if (RightDevice.UpdateStatus == FirmwareUpdateStatus.UpdateAvailable ||
                                    RightDevice.UpdateStatus == FirmwareUpdateStatus.Corrupted ||
                                    LeftDevice.UpdateStatus == FirmwareUpdateStatus.UpdateAvailable ||
                                    LeftDevice.UpdateStatus == FirmwareUpdateStatus.Corrupted)
                                {
                                    ContinueEnabled = true;
                                    ShowMFIMessage = RightDevice.IsMFIDevice && LeftDevice.IsMFIDevice;
                                }
                                else
                                {
                                    ContinueEnabled = false;
                                }
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Gets the key bindings.
        /// </summary>
        /// <returns></returns>
        public override List<KeyBinding> GetKeyBindings()
        {
            // Built from the current flags on each call, so a binding taken earlier does not
            // follow later changes to ControlsEnabled or ContinueEnabled. Enter needs both flags,
            // Escape needs only ControlsEnabled, and a failed check maps the binding to Key.None.
            return new List<KeyBinding> 
            { 
                new KeyBinding(ResetCommand, ControlsEnabled && ContinueEnabled ? Key.Enter : Key.None, ModifierKeys.None),
                new KeyBinding(CancelCommand, ControlsEnabled ? Key.Escape : Key.None, ModifierKeys.None)
            };
        }

        #region Private Methods
        /// <summary>
        /// Extracts the instrument details.
        /// </summary>
        /// <param name="deviceInfo">The device information.</param>
        /// <returns></returns>
        private InstrumentDetails ExtractInstrumentDetails(DetectedDeviceInformation? deviceInfo)
        {
            // Always returns a new object. With no detected device, or no product matching the
            // device name, it keeps InstrumentDetails' defaults and no update check is made.
            var instrumentDetails = new InstrumentDetails();

            if (deviceInfo != null)
            {
                instrumentDetails.SerialNo = deviceInfo.Value.SerialNumber;

                var product = Product.GetProductByDeviceName(deviceInfo.Value, true);

                if (product != null)
                {
                    // The displayed version combines the product's major and minor with the device
                    // name's own major version. Example: product firmware 2.3 and device-name
                    // version major 7 give "2.3.7".
                    instrumentDetails.FirmwareVersion = $"{product.FirmwareVersion.Major}.{product.FirmwareVersion.Minor}.{deviceInfo.Value.DeviceName.Version.Major}";
                    instrumentDetails.PicturePath = product.MainPicturePath;
                    instrumentDetails.Name = product.ProductName;
                    // Any MFISupportLevel other than zero counts as MFI; this flag feeds
                    // ShowMFIMessage.
                    instrumentDetails.IsMFIDevice = product.MFISupportLevel != 0;

                    // The CORFIG name is copied only when both CORFIG and its Name exist;
                    // otherwise Corfig keeps its default.
                    if (product.CORFIG != null && product.CORFIG.Name != null)
                        instrumentDetails.Corfig = product.CORFIG.Name.ToString();

                    //Get Firmware update status
                    var updatedNeeded = StateMachine.FrameworkController.DeviceManager.CheckForDataUpdates(deviceInfo);

                    // Only DeviceUpgrade or Major count as an available update, and then the
                    // offered version is the product's full FirmwareVersion string. Any other
                    // result reports the installed version string as the update version and
                    // NoUpdateAvailable as the status.
                    if (updatedNeeded == DeviceUpdateNeeded.DeviceUpgrade || updatedNeeded == DeviceUpdateNeeded.Major)
                    {
                        instrumentDetails.UpdateFirmwareVersion = product.FirmwareVersion.ToString();
                        instrumentDetails.UpdateStatus = FirmwareUpdateStatus.UpdateAvailable;
                    }
                    else
                    {
                        instrumentDetails.UpdateFirmwareVersion = instrumentDetails.FirmwareVersion;
                        instrumentDetails.UpdateStatus = FirmwareUpdateStatus.NoUpdateAvailable;
                    }
                }
            }

            return instrumentDetails;
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Releases the device details and the base resources.
        /// </summary>
        public override void Dispose()
        {
            // Clearing both dependency properties drops the references to the detail objects
            // before the base releases its own resources.
            RightDevice = null;
            LeftDevice = null;

            base.Dispose();
        }
        #endregion
    }
}
