/*
 * Sends numbered events to the firmware and waits for them to finish. ExecuteEvent writes the
 * event number into the message-event variable, then busy-polls until it reads back as
 * ContinueChaos (0) or the timeout in milliseconds runs out. For I2C, ExecuteEventWithParameter
 * first writes the parameter variable and then uses that path; for BLE, it sends one GATT write
 * and awaits a notification. Each completion check first needs the boot indicator to show a
 * running state. IsRunning and IsBootedAndRunning build on these checks, and the extension calls
 * the command by its registered name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;

using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    public class OsEventHandler : BlackboardComponent
    {
        private const string BootIndicatorName = "VX_BootIndicator";
        private const string MessageEventName = "VY_MsgEvent";

        private const string OsMsgEventParam = "osMsgEventParam";

        /// <summary>
        /// The numbers are what the firmware receives. Values count up from 0 until an explicit
        /// assignment, so PDSWrite is 18, MinVolToggle is 27, FitReadPairingTable is 52 and
        /// EventEnterShipMode is 66. Inserting or reordering a member shifts every value after it.
        /// </summary>
        public enum Events : short
        {
            ContinueChaos = 0,
            ClearMessage,
            StartApplication,
            StopApplication,
            LoadCurrentProgram,
            ProgramShift,
            ShortcutPreset,
            GotoPreset,
            DAIConnect,
            DAIDConnect,
            PowerDown,
            VolumeMute,
            VolumeUnmute,
            VolumeUp,
            VolumeDown,
            WriteRtACCR,
            Reserved1, // Old RtACCR event removed in Nanuk 6.0
            Reserved2, // Old RTDVFS event replaced by new debug API event ID 100 (15)
            PDSWrite,
            DisableOcclusion,
            ReadAd4Regs,
            LowBatSample,
            AutoPhoneOn, // Suez
            AutoPhoneOff, // Suez package
            EnterIphone, // hearingHandler
            RestartPreset, // Call restartpreset commando in NanukBlackboard
            MuteMic,
            MinVolToggle,
            BTBA2dpActive = 28,
            BTBHangUp = 31,
            SasMode = 33,
            UseSpecificSas = 34,
            WriteProtectFlashArea = 37, // AC01 old - now obsolete in C3600
            RequestRadioSleep = 38,     // Hack to silence the BT even if we should'nt do so...

            EnvironmentSync = 50,
            FitReadPairingTable = 52,
            FitGoToPreset,
            FitSyncEnvironmentID,
            FitSendFittingBlock,
            FitBootHI,
            FitSasStreaming,
            FitBtbStreaming,
            FitProximityPairing,
            FitPersistFittingBlock,
            FittingMode,
            FitLedDemo,
            FitReadFingerPrint,
            FitReadADL,
            EventRechargePowerOff,      // Event used with rechargeble devices (not in production)
            EventEnterShipMode          // enter shipment mode event
        }

        [SharedCommand]
        public void ExecuteEvent(Channel channel, Events eventNumber, short timeOut)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel", "ExecuteEvent() called with null");
            }

            if (channel.CurrentProtocol == Protocols.Ble)
            {
                throw new NotSupportedException("ExecuteEvent() does not support BLE");
            }

            VariableSymbol messageEvent = Blackboard.Firmware.Variables[MessageEventName];
            messageEvent.Value = (short)eventNumber;

            messageEvent.Write(channel);

            DateTime timeStarted = DateTime.Now;
            TimeSpan timeElapsed;

            // Thread.Sleep(0) only yields, so this is a busy poll. The condition is checked after
            // the body, so at least one check happens even when timeOut is 0 or negative.
            do
            {
                Thread.Sleep(0);

                if (IsEventDone(channel))
                {
                    return;
                }

                timeElapsed = DateTime.Now - timeStarted;
            }
            while (timeElapsed.TotalMilliseconds <= timeOut);

            // AlgorithmException is the type IsRunning catches to report false.
            throw new AlgorithmException(string.Format("Timeout of CCOS event \"{0}\"", eventNumber));
        }

        [SharedCommand]
        public void ExecuteEventWithParameter(Channel channel, Events eventNumber, short param, short timeOut)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel", "ExecuteEventWithParameter() called with null");
            }

            switch (channel.CurrentProtocol)
            {    
                case Protocols.Ble:
                    // BitConverter uses the machine's byte order. On a little-endian host,
                    // PDSWrite (18) with param 0x0102 gives the payload {0x12, 0x00, 0x02, 0x01}.
                    // The event is cast to a byte, and every defined value (at most 66) fits in
                    // one.
                    byte[] paramDataBytes = BitConverter.GetBytes(param);
                    byte[] fitEventValue = new byte[] { (byte)eventNumber, 0 }.Concat(paramDataBytes).ToArray();

                    channel.WriteGattAndAwait(BleFitCharacteristics.EventName, fitEventValue,
                                              new byte[] { BleFitCharacteristics.FitEventNotificationMainId, (byte)eventNumber, 0, 0 },
                                              timeOut);
                    break;
                case Protocols.I2C:
                    // The parameter is written before the event number, so it is already in place
                    // when ExecuteEvent writes the event.
                    VariableSymbol paramVar = Blackboard.Firmware.Variables[OsMsgEventParam];
                    paramVar.Value = param;
                    paramVar.Write(channel);

                    ExecuteEvent(channel, eventNumber, timeOut);
                    break;
                default:
                    throw new NotSupportedException("Unsupported protocol:" + channel.CurrentProtocol);
            }
        }

        public bool IsEventDone(Channel channel)
        {
            // If the boot indicator does not show the running pattern within 1 ms, the event
            // counts as not done without the message variable being read.
            if (!IsBooted(channel, (short)1))
            {
                return false;
            }

            VariableSymbol messageEvent = Blackboard.Firmware.Variables[MessageEventName];
            messageEvent.Read(channel);

            return (short)messageEvent.Value == (short)Events.ContinueChaos;
        }

        public bool IsBooted(Channel channel, short timeOut)
        {
            VariableSymbol bootIndicator = Blackboard.Firmware.Variables[BootIndicatorName];

            DateTime timeStarted = DateTime.Now;
            TimeSpan timeElapsed;

            do
            {
                bootIndicator.Read(channel);

                // Only the low 12 bits are compared. For example, 0xF1E2 & 0xFFF = 0x1E2 returns
                // true, while 0xF1E0 gives 0x1E0 and keeps polling.
                if ((short)((short)bootIndicator.Value & 0xFFF) == 0x1E2)
                {
                    return true;
                }

                timeElapsed = DateTime.Now - timeStarted;

                Thread.Sleep(0);
            }
            while (timeElapsed.TotalMilliseconds <= timeOut);

            return false;
        }

        public bool IsRunning(Channel channel)
        {
            try
            {
                // Uses ClearMessage as a probe: the OS counts as running if the event finishes
                // within 1000 ms. Exceptions other than AlgorithmException still propagate.
                ExecuteEvent(channel, Events.ClearMessage, (short)1000);

                return true;
            }
            catch (AlgorithmException)
            {
                return false;
            }
        }

        public bool IsBootedAndRunning(Channel channel, short timeOut)
        {
            DateTime timeStarted = DateTime.Now;
            TimeSpan timeElapsed;

            do
            {
                // IsBooted with timeout 0 reads once per pass. IsRunning can block for about 1000
                // ms, so the whole call can run past timeOut.
                if (IsBooted(channel, (short)0) && IsRunning(channel))
                {
                    return true;
                }

                timeElapsed = DateTime.Now - timeStarted;

                Thread.Sleep(0);
            }
            while (timeElapsed.TotalMilliseconds <= timeOut);

            return false;
        }
    }

    internal static class OsEventHandlerExt
    {
        internal static void ExecuteEventWithParameter(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, OsEventHandler.Events events, short value, short timeOut)
        {
            // Looks up the shared command by its string key and passes the event as a short, the
            // enum's underlying type.
            blackboardCommand["OsEventHandler.ExecuteEventWithParameter"].Invoke(channel, (short)events, value, timeOut);
        }
    }
}
