using NLog;
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// Basic class for invoking OperatingSystem basic event commands
    /// on a fitting channel.
    /// </summary>
    public class OsEventHandler : BlackboardComponent
    {

        #region Logger
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.OsEventHandler");
        #endregion


        /// <summary>
        /// Default value used when disconnecting during command execution
        /// </summary>
        private const short DefaultDisconnectWaitTimeMs = 2000;

        /// <summary>
        /// The name of the boot indicator variable
        /// </summary>
        private const string BootIndicatorName = "VX_BootIndicator";

        /// <summary>
        /// The name of the OS event name variable
        /// </summary>
        private const string MessageEventName = "VY_MsgEvent";

        /// <summary>
        /// The name of the OS event name  Parameter
        /// </summary>
        private const string OsMsgEventParam = "osMsgEventParam";

        /// <summary>
        /// OS event message variable
        /// </summary>
        public enum Events : short
        {
            /// <summary>
            /// This event is send by the DSP task in function Sys_Continue
            /// to all other tasks in system to say "the DSP task continues to
            /// be chaotic". The eventual results of this performed only within
            /// the specific dynamic code packages.
            /// </summary>
            ContinueChaos = 0,

            /// <summary>
            /// This event is send by the DSP task in function Sys_DoNothing
            /// and Sys_Suspend to all dynamic code packages. It is mainly
            /// dynamic code packages that will perform their command controlled
            /// chaos actions.
            /// The DSP task shall always stay in chaos while any dynamic code
            /// packages read this message.
            /// </summary>
            ClearMessage = 1,

            /// <summary>
            /// Event to the DSP task to start running CCOS and the dynamic 
            /// code packages.
            /// </summary>
            StartApplication = 2,

            /// <summary>
            /// Event to the DSP task to stop running CCOS and the dynamic 
            /// code packages. The DSP task can after this event only be
            /// unlocked from chaos by using DOI.
            /// </summary>
            StopApplication = 3,

            /// <summary>
            /// Event to the DSP task to load and init the current program.
            /// </summary>
            LoadCurrentProgram = 4,

            /// <summary>
            /// Event to the DSP task to shift between the two program slots.
            /// </summary>
            ProgramShift = 5,

            /// <summary>
            /// Event to the DSP task to activate a preset inside the current
            /// program. The preset number is specified in VY_ShortcutPreset.
            /// </summary>
            ShortcutPreset = 6,

            /// <summary>
            /// Event to the DSP task to activate a preset inside the current
            /// program. The preset number is specified in VY_GotoPreset.
            /// </summary>
            GotoPreset = 7,

            /// <summary>
            /// The event is send as a broadcast event by the DSP task telling
            /// other tasks that the DAI connection has been detected and
            /// is going to be configured.
            /// </summary>
            DAIConnect = 8,

            /// <summary>
            /// The event is send as broadcast event by the DSP task telling
            /// other tasks that the DAI connection has been detached and is
            /// going to be inactivated.
            /// </summary>
            DAIDConnect = 9,



            /// <summary>
            /// Event to the DSP task to power off all power regulators and
            /// lock the DSP task chaotic.
            /// </summary>
            PowerDown = 10,


            /// <summary>
            /// Event to the DSP task to mute the output.
            /// </summary>
            VolumeMute = 11,

            /// <summary>
            /// Event to the DSP task to unmute the output.
            /// </summary>
            VolumeUnmute = 12,

            /// <summary>
            /// Event to the DSP task to volume up the output.
            /// </summary>
            VolumeUp = 13,

            /// <summary>
            /// Event to the DSP task to volume down the output.
            /// </summary>
            VolumeDown = 14,

            /// <summary>
            /// Event to the DSP task to write RTACCR.
            /// </summary>
            WriteRtACCR = 15,

            /// <summary>
            /// Event to the DSP task to won't be used by Cyvezo Product.
            /// </summary> 
            Reserved1 = 16,

            /// <summary>
            /// Event to the DSP task to won't be used by Cyvezo Product.
            /// </summary> 
            Reserved2 = 17,

            /// <summary>
            /// Event to the DSP task that the PDS has been updated and should
            /// be written to NVRAM.
            /// </summary> 
            PDSWrite = 18,

            /// <summary>
            /// Event to the DSP task to disable occlusion.
            /// </summary> 
            DisableOcclusion = 19,

            /// <summary>
            /// Event to for debugging the AD4
            /// </summary> 
            ReadAd4Regs = 20,

            /// <summary>
            /// Event to trigger low battery sampling
            /// </summary>
            LowBatSample = 21,

            /// <summary>
            /// Event to trigger AutoPhone On
            /// </summary>
            AutoPhoneOn = 22,

            /// <summary>
            /// Event to trigger AutoPhone Off
            /// </summary>
            AutoPhoneOff = 23,

            /// <summary>
            /// Event to enter Iphone Microphone switch mode
            /// Also needs to set the param 1 for selecting Mic pair 
            /// </summary>
            EnterIphone = 24,

            /// <summary>
            /// Event to restart programs
            /// </summary>
            RestartPreset = 25,
            
            /// <summary>
            /// Event to mute microphone input
            /// </summary>
            MuteMic = 26,
            
            /// <summary>
            /// Event to enable7disable the minimum vol preset
            /// </summary>
            MinVolToggle = 27,

            /// <summary>
            /// Event to set BTB streaming active
            /// </summary>
            BTBA2dpActive = 28,

            /// <summary>
            /// Event to hang up bluetooth phone call
            /// </summary>
            BTBHangUp = 31,

            /// <summary>
            /// Event to set start and stop SAS mode
            /// </summary>
            SasMode = 33,

            /// <summary>
            /// Event to use a specific SAS for streaming
            /// </summary>
            UseSpecificSas = 34,
            
            /// <summary>
            /// Event to write protect fitting area in flash
            /// </summary>
            WriteProtectFlashArea = 37,

            /// <summary>
            /// Event to request deep sleep in radio
            /// </summary>
            RequestRadioSleep = 38,

            /// <summary>
            /// Event for ACLIC to close Active Vent
            /// </summary>
            ActiveVentClose = 41,

            /// <summary>
            /// Event for ACLIC to open Active Vent
            /// </summary>
            ActiveVentOpen = 42,

            /// <summary>
            /// The event is sent to flash all supplementary environments
            /// </summary>
            EnvironmentSync = 50,

            /// <summary>
            /// The event is sent to retrieve pairing table content
            /// </summary>
            FitReadPairingTable = 52,

            /// <summary>
            /// Event that signals device to go to preset
            /// </summary>
            FitGoToPreset = 53,

            /// <summary>
            /// Event that writes the fitting environment ID
            /// </summary>
            FitSyncEnvironmentID = 54,

            /// <summary>
            /// Send Fitting block to device for temporary use.
            /// </summary>
            FitSendFittingBlock = 55,

            /// <summary>
            /// Event that tells the device to boot as HI
            /// </summary>
            FitBootHI = 56,

            /// <summary>
            /// Event that forces audio to wirelessly stream
            /// </summary>
            FitSasStreaming = 57,

            /// <summary>
            /// Event that forces audio to stream from BTB
            /// </summary>
            FitBtbStreaming = 58,

            /// <summary>
            /// Event that tells device to start or stop proximity pairing
            /// </summary>
            FitProximityPairing = 59,

            /// <summary>
            /// Event that forces fitting block to be persisted.
            /// </summary>
            FitPersistFittingBlock = 60,

            /// <summary>
            /// Event that tells the device that entering or leaving fitting mode
            /// </summary>
            FittingMode = 61,
            
            /// <summary>
            /// Event that tells the device that entering or leaving LED fitting mode
            /// </summary>
            FitLedDemo = 62,

            /// <summary>
            /// Event that tells device to read finger print
            /// </summary>
            FitReadFingerPrint = 63,

            FitReadADL = 64,

            EventRechargePowerOff = 65,
            EventEnterShipMode = 66,
            EventEnterFlightMode = 68,

            EventTriggerMiCoilCalibration = 72,
            EventPersistMiCoilCalibration = 73,

            VoiceCommandActivation = 77,

            RadioTestTempEnableDisable = 82
        }

        #region Command execution

        /// <summary>
        /// Executes a simple CCOS Message Event.
        /// </summary>
        /// <param name="channel">Fitting channel</param>
        /// <param name="eventNumber">Event to execute</param>
        /// <param name="timeOut">Max time to wait for event to complete (in milliseconds)</param>
        /// <remarks>
        /// This is a blocking operation, as the method will not return until
        /// the event call has been acknowledged, or a timeout has occured.
        /// If <see cref="Channel.CanUseDirectMemoryAccess"/> is <paramref name="true"/>,
        /// the update of the message event variable will use a DMA write.
        /// </remarks>
        [SharedCommand]
        public void ExecuteEvent(Channel channel, Events eventNumber, short timeOut)
        {
            // Null is rejected before any firmware variable is touched, so no partial write can
            // happen.
            if (channel == null)
            {
                throw new ArgumentNullException("channel",
                    "ExecuteEvent() called with null");
            }

            // Without direct memory access the event variable cannot be written or polled, so the
            // call fails before writing anything.
            if (!channel.CanUseDirectMemoryAccess)
            {
                throw new BlackboardException(
                    "Direct memory access has not been enabled");
            }

            // Write variable
            VariableSymbol msgEvent = Blackboard.Firmware.Variables[MessageEventName];
            msgEvent.Value = (short)eventNumber;
            msgEvent.Write(channel);

            // The timeout is measured in wall-clock time from after the write, so a slow first
            // IsEventDone read still counts against it; a timeOut of zero or less fails on the
            // first loop that is not already done.
            var startTime = DateTime.Now;

            while (true)
            {
                // Sleep(0) only yields to other ready threads, so this loop polls the device as
                // fast as the channel allows rather than at a fixed interval.
                Thread.Sleep(0);

                // Completion means the device has cleared the message event variable back to zero;
                // IsEventDone also reports false while the boot indicator is not set.
                if (IsEventDone(channel))
                {
                    break;
                }

                var time = DateTime.Now - startTime;
                if (time.TotalMilliseconds > timeOut)
                {
                    // Timeout
                    throw new AlgorithmException(
                        string.Format("Timeout of CCOS event \"{0}\"", eventNumber));
                }
            }
        }

        /// <summary>
        /// Executes a CCOS Message event which requires a parameter
        /// </summary>
        /// <param name="channel">Fitting channel</param>
        /// <param name="eventNumber">Event to execute</param>
        /// <param name="param">Event parameter</param>
        /// <param name="timeOut">Max time to wait for event to complete</param>
        /// <remarks>
        /// This is a blocking operation, as the method will not return until
        /// the event call has been acknowledged, or a timeout has occured.
        /// If <see cref="Channel.CanUseDirectMemoryAccess"/> is <paramref name="true"/>,
        /// the update of the message event variable will use a DMA write.
        /// </remarks>
        [SharedCommand]
        public void ExecuteEventWithParameter(Channel channel, Events eventNumber, short param, short timeOut)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // LoLA and Serial always use the variable path; TALDERIO uses it only once DMA is
            // granted, otherwise it falls back to GATT writes below.
            if (CanUseOSEventVariable(channel))
            {
                // Write parameter to osMsgEventParam
                VariableSymbol osEventParam = Blackboard.Firmware.Variables[OsMsgEventParam];
                // The parameter must be written before the event number, because writing the event
                // variable is what starts the event on the device.
                osEventParam.Value = param;
                osEventParam.Write(channel);

                // Determine if we're going to disconnect inside the event execution period..
                // Then we have to listen for a network disconnect and the DAI architectures 
                // behind the scenes will reconnect later and send us another Disconnect
                if (eventNumber.CommandWillDisconnect() && channel.CurrentProtocol == Protocols.Talderio)
                {
                    // Wait for the expected disconnect/reconnect
                    // For TALDERIO, the last class bits serve as a trigger
                    // When writing the class and command, this is the part of the message ID that is treated as a trigger.
                    ExecuteEventWithDisconnect(channel, eventNumber, timeOut);
                }
                else
                {
                    // Execute the Event normally
                    ExecuteEvent(channel, eventNumber, timeOut);
                }
            }
            else if (channel.CurrentProtocol == Protocols.Talderio)
            {
                // Events listed in CommandWillDisconnect drop the BLE link, so no GATT
                // acknowledgement can be awaited for them.
                if (eventNumber.CommandWillDisconnect())
                {
                    // The parameter is sent inline with the event here, not through
                    // osMsgEventParam.
                    HandleCommandWithDisconnect(channel, eventNumber, param, timeOut);
                }
                else
                {
                    // "Regular" event

                    // Second byte of class/command must be nonzero for the event handler to receive the event.
                    channel.WriteGattAndAwait(
                        BleFitCharacteristics.EventName,
                        new byte[] { (byte)(short)eventNumber, 0x00 }
                            .Concat(BitConverter.GetBytes(param))
                            .ToArray(),
                         
                        // For whatever reason it seems that the class/cmd mask only contains the
                        // first byte of the class ID and command ID, i.e. main ID and sub ID.
                        new byte[] { BleFitCharacteristics.FitEventNotificationMainId, (byte)(short)eventNumber, 0x00, 0x00 },
                        timeOut);
                }
            }
            else
            {
                // Any protocol other than LoLA, Serial or TALDERIO ends up here, as does a non-DMA
                // channel on an unknown protocol.
                throw new NotSupportedException(
                    string.Format("Unsupported protocol: {0}", channel.CurrentProtocol));
            }
        }

        /// <summary>
        /// Waits for the disconnect triggered by a command
        /// </summary>
        private sealed class CommandDisconnectWaiter
        {
            /// <summary>
            /// Created per call and disposed in the caller's finally; SafeSet is used so a late
            /// connection-lost callback after disposal does not throw.
            /// </summary>
            public ManualResetEvent disconnectWaitEvent;
            
            internal void OnConnectionLost(object sender, FittingNetworkNodeConnectionLostEventArgs e)
            {
                EventWaitHandleExtensions.SafeSet(disconnectWaitEvent);
            }
        }

        /// <summary>
        /// Execute command that triggers a disconnect, and wait for reconnect
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="eventNumber">Command ID</param>
        /// <param name="param">Parameter</param>
        /// <param name="timeOut">Event time out</param>
        private static void HandleCommandWithDisconnect(Channel channel,
                                                        Events eventNumber, 
                                                        short param,
                                                        short timeOut)
        {
            // A fresh waiter per call keeps concurrent callers from sharing one wait handle.
            var waiter = new CommandDisconnectWaiter();
            var bleDevice = channel.Device as Ratatosk.Communication.IBluetoothLowEnergyDevice;

            if (bleDevice == null)
            {
                throw new NotSupportedException(
                    "Communication Device does not support Bluetooth Low-Energy interface");
            }

            // Wait for "Disconnect" event
            waiter.disconnectWaitEvent = new ManualResetEvent(false);

            try
            {
                // The handler is subscribed before the write so a disconnect that happens
                // immediately after sending is not missed.
                bleDevice.OnConnectionLost += waiter.OnConnectionLost;

                // Write without response, since the device may drop the link before it could
                // reply. The payload is event byte, zero byte, then the parameter in host byte
                // order, e.g. GotoPreset 7 with param 2 gives 07 00 02 00 on little-endian hosts.
                channel.WriteGattWithoutResponse(BleFitCharacteristics.EventName, new byte[] { (byte)(short)eventNumber, 0x00 }
                        .Concat(BitConverter.GetBytes(param))
                        .ToArray());
                

                // Assure minimum time
                short eventTimeout = Math.Max(DefaultDisconnectWaitTimeMs, timeOut);

                // Wait for Disconnect
                if (!waiter.disconnectWaitEvent.WaitOne(eventTimeout))
                {
                    // Timed out
                    Logger.Error(string.Format("ExecuteEventWithParameter: Timed out waiting for Disconnect event after executing command: {0} ({1} ms)",
                                eventNumber, eventTimeout));
                    
                    // Only a missing disconnect is an error here; reconnecting is left to the
                    // communication layer.
                    throw new TimeoutException(
                        string.Format("Timed out waiting for Disconnect event after executing command: {0} ({1} ms)",
                                eventNumber, eventTimeout));
                }
            }
            finally
            {
                // Dispose of wait object
                bleDevice.OnConnectionLost -= waiter.OnConnectionLost;
                // The handler is removed before disposal, and the field is nulled so a stray
                // callback passes null to SafeSet.
                waiter.disconnectWaitEvent.Dispose();
                waiter.disconnectWaitEvent = null;
            }
        }
        #endregion

        #region Event generated from disconnect

        /// <summary>
        /// Waits for the disconnect triggered by an OS event
        /// </summary>
        private sealed class EventDisconnectWaiter
        {
            public ManualResetEvent disconnectWaitEvent;

            internal void OnConnectionLost(object sender, FittingNetworkNodeConnectionLostEventArgs e)
            {
                EventWaitHandleExtensions.SafeSet(disconnectWaitEvent);
            }
        }


        /// <summary>
        /// Execute command that triggers a disconnect, and wait for reconnect
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="eventNumber">Command ID</param>
        /// <param name="timeOut">Event time out</param>
        private void ExecuteEventWithDisconnect(Channel channel, Events eventNumber, short timeOut)
        {
            // Same pattern as HandleCommandWithDisconnect, but the event is triggered through the
            // firmware variable instead of a GATT write.
            var waiter = new EventDisconnectWaiter();

            var bleDevice = channel.Device as Ratatosk.Communication.IBluetoothLowEnergyDevice;

            if (bleDevice == null)
            {
                throw new NotSupportedException(
                    "Communication Device does not support Bluetooth Low-Energy interface");
            }

            // Wait for "Disconnect" event
            waiter.disconnectWaitEvent = new ManualResetEvent(false);

            try
            {
                // Subscribing before the write ensures an early disconnect still signals the wait.
                bleDevice.OnConnectionLost += waiter.OnConnectionLost;

                VariableSymbol msgEvent = Blackboard.Firmware.Variables[MessageEventName];
                msgEvent.Value = (short)eventNumber;

                try
                {
                    // The device may drop the link before acknowledging the write, so a LoLA
                    // timeout here is expected and swallowed; other exceptions still propagate.
                    msgEvent.Write(channel);
                }
                catch (LolaTimeoutException ex)
                {
                    // We're expecting a disconnect
                    Logger.Trace("Expected LoLA timeout writing event variable: " + ex.Message);
                }

                // Assure minimum time
                short eventTimeout = Math.Max(DefaultDisconnectWaitTimeMs, timeOut);

                // Wait for Disconnect
                if (!waiter.disconnectWaitEvent.WaitOne(eventTimeout))
                {
                    // Timed out
                    Logger.Error(string.Format("ExecuteEventWithDisconnect: Timed out waiting for Disconnect event after executing event: {0} ({1} ms)",
                                eventNumber, eventTimeout));
                    
                    // Timeout is at least DefaultDisconnectWaitTimeMs, e.g. timeOut 500 still
                    // waits 2000 ms.
                    throw new TimeoutException(
                        string.Format("Timed out waiting for Disconnect event after executing event: {0} ({1} ms)",
                                      eventNumber, eventTimeout));
                }
            }
            finally
            {
                // Dispose of wait object
                bleDevice.OnConnectionLost -= waiter.OnConnectionLost;
                waiter.disconnectWaitEvent.Dispose();
                waiter.disconnectWaitEvent = null;
            }
        }

        #endregion

        #region Polling for completion
        /// <summary>
        /// Polls to check if the most recently executed event has been handled
        /// </summary>
        /// <param name="channel">The communication channel</param>
        public bool IsEventDone(Channel channel)
        {
            // The event variable is only meaningful once the OS has booted; this check gets a 1 ms
            // window.
            if (!IsBooted(channel, 1))
            {
                return false;
            }

            VariableSymbol msgEvent = Blackboard.Firmware.Variables[MessageEventName];
            msgEvent.Read(channel);
            return (short)msgEvent.Value == 0;
        }

        /// <summary>
        /// Polls to check of DSPOS has booted
        /// </summary>
        /// <param name="channel">The communication channel</param>
        /// <param name="timeOut">Max time to wait for boot completion</param>
        /// <returns>Returns true if c-code is loded</returns>
        public bool IsBooted(Channel channel, short timeOut)
        {
            VariableSymbol msgEvent = Blackboard.Firmware.Variables[BootIndicatorName];
            var then = DateTime.Now;

            while (true)
            {
                msgEvent.Read(channel);
                // Only the low 12 bits are compared, so the upper four bits of the boot indicator
                // may hold anything.
                if (((short)msgEvent.Value & 0x0FFF) == 0x1E2)
                {
                    return true;
                }
                var now = System.DateTime.Now;
                TimeSpan timeDiff = now - then;

                // The deadline is checked after a read, so even a timeOut of zero performs one
                // read before returning false.
                Thread.Sleep(0);

                if (timeDiff.TotalMilliseconds > timeOut)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Checks if DSPOS has left the chaos state
        /// </summary>
        /// <param name="channel">The communication channel</param>
        /// <returns>Return true if DSPOS is running</returns>
        /// <remarks>
        /// A more correct term would be "IsNotChaotic” 
        /// </remarks>
        public bool IsRunning(Channel channel)
        {
            try
            {
                // A ClearMessage round trip within 1000 ms is used as proof the OS is processing
                // events; only a timeout maps to false, other exceptions propagate.
                this.ExecuteEvent(channel, Events.ClearMessage, 1000);
                return true;
            }
            catch (AlgorithmException)
            {
                return false;
            }
        }

        /// <summary>
        /// Polls until both IsRunning and IsBooted return true
        /// </summary>
        /// <param name="channel">The communication channel</param>
        /// <param name="timeOut">Max time to wait for both booted and running</param>
        /// <returns>True if DSPOS is running</returns>
        public bool IsBootedAndRunning(Channel channel, short timeOut)
        {
            var then = System.DateTime.Now;

            while (true)
            {
                // Zero timeout gives a single boot-indicator read per loop; IsRunning is skipped
                // until boot is seen.
                var boot = IsBooted(channel, 0);
                var running = boot && IsRunning(channel);

                if (boot && running)
                {
                    return true;
                }

                var now = DateTime.Now;
                TimeSpan timeDiff = now - then;

                Thread.Sleep(0);

                if (timeDiff.TotalMilliseconds > timeOut)
                {
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Checks if the channel supports OS Event Variable-based communication
        /// </summary>
        /// <param name="channel"></param>
        /// <returns>Returns true for LoLA and Serial, and for TALDERIO if DMA can be used.</returns>
        private static bool CanUseOSEventVariable(Channel channel)
        {
            // The variable path is allowed for LoLA and Serial without a DMA check, but
            // ExecuteEvent still requires CanUseDirectMemoryAccess.
            if (channel.CurrentProtocol == Protocols.Lola)
            {
                return true;
            }

            if (channel.CurrentProtocol == Protocols.Serial)
            {
                return true;
            }

            if (channel.CurrentProtocol == Protocols.Talderio
                && channel.IsDirectMemoryAccessGranted)
            {
                return true;
            }

            return false;
        }
    }
}
