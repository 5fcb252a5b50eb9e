/*
 * Decides whether the connection flow must stop on a warning about the communication adapter, and
 * which warning to show. ShouldExecute validates the adapter and, for a wireless link, reads the
 * dongle firmware version and stores the resulting warning. GetViewModelState shows that stored
 * warning, so ShouldExecute must run first. HandleStateEvent chooses the next state, which is
 * normally adapter selection.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateNoCommDevice : IConnectState
    {
        public override ConnectionStates State
        {
            get { return Common.ConnectionStates.NoCommDevice; }
        }

        /// <summary>
        /// Firmware below 2.15 is unsupported, 2.15 up to but not including 2.19 needs an update,
        /// and 2.19 or later raises no firmware warning.
        /// </summary>
        private readonly System.Version _FIPSVersion2_19 = new System.Version(2, 19);
        private readonly System.Version _NonFIPSVersion2_15 = new System.Version(2, 15);
        private readonly int _Airlink1Type = 1;

        public ConnectStateNoCommDevice(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {

        }

        /// <summary>
        /// Reset at the start of each ShouldExecute call and read later by GetViewModelState, so a
        /// warning from an earlier pass does not carry over.
        /// </summary>
        private WarningStates _WarningState = WarningStates.NoCommDeviceFound;

        /// <summary>
        /// Runs the step when validation fails or the firmware check produced a blocking warning;
        /// an empty version with a non-type-1 adapter raises no warning.
        /// </summary>
        public override bool ShouldExecute()
        {
            _WarningState = WarningStates.NoCommDeviceFound;
            var result = Validator.ValidateCommDevice();
            if (result && Validator.WirelessConnection())
            {
                string version = StateMachine.FrameworkController.DeviceManager.FittingDongleGetVersion();
                if (!string.IsNullOrEmpty(version))
                    _WarningState = GetFittingDongleVersionStatus(version);
                //if Airlink1 
                else if (StateMachine.FrameworkController.DeviceManager.FittingDongleGetType() == _Airlink1Type)
                {
                    // A type-1 dongle that reports no version counts as failed validation, so the
                    // step runs with the default NoCommDeviceFound warning.
                    result = false;
                }

            }
            // For example, version 2.16 gives AirLinkUpdateNeeded and the step runs. Version 2.19
            // keeps NoCommDeviceFound, so with passing validation this returns false.
            return (!result || _WarningState == WarningStates.AirlinkNotSupported || _WarningState == WarningStates.AirLinkUpdateNeeded);
        }

        private WarningStates GetFittingDongleVersionStatus(string versionString)
        {
            WarningStates status = WarningStates.NoCommDeviceFound;

            if (!string.IsNullOrEmpty(versionString))
            {
                // System.Version throws here on a string that is not in major.minor form, such as
                // a single number.
                var version = new System.Version(versionString);

                if (version < _NonFIPSVersion2_15)
                    status = WarningStates.AirlinkNotSupported;
                else if ((version >= _NonFIPSVersion2_15) && (version < _FIPSVersion2_19))
                    status = WarningStates.AirLinkUpdateNeeded;
            }
            return status;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            InitializeWarning(_WarningState, EarSide.NO_EARS);
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Every event goes back to adapter selection, except Back while a side is
            // reconnecting, which returns to the matching lost-connection state.
            ConnectionStates state = ConnectionStates.SelectCommDevice;

            //If this is called as a result of a FIT lost connection, change the state to return to
            if (connectionStateEvent == ConnectionStateEvents.Back && StateMachine.ReconnectingSide != EarSide.NO_EARS)
            {
                if (StateMachine.IsInExpressFitMode)
                {
                    state = ConnectionStates.LostConnectionExpressFit;
                }
                else
                {
                    state = ConnectionStates.LostConnection;
                }
            }
            return state;
        }
    }
}
