/*
 * Sends numbered events to the device firmware over a channel and polls until the firmware reports
 * them handled. ExecuteEvent writes the event code into a firmware message variable, waits a
 * per-event pause taken from a table filled once from configuration, then polls IsEventDone until
 * the timeout runs out. IsEventDone first requires the boot indicator check in IsBooted and then
 * treats a message variable read back as zero as done. ExecuteEventWithParameter writes a
 * parameter variable before delegating on I2C, or sends a GATT write and awaits a notification on
 * BLE. IsRunning and IsBootedAndRunning build on these by issuing a ClearMessage event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    public class OsEventHandler : BlackboardComponent
    {
        /// <summary>
        /// Codes written to the firmware message variable; the first 24 members are numbered
        /// implicitly from 0 (ClearMessage is 1, PDSWrite is 18, AutoPhoneOff is 23), the rest
        /// carry explicit values.
        /// </summary>
        public enum Events : short
        {
            ContinueChaos,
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
            Reserved1,
            Reserved2,
            PDSWrite,
            NetworkTableWrite,
            LogOff,
            LowBatSample,
            AutoPhoneOn,
            AutoPhoneOff,
            SasMode           = 33,
            UseSpecificSas    = 34,
            MuteMic           = 48,
            MinVolToggle      = 49,
            EnvironmentSync   = 50,
            FitStartApp       = 51,
            FitStopApp        = 52,
            FitGoToPreset     = 53,
            FitSyncEnvironmentID = 54,
            FitSendFittingBlock = 55,
            FitBootHI = 56,
            FitSasStreaming = 57,
            FitBtbStreaming = 58,
            FitProximityPairing = 59,
            FitPersistFittingBlock = 60,
            FittingMode = 61,
            FitLedDemo = 62,
            FitReadFingerPrint = 63,
			FitReadADL = 64,
        }

        private const string VX_BootIndicatorName = "VX_BootIndicator";
        private const string VY_MsgEventName = "VY_MsgEvent";
        private const string OsMsgEventParam = "osMsgEventParam";

        /// <summary>
        /// Maps an event code to the milliseconds to wait before polling starts; it is static, so
        /// every instance shares one table filled by the static constructor.
        /// </summary>
        internal static Dictionary<short, int> PauseBeforePollingDictionary = new Dictionary<short, int>();

        /// <summary>
        /// Each configured string has the form "code;milliseconds", so "18;50" makes PDSWrite wait
        /// 50 ms; a malformed entry or a duplicate code throws into the catch, which stops filling
        /// and keeps the entries already added.
        /// </summary>
        static OsEventHandler()
        {
            try
            {
                string[] pauseBeforePolling = new string[] { }; ;
                var settings = RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6");
                if (settings != null)
                {
                    pauseBeforePolling = settings.Value<string[]>("PauseBeforePolling");
                }

                var entries = pauseBeforePolling.Select(x => x.Split(';'));

                foreach(var entry in entries)
                {
                    PauseBeforePollingDictionary.Add(short.Parse(entry[0]), int.Parse(entry[1]));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Event codes without a configured entry get a 3 ms pause.
        /// </summary>
        private int GetPause(Events eventNumber)
        {
            if (!PauseBeforePollingDictionary.ContainsKey((short)eventNumber))
                return 3;
            else
                return PauseBeforePollingDictionary[(short)eventNumber];
        }

        /// <summary>
        /// Execute an "event" on the device. Your algorithm must be running for this command to succeed...
        /// Note that this function assumes that the VY_MsgParam has already been filled out!
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="eventNumber"></param>
        /// <param name="timeOut"></param>
        [SharedCommand]
        public void ExecuteEvent(Channel channel, Events eventNumber, short timeOut)
        {
            if(channel == null)
                throw new ArgumentNullException("channel", "ExecuteEvent() called with null");

            if (channel.CurrentProtocol == Protocols.Ble)
                throw new NotSupportedException("ExecuteEvent() does not support BLE");

            // The event counts as handled once this variable reads back as zero, so writing the
            // code is what starts the handshake.
            VariableSymbol vyMsgEvent = Blackboard.Firmware.Variables[VY_MsgEventName];
            vyMsgEvent.Value = (short)eventNumber;
            vyMsgEvent.Write(channel);

            // The start time is taken before the pause, so the pause counts against timeOut; with
            // a 50 ms pause and timeOut 1000, about 950 ms of polling remains.
            DateTime t0 = DateTime.Now;
            Thread.Sleep(GetPause(eventNumber));
            TimeSpan tDelta;
            // The do-while checks at least once even when timeOut is 0 or the pause already used
            // the whole window.
            do
            {
                if (IsEventDone(channel))
                    return;
                tDelta = DateTime.Now - t0;
                Thread.Sleep(3);
            } while (tDelta.TotalMilliseconds <= timeOut);

            throw new AlgorithmException(string.Format("Timeout of CCOS event \"{0}\"", eventNumber));
        }

        /// <summary>
        /// Execute an "event" on the device with parameter. Your algorithm must be running for this command to succeed...
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="eventNumber"></param>
        /// <param name="param"></param>
        /// <param name="timeOut"></param>
        [SharedCommand]
        public void ExecuteEventWithParameter(Channel channel, Events eventNumber, short param, short timeOut)
        {
            if(channel == null)
                throw new ArgumentNullException("channel", "ExecuteEventWithParameter() called with null");

            switch(channel.CurrentProtocol)
            {
                case Protocols.I2C:
                    // The parameter is written before ExecuteEvent writes the event code, so it is
                    // in place when the event is raised.
                    VariableSymbol vyParam = Blackboard.Firmware.Variables[OsMsgEventParam];
                    vyParam.Value = param;
                    vyParam.Write(channel);
                    ExecuteEvent(channel, eventNumber, timeOut);
                    break;
                case Protocols.Ble:
                    // The payload is the low byte of the event code, a zero byte, then param in
                    // host byte order; on a little-endian host, PDSWrite with param 5 sends {18,
                    // 0, 5, 0}, and the call waits for a notification carrying the same event
                    // byte.
                    channel.WriteGattAndAwait(
                        BleFitCharacteristics.EventName,
                        new byte[] { (byte)((short)eventNumber), 0 }.Concat(BitConverter.GetBytes(param)).ToArray(),
                        new byte[] { BleFitCharacteristics.FitEventNotificationMainId, (byte)((short)eventNumber), 0, 0 },
                        (int)timeOut);
                    break;
                default:
                    throw new NotSupportedException("Unsupported protocol:" + channel.CurrentProtocol.ToString());
            }
        }

        public bool IsEventDone(Channel channel)
        {
            // A 1 ms boot check runs first; returning false here keeps ExecuteEvent polling rather
            // than reading the message variable.
            if (!IsBooted(channel, 1))
                return false;
            VariableSymbol vyMsgEvent = Blackboard.Firmware.Variables[VY_MsgEventName];
            vyMsgEvent.Read(channel);
            return (short)vyMsgEvent.Value == 0;
        }

        public bool IsBooted(Channel channel, short timeOut)
        {
            VariableSymbol vxBootIndicator = Blackboard.Firmware.Variables[VX_BootIndicatorName];

            DateTime t0 = DateTime.Now;
            TimeSpan tDelta;
            // Reads every 3 ms until timeOut elapses; timeOut 0 still gives exactly one read.
            do
            {
                vxBootIndicator.Read(channel);
                // Only the low 12 bits of the boot indicator are compared, so the upper four bits
                // can hold anything.
                if ((((short)vxBootIndicator.Value) & 0xFFF) == 0x1E2)
                    return true;
                tDelta = DateTime.Now - t0;
                Thread.Sleep(3);
            } while (tDelta.TotalMilliseconds <= timeOut);

            return false;
        }

        public bool IsRunning(Channel channel)
        {
            try
            {
                // Sending Event Clear Message, with known duration 1ms
                // When clear message is done it means that 1) the algorithm is in a polling state and 2) that communicaiton with the DP is establised.
                // if (VY_MsgEvent == 0) then event is handled by algorithm and we know that the algorithm is running....
                ExecuteEventWithParameter(channel, Events.ClearMessage, 0, 1000);
                return true;
            }
            catch (AlgorithmException)
            {
                return false;
            }
        }

        public bool IsBootedAndRunning(Channel channel, short timeOut) // timeOut [ms]
        {
            DateTime t0 = DateTime.Now;
            TimeSpan tDelta;
            // Each round does one boot read and a full ClearMessage event that can take up to 1000
            // ms, so the total time can exceed timeOut.
            do
            {
                if (IsBooted(channel, 0) && IsRunning(channel))
                    return true;
                tDelta = DateTime.Now - t0;
                Thread.Sleep(3);
            } while (tDelta.TotalMilliseconds <= timeOut);

            return false;
        }
    }
}
