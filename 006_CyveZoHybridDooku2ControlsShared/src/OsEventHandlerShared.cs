/*
 * Runs operating-system events on a device and reads service-mode values over a Channel. With
 * direct memory access, an event number is written to the VY_MsgEvent firmware variable, and the
 * variable is polled until it reads zero; each poll first checks the VX_BootIndicator pattern.
 * Without direct memory access, the event and its parameter go as one GATT write that waits for a
 * matching notification. The DFU reads write a DfuCommands code to the HDI command characteristic
 * and block on ExecutionIsDone until a notification handler decodes the reply into static result
 * fields. Every caller shares those statics, the _noOfBytesReturned selector and the wait handles,
 * so the three reads hold MyLocker for the whole subscribe-write-wait-unsubscribe sequence;
 * WriteGattAndAwait waits on ReadRequestDone instead and also writes _byteGattResult.
 */
using System;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    public class OsEventHandlerShared:BlackboardComponent
    {
        private const string BOOT_INDICATOR_NAME = "VX_BootIndicator";
        private const string MESSAGE_EVENT_NAME = "VY_MsgEvent";
        private const string OS_MSG_EVENT_PARAM = "osMsgEventParam";
        /// <summary>
        /// Wait in milliseconds for a DFU read notification, ten seconds.
        /// </summary>
        private const int TIMEOUT = 10000;
        /// <summary>
        /// Numeric reply, filled by GattResultReceived when _noOfBytesReturned is 2 or 4; it is
        /// reset to 0 before each numeric read, so it stays 0 if the selector matches no case.
        /// </summary>
        private static uint _intGattResult;
        /// <summary>
        /// Reply of the version read, built from bytes 4 and 5 of the notification.
        /// </summary>
        private static Version _versionGattResult;
        /// <summary>
        /// Raw reply bytes: the payload after the 4-byte header for the byte read, or the whole
        /// notification for WriteGattAndAwait.
        /// </summary>
        private static byte[] _byteGattResult;

        /// <summary>
        /// Serializes the three ReadGattCharateristicInServiceMode overloads, which share the
        /// result fields, the selector and ExecutionIsDone.
        /// </summary>
        private static readonly object MyLocker = new object();
        /// <summary>
        /// Auto-reset, so one Set releases one waiting read and the event drops back to unsignaled.
        /// </summary>
        private static readonly AutoResetEvent ExecutionIsDone = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset, so WriteGattAndAwait resets it itself before each write.
        /// </summary>
        private static readonly ManualResetEvent ReadRequestDone = new ManualResetEvent(false);
        /// <summary>
        /// Selects how GattResultReceived decodes a reply: 0 builds a Version, 2 a UInt16 and 4 a
        /// UInt32. GattResultReceivedInBytes uses it as the number of payload bytes to keep.
        /// </summary>
        private static short _noOfBytesReturned = 2;



        /// <summary>
        /// Starts an event by writing its number into VY_MsgEvent, then polls IsSharedEventDone
        /// until the variable reads zero. At least one poll runs even with timeOut 0, and a timeout
        /// throws AlgorithmException naming the event. Because timeOut is a short, the longest wait
        /// is 32767 ms.
        /// </summary>
        [SharedCommand]
        public void SharedExecuteEvent(Channel channel, SharedEvents eventNumber, short timeOut)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel", "SharedExecuteEvent() called with null");
            }
            if (!channel.CanUseDirectMemoryAccess)
            {
                throw new BlackboardException("Direct memory access has not been enabled");
            }

            // Writing this variable is what starts the event; after the write, only its completion
            // is polled.
            var msgEvent= Blackboard.Firmware.Variables[MESSAGE_EVENT_NAME];
            msgEvent.Value = (short)eventNumber;
            msgEvent.Write(channel);

            DateTime startTime = DateTime.Now;
            do
            {
                Thread.Sleep(0);    //very little to do yield to ensure we can process BLE
                if (IsSharedEventDone(channel))
                {
                    return; //done
                }
            }
            while ((DateTime.Now - startTime).TotalMilliseconds <= timeOut);
            throw new AlgorithmException(string.Format("Timeout of CCOS event \"{0}\"", eventNumber));
        }

        /// <summary>
        /// With direct memory access granted, the parameter goes to osMsgEventParam before the
        /// event is started, so it is already in place when SharedExecuteEvent writes the event
        /// number. Otherwise the whole request is a single GATT write to the event characteristic.
        /// </summary>
        [SharedCommand]
        public void SharedExecuteEventWithParameter(Channel channel, SharedEvents eventNumber, short param, short timeOut)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel", "SharedExecuteEventWithParameter() called with null");
            }

            if (channel.IsDirectMemoryAccessGranted)
            {
                var variable = Blackboard.Firmware.Variables[OS_MSG_EVENT_PARAM];
                variable.Value = param;
                variable.Write(channel);
                SharedExecuteEvent(channel, eventNumber, timeOut);
            }
            else
            {
                // The payload is the event number's low byte, a zero byte, then the two
                // BitConverter bytes of param in machine byte order. For example, FitGoToPreset
                // (53) with param 2 gives {53, 0, 2, 0} on a little-endian host. Every
                // SharedEvents value is below 256, so dropping the high byte loses nothing.
                var bytes = new byte[] {(byte) (Int16) eventNumber, (byte) 0}
                    .Concat(BitConverter.GetBytes(param)).ToArray();

                // The notification that must come back: the FIT event notification id, the same
                // event number, then two zero bytes.
                var expectedvalue = new byte[]
                {
                    BleFitCharacteristics.FitEventNotificationMainId, (byte) (Int16) eventNumber, 0, 0
                };

                channel.WriteGattAndAwait(BleFitCharacteristics.EventName, bytes,
                    expectedvalue, timeOut);
            }
        }


        /// <summary>
        /// Completion check used by each SharedExecuteEvent poll. It returns false if the boot
        /// pattern isn't seen within 1 ms; otherwise it does one read of VY_MsgEvent and reports
        /// done when the value is zero.
        /// </summary>
        public bool IsSharedEventDone(Channel channel)
        {
            if (!IsBootedShared(channel, 1))
            {
                return false;
            }

            var msgEvent = Blackboard.Firmware.Variables[MESSAGE_EVENT_NAME];
            msgEvent.Read(channel);

            return (Int16)msgEvent.Value == 0;
        }

        /// <summary>
        /// Reads VX_BootIndicator repeatedly until its pattern matches or timeOut ms have passed.
        /// The read comes before the time check, so timeOut 0 still gives one read.
        /// </summary>
        public bool IsBootedShared(Channel channel, Int16 timeOut)
        {
            var variable = Blackboard.Firmware.Variables[BOOT_INDICATOR_NAME];
            DateTime bootTime = DateTime.Now;
            do
            {
                variable.Read(channel);

                // Only bits 0 and 3 to 11 are compared; bits 1 and 2 and everything above bit 11
                // are ignored. So 0x1E0 and 0x1E6 both match, while 0x1E8 does not.
                if (((Int16)variable.Value & 0xFF9) == 0x1E0)
                {
                    return true;
                }

                var spendtime = DateTime.Now - bootTime;
                Thread.Sleep(0);
                if (spendtime.TotalMilliseconds > timeOut)
                {
                    break;
                }
            }
            while (true);

            return false;
        }

        /// <summary>
        /// Treats the device as running when a ClearMessage event completes within 1000 ms. Only a
        /// timeout (AlgorithmException) gives false; other exceptions propagate, such as the
        /// BlackboardException thrown when direct memory access can't be used.
        /// </summary>
        public bool IsRunningShared(Channel channel)
        {
            try
            {
                SharedExecuteEvent(channel, SharedEvents.ClearMessage, 1000);
                return true;
            }
            catch (AlgorithmException)
            {
                return false;
            }
        }

        /// <summary>
        /// Retries until both the boot pattern (one read, timeout 0) and a ClearMessage round trip
        /// succeed, or until timeOut ms are exceeded. The time check runs after each attempt, and
        /// an IsRunningShared attempt can take about a second, so the total can overrun timeOut by
        /// that much.
        /// </summary>
        public bool IsBootedSharedAndRunning(Channel channel, Int16 timeOut)
        {
            DateTime bootTime = DateTime.Now;
            do
            {
                if (IsBootedShared(channel, 0) && IsRunningShared(channel))
                {
                    return true;
                }
                var spendtime = DateTime.Now - bootTime;
                Thread.Sleep(0);
                if (spendtime.TotalMilliseconds > timeOut)
                {
                    break;
                }
            }
            while (true);

            return false;
        }

        #region DFU

        /// <summary>
        /// Numeric read: the reply is decoded as UInt16 or UInt32 depending on noOfBytesReturned (2
        /// or 4) and returned widened to UInt32. The subscription is made before the command is
        /// written, so a reply arriving right after the write reaches the handler. It is removed in
        /// finally on every path.
        /// </summary>
        internal static UInt32 ReadGattCharateristicInServiceMode(Channel channel, Int16 noOfBytesReturned, DfuCommands dfuCommand)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            lock (MyLocker) 
            {
                _noOfBytesReturned = noOfBytesReturned;
                _intGattResult = 0;
                channel.SubscribeNotification(HdiServiceCharacteristics.HdiNotify,GattResultReceived);

                try
                {
                    // The command is sent as the two BitConverter bytes of the Int16 code; for
                    // example, Status (0x04) becomes {0x04, 0x00} on a little-endian host.
                    channel.WriteGatt(HdiServiceCharacteristics.HdiCommand, BitConverter.GetBytes((Int16)dfuCommand));
                    // A timeout is raised as OperationCanceledException and reported by the
                    // catch below.
                    if (!ExecutionIsDone.WaitOne(TIMEOUT))
                    {
                        throw new OperationCanceledException();
                    }
                }
                catch (OperationCanceledException)
                {
                    throw new BlackboardException(String.Format("Timeout for reading Gatt Charateristic {0} over BLE", dfuCommand));
                }
                catch(Exception e)
                {
                    throw new BlackboardException(String.Format("Error reading Gatt Charateristic {0} over BLE, error '{1}'", dfuCommand, e.Message));
                }
                finally 
                {
                    channel.UnsubscribeNotification(HdiServiceCharacteristics.HdiNotify, GattResultReceived);
                }
                                
                return _intGattResult;
            }
        }


        /// <summary>
        /// Version read: selector 0 makes GattResultReceived build the Version from reply bytes 4
        /// and 5 as major and minor, so bytes 3 and 1 give 3.1.
        /// </summary>
        internal static Version ReadGattCharateristicInServiceMode(Channel channel,DfuCommands dfuCommand)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            lock (MyLocker)
            {
                _versionGattResult = null;
                _noOfBytesReturned = 0;
                channel.SubscribeNotification(HdiServiceCharacteristics.HdiNotify, GattResultReceived);

                try
                {
                    channel.WriteGatt(HdiServiceCharacteristics.HdiCommand, BitConverter.GetBytes((Int16)dfuCommand));
                    ExecutionIsDone.WaitOne(TIMEOUT);
                }
                catch (OperationCanceledException)
                {
                    throw new BlackboardException(String.Format("Timeout for reading Gatt Charateristic {0} over BLE", dfuCommand));
                }
                catch (Exception e)
                {
                    throw new BlackboardException(String.Format("Error reading Gatt Charateristic {0} over BLE, error '{1}'", dfuCommand, e.Message));
                }
                finally
                {
                    channel.UnsubscribeNotification(HdiServiceCharacteristics.HdiNotify, GattResultReceived);
                }
                return _versionGattResult;
            }
        }

        /// <summary>
        /// Byte read: returns the first noOfBytesReturned bytes after the 4-byte header, or fewer
        /// if the reply is shorter, since Take stops at the end.
        /// </summary>
        internal static byte[] ReadGattCharateristicInServiceMode(Channel channel, DfuCommands dfuCommand, Int16 noOfBytesReturned)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            lock (MyLocker)
            {
                _byteGattResult = null;
                _noOfBytesReturned = noOfBytesReturned;
                channel.SubscribeNotification(HdiServiceCharacteristics.HdiNotify, GattResultReceivedInBytes);

                try
                {
                    channel.WriteGatt(HdiServiceCharacteristics.HdiCommand, BitConverter.GetBytes((Int16)dfuCommand));
                    ExecutionIsDone.WaitOne(TIMEOUT);
                }
                catch (OperationCanceledException)
                {
                    throw new BlackboardException(String.Format("Timeout for reading Gatt Charateristic {0} over BLE", dfuCommand));
                }
                catch (Exception e)
                {
                    throw new BlackboardException(String.Format("Error reading Gatt Charateristic {0} over BLE, error '{1}'", dfuCommand, e.Message));
                }
                finally
                {
                    channel.UnsubscribeNotification(HdiServiceCharacteristics.HdiNotify, GattResultReceivedInBytes);
                }
                return _byteGattResult;
            }
        }

        /// <summary>
        /// Notification handler for the numeric and version reads. It stores the decoded value in
        /// the static field that matches _noOfBytesReturned, then releases the waiting read. For a
        /// 2-byte read, 0x34 and 0x12 at offsets 4 and 5 decode to 0x1234 (4660) on a little-endian
        /// host.
        /// </summary>
        private static void GattResultReceived(Object sender, BleNotificationEventArgs args)
        {
            var array = args.Value.ToArray();
            if (array.Length < 4)//header is 4 bytes
            {
                throw new BlackboardException(String.Format("Result from reading Gatt Charateristic is less than 4 (length={0}", array.Length));
            }

            switch (_noOfBytesReturned)
            {
                case 0:
                    _versionGattResult = new Version(Convert.ToInt32(array[4]), Convert.ToInt32(array[5]));
                    break;
                case 2:
                    _intGattResult = BitConverter.ToUInt16(array, 4);
                    break;
                case 4:
                    _intGattResult = BitConverter.ToUInt32(array, 4);
                    break;
            }

            ExecutionIsDone.Set();
        }

        private static void GattResultReceivedInBytes(Object sender, BleNotificationEventArgs args)
        {
            var array = args.Value.ToArray();
            if (array.Length < 4)//header is 4 bytes
            {
                throw new BlackboardException(String.Format("Result from reading Gatt Charateristic is less than 4 (length={0}", array.Length));
            }

            // Skip drops the header and Take keeps at most _noOfBytesReturned bytes, so a selector
            // of 0 yields an empty array.
            _byteGattResult = array.Skip(4).Take(_noOfBytesReturned).ToArray();
            ExecutionIsDone.Set();
        }

        /// <summary>
        /// Writes values to one characteristic, waits up to timeOut ms for one notification on
        /// another, and then checks it. The reply must be exactly two bytes longer than
        /// expectedValues, and its bytes from offset 2 on must equal expectedValues. For example,
        /// expected {0x20, 0x00, 0x01, 0x00} needs a 6-byte reply whose bytes 2 to 5 are those
        /// four. A failed check is printed to the console and thrown as BlackboardException;
        /// exceptions from WriteGatt propagate unchanged.
        /// </summary>
        internal static void WriteGattAndAwait(Channel channel, string gattCharacteristic, byte[] values, string notifyCharacteristic, byte[] expectedValues, int timeOut)
        {
            channel.SubscribeNotification(notifyCharacteristic, WriteGattAndAwaitDataReceived);
            // Cleared before the write so that a signal left over from an earlier call isn't taken
            // as this call's reply.
            ReadRequestDone.Reset();

            var error = false;
            var message = "";

            try
            {
                channel.WriteGatt(gattCharacteristic, values);
                if (!ReadRequestDone.WaitOne(timeOut))
                {
                    error = true;
                    message = "Timeout for gatt over BLE";
                }
                else if (_byteGattResult.Length != (expectedValues.Length + 2))
                {
                    error = true;
                    message = "Response bad length " + _byteGattResult.Length + " != " + (expectedValues.Length + 2);
                }
                else
                {
                    for (int b = 0; b < expectedValues.Length; b++)
                    {
                        if (expectedValues[b] != _byteGattResult[b + 2])
                        {
                            error = true;
                            message = "Unexpected result: byte " + b + ": " + _byteGattResult[b + 2] + " != " + expectedValues[b];
                            break;
                        }
                    }
                }
                if (error)
                {
                    Console.WriteLine("Bad result: " + message);
                }
            }
            finally
            {
                channel.UnsubscribeNotification(notifyCharacteristic, WriteGattAndAwaitDataReceived);
            }

            // Thrown only here, after the finally block has removed the subscription.
            if (error)
            {
                throw new BlackboardException(message);
            }
        }
        /// <summary>
        /// Stores the whole notification unchanged, header included; WriteGattAndAwait does the
        /// length check and the offset-2 comparison.
        /// </summary>
        private static void WriteGattAndAwaitDataReceived(object sender, BleNotificationEventArgs args)
        {
            _byteGattResult = args.Value.ToArray();
            ReadRequestDone.Set();
        }
        #endregion

        #region FIELDS
        /// <summary>
        /// Event numbers written to VY_MsgEvent or sent in the GATT event payload. They travel as
        /// raw numbers, so each member keeps its explicit value, and the gaps are simply unassigned
        /// numbers.
        /// </summary>
        public enum SharedEvents : short
        {
            ContinueChaos = 0,
            ClearMessage = 1,
            StartApplication = 2,
            StopApplication = 3,
            LoadCurrentProgram = 4,
            ProgramShift = 5,
            ShortcutPreset = 6,
            GotoPreset = 7,
            DAIConnect = 8,
            DAIDConnect = 9,
            PowerDown = 10,
            VolumeMute = 11,
            VolumeUnmute = 12,
            VolumeUp = 13,
            VolumeDown = 14,
            WriteRtACCR = 15,
            Reserved1 = 16,
            Reserved2 = 17,
            PDSWrite = 18,
            DisableOcclusion = 19,
            ReadAd4Regs = 20,
            LowBatSample = 21,
            AutoPhoneOn = 22,
            AutoPhoneOff = 23,
            EnterIphone = 24,
            RestartPreset = 25,
            MuteMic = 26,
            MinVolToggle = 27,
            //BA3.3
            BTBA2dpActive = 28,
            //Milano 3.13
            BTBHangUp = 31,
            // BA-FIT
            SasMode = 33,
            UseSpecificSas = 34,
            //Steel3.5
            WriteProtectFlashArea = 37,
            // Sleep request from radio SW-10713
            RequestRadioSleep = 38,
            EnvironmentSync = 50,
            FitReadPairingTable = 52,
            FitGoToPreset = 53,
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
            //Internal event, triggers OnSystemPowerOffEvent, PW-2382
            EventRechargePowerOff = 65,
            EventEnterShipMode = 66,
            //STADM control SW-4136
            EventTriggerMiCoilCalibration = 72,
            EventPersistMiCoilCalibration = 73,
            // Moved from runtime/blueapp/BlueApp/include/gst/communication/GstPrim  
            FlashUnlock = 74,
            FlashLock = 75,
            FlashLockPermanent = 76
        }

        /// <summary>
        /// Codes written as a two-byte Int16 to the HDI command characteristic by the service-mode
        /// reads; ServiceModeHandler reads Status and GetDfcValid.
        /// </summary>
        public enum DfuCommands : Int16
        {
            DeviceRestart = 0x03,		//restart the device
            Status = 0x04,				//DFU status
            BatteryLevel = 0x05,        //Battery level
            FwVersion = 0x06,			//DFU version
            BatteryType = 0x07,         //Battery type
            PatchedHdiVersion = 0x08,
            PcbaPartNo = 0x0A,
            DeviceId = 0x0B,            //A string containg a number as ASCII
            DeviceBoot = 0x0C,          //Boot device in service mode or normal mode ASCII
            ReadFlash = 0x0D,			//Read Flash from the DSP
            FlashUnlock = 0x3C,         //Makes the flash area writable		// 60	
            FlashLock = 0x3d,         //Makes the flash area lock until next restart	// 61
            FlashLockPermanent = 0x3e,         // 62
            ReadCloudAesBaseKeyVersion = 0x46, //70
            ReadCloudKeyIndex = 0x47, //71
            ReadHiId = 0x48,
            ReadChallenge = 0x49,  
            GetDfcValid = 0x4a,

        }

        //Define response codes (from DFU)
        public enum DfuStatus : Int16
        {
            /// <summary>
            /// Status codes the device reports during an update. ServiceModeHandler waits for
            /// 0x000E (AllCheckPassed) after the image check, and a status of 0 keeps its poll
            /// waiting.
            /// </summary>
            Ok = 0x0000,                //Everything is as it should be
            RequestNextData = 0x0001,   //OS4K is requesting data
            ForcedDfu = 0x0002,         //the OS4K is trying to start a normal DFU operation
            Invalid4KCert = 0x0003,     //The Certificate for the OS4K has failed a signature check or has expired
            InvalidRadioCert = 0x0004,   //The Certificate for the radio has failed a signature check or has expired
            InvalidCert = 0x0005,        //For any other certificate
            InvalidOsCrc = 0x0006,      //The OS CRC check failed
            InvalidAlgoCrc = 0x0007,    //The algo CRC check failed
            InvalidLewisCrc = 0x0008,   //The lewis CRC check failed
            CertMismatch = 0x0009,      //A certificate is not in line with the existing installation - might be a downgrade attempt
            RadioCertMismatch = 0x000a, //A radio certificate is not in line with the existing installation - might be a downgrade attempt
            RadioVerMismatch = 0x000B,  //The radio firmware does not have an appropriate version
            IllegalVersion = 0x000C,    //Version info is not allowed
            IllegalAddress = 0x000D,
            AllCheckPassed = 0x000E, //Last chunk has been written and any CRC is ok  14
            InvalidGattCrc = 0x000F,   //The CRC for the GATT database is invalid 15
            HwinitDataMissing = 0x0010,//We are trying to update hardware but no initial data is written 16
            InvalidRadioBootloaderCrc = 0x0011,
            InvalidRadioCrc = 0x0012,
            InvalidRadioVectorLow = 0x0013,
            InvalidRadioVectorHigh = 0x0014,
            UpdateImageDecompressErr = 0x0015,
            UpdateImageNvWriteFailure = 0x0016,
            InvalidMiniProductIdCrc = 0x0017,
            InvalidDfu = 0x0018,
            InvalidPubkeys = 0x0019,
            InvalidDfc = 0x001A,
            PanicDuringInit = 0x001B,
            InvalidDspInit2 = 0x001C,
            InvalidCertPayloadData = 0x001D,
            NvReadError = 0x001E,
            InvalidDfuPtr_table = 0x001F,
            WrongPlatform = 0x0020,
            AttemptedWriteLockedFlashArea = 0x0021,
            ForcedServiceModeTdiMissing = 0x0022,
            InvalidFwVsFormFactor = 0x0023
        }
        #endregion
    }
}
