/*
 * Wraps a NoahLink I2C COM driver so that every driver call runs on one dedicated background
 * thread, while callers see ordinary blocking methods. Each public operation takes _deviceLock and
 * stores a DeviceTask in _deviceTask. TransferTaskToNoahlinkThread then wakes the worker through
 * _go and _locker, and blocks on _done and _locker2 until the worker has run the task. ThreadProc
 * dispatches on the task type to the Unsafe* methods that touch the COM objects; an exception
 * there is stored on the task and rethrown on the caller's thread. Opening logs in both sides and
 * configures their I2C lines; a not-logged-in COM error during a transfer closes and reopens the
 * link before a CommunicationException is thrown. Driver events are forwarded to this class's
 * public events, and handler exceptions are swallowed.
 */
using HI_I2C2Lib;
using NOAHlinkDRVLib;
using Polly;
using Polly.Retry;
using CyveZo.Ratatosk.Communication.Noahlink.Service.Commands;
using CyveZo.Ratatosk.Communication.ServiceContracts.DeviceTask;
using CyveZo.XPlatform.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;

namespace CyveZo.Ratatosk.Communication.Noahlink.Service
{
    using Properties = CyveZo.Ratatosk.Communication.Properties.Resources;

    internal sealed class NoahLinkDriver : IDisposable
    {
        private const string DeviceName = "NoahLink";
        private const int FirmwareBufferSize = 2944;

        /// <summary>
        /// Bugfix for USB bus hang when noahlink goes busy asynchronously outside WoanTalk seance.
        /// Max timeout values (already used for MPEG+LWG) do not hang USB bus.
        /// </summary>
        private const int TransmitTimeout = 16777215;
        /// <summary>
        /// Like TransmitTimeout, this value is passed to every SetI2CTiming call, both in side
        /// initialization and on speed changes.
        /// </summary>
        private const int ReceiveTimeout = 16777215;
        private const int InitialTimeout = 16777215;

        private const string NoahLinkBatchFail = "NoahLink failed to execute a batch of commands.";

        /// <summary>
        /// Compared against COMException.ErrorCode. On a match in the batch, receive or send paths,
        /// the link is closed and reopened on the worker thread before the failure is rethrown.
        /// </summary>
        private const int LoginObjectNotLoggedIn = -2147215355;

        /// <summary>
        /// Set only by Dispose under _deviceLock. Once true, the public operations throw through
        /// Validator.ValidateNotDisposed.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Created lazily by UnsafeOpen on the worker thread. Indexing by Side gives the per-side
        /// object used for I2C calls, and .general gives login, logout and events.
        /// </summary>
        private _I2C2Class _noahLink;
        /// <summary>
        /// Handshake flag: the caller sets it under _locker to wake ThreadProc, and the worker
        /// clears it after running a task.
        /// </summary>
        private bool _go;
        /// <summary>
        /// Handshake flag: the worker sets it under _locker2 when a task is finished, and
        /// TransferTaskToNoahlinkThread waits for it.
        /// </summary>
        private bool _done;
        /// <summary>
        /// Handle passed to every per-side driver call. It is set to 1 once both logins succeed.
        /// </summary>
        private Byte _noahLinkId;
        /// <summary>
        /// The "open" state checked by Open, Close and ValidateOpen. UnsafeOpen sets it and
        /// UnsafeClose clears it, both on the worker thread.
        /// </summary>
        private bool _noahLinkIdValid;
        private Thread _noahlinkThread;
        /// <summary>
        /// The single request in flight. A caller writes it under _deviceLock, the worker reads it,
        /// and any failure travels back through its Exception property.
        /// </summary>
        private DeviceTask _deviceTask;
        private readonly ILogger _logger;

        public event EventHandler<NoahLinkSysErrorEventArgs> SysErrorEvent;
        public event EventHandler<NoahLinkPowerOffErrorEventArgs> PowerOffEvent;
        public event EventHandler<NoahLinkChannelErrorEventArgs> ChannelErrorEvent;
        public event EventHandler<NoahLinkBatteryStatusErrorEventArgs> BatteryStatusEvent;

        public string DevicePath { get; }
        public int Instance { get; }

        /// <summary>
        /// Timing bytes passed to SetI2CTiming for each speed. The low-speed value is also used
        /// when a side is initialized. Both can be overridden from settings in the constructor.
        /// </summary>
        private readonly byte _timingCoyoteLowSpeed = 40;
        private readonly byte _timingCoyoteHighSpeed = 30;

        /// <summary>
        /// _deviceLock serializes whole operations, so only one task is in flight. _locker guards
        /// _go for the worker's wait, and _locker2 guards _done for the caller's wait.
        /// </summary>
        private readonly object _deviceLock = new();
        private readonly object _locker = new();
        private readonly object _locker2 = new();

        /// <summary>
        /// Only records the path and instance and reads the timing settings. No thread is started
        /// and nothing is opened until Open.
        /// </summary>
        public NoahLinkDriver(string devicePath, int instance, ILogger logger)
        {
            _logger = logger;

            _logger.Info($"{nameof(NoahLinkDriver)} created: path:{devicePath}, instance:{instance}");

            _noahLink = null;
            DevicePath = devicePath;
            Instance = instance;

            RatatoskSettings settings =
                RatatoskConfiguration.TryGetSettings(
                    "CyveZo.Ratatosk.Communication.Noahlink.Contracts");

            // Without a settings section, the default timing bytes (40 low, 30 high) stay in
            // effect.
            if (settings is null)
            {
                return;
            }

            // The high-speed value is read first. If only the low-speed read throws, the new high
            // value is kept and the low value stays at 40.
            try
            {
                _timingCoyoteHighSpeed = settings.Value<byte>("NoahLinkHighSpeed");
                _timingCoyoteLowSpeed = settings.Value<byte>("NoahLinkLowSpeed");
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs UnsafeOpen on the worker thread, starting that thread if needed. A failure is
        /// logged and the worker is stopped, but nothing is rethrown. A failed open therefore shows
        /// up only as CommunicationDeviceNotOpenException on the next operation.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Open()
        {
            _logger.Debug("NoahLink: Open");

            // This early exit reads the open flag without taking _deviceLock.
            if (_noahLinkIdValid)
            {
                _logger.Debug("NoahLink: Open: NoahLink already open");
                return;
            }

            lock (_deviceLock)
            {
                Validator.ValidateNotDisposed(_disposed);

                _deviceTask = new OpenDeviceTask();

                try
                {
                    TransferTaskToNoahlinkThread();
                    _disposed = false;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Exception in Open " + ex.WalkInner());
                    // Sends the kill task. The worker's final UnsafeClose returns at once if login
                    // never completed.
                    KillThread();
                }
            }
        }

        /// <summary>
        /// Runs UnsafeClose on the worker thread. The finally block stops the worker even when
        /// closing throws, and the exception still reaches the caller after that. Returns early
        /// when the link is not open.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Close()
        {
            _logger.Debug("NoahLink: Close");

            if (!_noahLinkIdValid)
            {
                _logger.Debug("NoahLink: Close: NoahLink already closed");
                return;
            }

            lock (_deviceLock)
            {
                Validator.ValidateNotDisposed(_disposed);

                try
                {
                    _deviceTask = new CloseDeviceTask();
                    TransferTaskToNoahlinkThread();
                }
                finally
                {
                    KillThread();
                }
            }
        }

        /// <summary>
        /// Retries only COMException: three retries 500 ms apart, so up to four attempts and about
        /// 1.5 s of waiting. Other exception types pass through at once, and the last COMException
        /// propagates after the final retry.
        /// </summary>
        private RetryPolicy CreateRetryPolicy() =>
            Policy.Handle<COMException>().WaitAndRetry(3, _ => TimeSpan.FromMilliseconds(500), (ex, _) =>
            {
                _logger.Warn(ex, "Failed to login, retrying... Exception in UnsafeOpen " + ex.WalkInner());
            });

        /// <summary>
        /// Forwards a driver system error as SysErrorEvent. Exceptions from subscribers are
        /// swallowed so they never return into the driver's callback.
        /// </summary>
        private void OnSysError(NOAHlinkEvents noaHlinkEvent, int location, string eventString)
        {
            _logger.Debug($"{DeviceName}: general_OnSysError: {noaHlinkEvent}, {location}, {eventString}");
            try
            {
                SysErrorEvent?.Invoke(this, new NoahLinkSysErrorEventArgs(noaHlinkEvent.ToString(), location, eventString));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The link is closed and the worker thread stopped before PowerOffEvent is raised.
        /// Subscriber exceptions are swallowed.
        /// </summary>
        private void OnPowerOff(PowerOffSource source)
        {
            _logger.Debug($"{DeviceName}: general_OnPowerOff: {source}");
            Close();
            try
            {
                PowerOffEvent?.Invoke(this, new NoahLinkPowerOffErrorEventArgs(source.ToString()));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Forwards a channel error with its HRESULT and text as ChannelErrorEvent. Subscriber
        /// exceptions are swallowed.
        /// </summary>
        private void OnChannelError(int hr, string message)
        {
            _logger.Debug($"{DeviceName}: general_OnChannelError: {hr}, {message}");
            try
            {
                ChannelErrorEvent?.Invoke(this, new NoahLinkChannelErrorEventArgs(hr, message));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Forwards the driver's battery notification fields unchanged as BatteryStatusEvent.
        /// Subscriber exceptions are swallowed.
        /// </summary>
        private void OnBatteryStatus(int batteryLow, int reminderMinutes, int showMessageBox, string message)
        {
            _logger.Debug($"{DeviceName}: general_OnBatteryStatus: {batteryLow}, {reminderMinutes}, {showMessageBox}, {message}");
            try
            {
                BatteryStatusEvent?.Invoke(this,
                    new NoahLinkBatteryStatusErrorEventArgs(batteryLow, reminderMinutes, showMessageBox, message));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs the same Dispose path as an explicit call. A second call returns at once because
        /// _disposed is already set.
        /// </summary>
        ~NoahLinkDriver()
        {
            Dispose();
        }

        /// <summary>
        /// Clears all event subscribers first, so no notification is raised during shutdown. It
        /// then closes the link and stops the worker, ignoring errors. Close takes _deviceLock
        /// again, which works because Monitor locks are re-entrant on the same thread.
        /// </summary>
        public void Dispose()
        {
            _logger.Debug("NoahLink: Dispose");

            lock (_deviceLock)
            {
                if (_disposed) return;

                BatteryStatusEvent = null;
                ChannelErrorEvent = null;
                PowerOffEvent = null;
                SysErrorEvent = null;

                try
                {
                    Close();
                }
                catch
                {
                    // Ignored, cleaning up...
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Only acts when a worker thread exists. The kill task makes ThreadProc leave its loop,
        /// run UnsafeClose and signal _done, and the reference is cleared after that. Callers
        /// already hold _deviceLock, so the nested lock just re-enters it.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void KillThread()
        {
            if (_noahlinkThread != null)
            {
                lock (_deviceLock)
                {
                    _deviceTask = new KillThreadDeviceTask();
                    TransferTaskToNoahlinkThread();
                }
                _noahlinkThread = null;
            }
        }

        /// <summary>
        /// Called under _locker before each hand-over. A new worker is started when there is none
        /// or the previous one has exited. Because it is a background thread, it does not keep the
        /// process alive. The STA apartment is requested before Start, since it cannot be changed
        /// afterwards.
        /// </summary>
        private void EnsureNoahLinkThreadIsRunning()
        {
            Thread noahLinkThread = _noahlinkThread;
            if (noahLinkThread is {IsAlive: true})
            {
                return;
            }

            _logger.Debug("NoahLink: EnsureNoahLinkThreadIsRunning: Starting NoahLink thread");
            _noahlinkThread = new Thread(ThreadProc) {IsBackground = true, Name = DeviceName};
            _noahlinkThread.TrySetApartmentState(ApartmentState.STA);
            _noahlinkThread.Start();
        }

        /// <summary>
        /// Runs the whole batch on the worker thread in one hand-over and blocks until it
        /// completes. The driver must be open and not disposed. Building the list of command type
        /// names is skipped unless debug logging is on.
        /// </summary>
        public void Execute(I2CCommunicationDeviceBatch batch)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug($"{DeviceName}: Execute batch of {string.Join(", ", batch.Commands.Select(command => command.GetType().ToString()))}");
            }
            lock (_deviceLock)
            {
                Validator.ValidateNotDisposed(_disposed);
                ValidateOpen();

                _deviceTask = new ExecuteCommandsDeviceTask(batch);
                TransferTaskToNoahlinkThread();
            }
        }

        /// <summary>
        /// Runs the commands in order through one MultiCommandHandler. Each command reports a size
        /// to the handler before it is queued: 12 for a receive, 24 for a speed change, and 12 plus
        /// the count padded to a multiple of three for a send. For example, a 7-byte send gives 12
        /// + 9 = 21. Commands of any other type are skipped.
        /// </summary>
        private void UnsafeExecuteCommands(Side side, IEnumerable<I2CBatchCommand> batchCommands)
        {
            using (MultiCommandHandler multiCommandHandler = new (_noahLink[side], _noahLink.general, _noahLinkId))
            {
                try
                {
                    foreach (I2CBatchCommand command in batchCommands)
                    {
                        if (command is I2CReceiveCommand receiveCommand)
                        {
                            UnsafeExecuteReceiveCommand(side, multiCommandHandler, receiveCommand);
                            continue;
                        }

                        if (command is I2CSendCommand sendCommand)
                        {
                            // Same rounding as InternalSend: a count of 3 adds nothing, and a
                            // count of 4 adds 2.
                            int sendDataLength = 12 + sendCommand.Count + ((sendCommand.Count % 3 != 0) ? (3 - sendCommand.Count % 3) : 0);
                            multiCommandHandler.AddCommand(sendDataLength);
                            InternalSend(side, sendCommand.Address, sendCommand.Array, sendCommand.Offset, sendCommand.Count);
                            continue;
                        }

                        if (command is SetI2CSpeedCommand setSpeedCommand)
                        {
                            multiCommandHandler.AddCommand(24);
                            UnsafeSetI2CSpeedCore(side, setSpeedCommand.Speed);
                        }
                    }

                    // Reached only when every command was queued without an exception.
                    multiCommandHandler.Cleanup();
                }
                catch (COMException ex)
                {
                    // After a lost login the link is reopened, but the batch still fails with a
                    // CommunicationException; the batch is not replayed.
                    if (ex.ErrorCode == LoginObjectNotLoggedIn)
                    {
                        UnsafeClose();
                        UnsafeOpen();
                    }
                    ThrowCommunicationExceptionFromNoahLinkFailure(ex, NoahLinkBatchFail);
                }
            }
        }

        /// <summary>
        /// Retries one receive until it succeeds or the timeout passes. A COMException is logged
        /// and may trigger a reopen. Any other exception, such as the CommunicationException
        /// InternalReceive throws on a bad status byte, is silently retried. After the loop ends
        /// without success, a CommunicationException is thrown.
        /// </summary>
        private void UnsafeExecuteReceiveCommand(Side side, MultiCommandHandler multiCommandHandler,
            I2CBatchCommand receiveCommand)
        {
            if (_logger.IsTraceEnabled)
            {
                _logger.Trace($"{DeviceName}: {nameof(UnsafeExecuteReceiveCommand)}: {receiveCommand}");
            }

            const int NoahlinkBusyTimeoutMS = 5000;
            int timeoutInMs = NoahlinkBusyTimeoutMS;
            if (receiveCommand is I2CReceiveCommandWithRetry)
            {
                timeoutInMs = 5000;
            }

            // Elapsed time uses the wall clock and is measured from before the first attempt. The
            // do-while guarantees at least one attempt.
            DateTime started = DateTime.Now;

            do
            {
                try
                {
                    multiCommandHandler.AddCommand(12);
                    InternalReceive(side, receiveCommand.Address, receiveCommand.Array, receiveCommand.Offset, receiveCommand.Count);
                    multiCommandHandler.MultiCommandCleared();
                    break;
                }
                catch (COMException e)
                {
                    _logger.Warn("Exception in UnsafeExecuteReceiveCommand " + e.WalkInner());
                    if (e.ErrorCode == LoginObjectNotLoggedIn)
                    {
                        UnsafeClose();
                        UnsafeOpen();
                    }
                }
                catch
                {
                    // there are cases where the noahlink will refuse to give us data, but see the first commands in our buffer.
                }
                // Pauses briefly and resets the handler's multi-command state before the next
                // attempt.
                Thread.Sleep(1);
                multiCommandHandler.MultiCommandCleared();
            } while ((DateTime.Now - started).TotalMilliseconds < timeoutInMs);

            throw new CommunicationException(side,
                "Receive command has failed after full timeout and retries for {0} HI", side);
        }

        /// <summary>
        /// Blocks until the worker has filled the caller's array from the given offset. The caller
        /// must not touch the array before the call returns.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void ReceiveCore(Side side, byte address, byte[] array, int offset, int count)
        {
            lock (_deviceLock)
            {
                Validator.ValidateNotDisposed(_disposed);
                ValidateOpen();

                _deviceTask = new ReceiveDeviceTask(side, address, array, offset, count);
                TransferTaskToNoahlinkThread();
            }
        }

        /// <summary>
        /// Opens a fresh multi-command on the side before the receive. InternalReceive queues the
        /// read and ends the multi-command itself.
        /// </summary>
        private void UnsafeReceive(Side side, byte address, byte[] array, int offset, int count)
        {
            try
            {
                // Make sure we're not waiting for some other noahlink async command
                _noahLink[side].BeginMultiCmd(MultiCommandHandler.MultiCommandId);

                InternalReceive(side, address, array, offset, count);
            }
            catch (COMException ex)
            {
                ThrowCommunicationExceptionFromNoahLinkFailure(ex, Properties.CommunicationDeviceReceiveFail, DeviceName);
            }
        }

        /// <summary>
        /// Blocks until the worker has sent the bytes. The driver must be open and not disposed.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void SendCore(Side side, byte address, byte[] array, int offset, int count)
        {
            lock (_deviceLock)
            {
                Validator.ValidateNotDisposed(_disposed);
                ValidateOpen();

                _deviceTask = new SendDeviceTask(side, address, array, offset, count);
                TransferTaskToNoahlinkThread();
            }
        }

        /// <summary>
        /// Wraps InternalSend in its own multi-command, which EndMultiCmd then executes. A COM
        /// failure becomes a CommunicationException carrying the driver's error text.
        /// </summary>
        private void UnsafeSend(Side side, byte address, byte[] array, int offset, int count)
        {
            try
            {
                // Make sure we're not waiting for some other noahlink async command
                _noahLink[side].BeginMultiCmd(MultiCommandHandler.MultiCommandId);

                InternalSend(side, address, array, offset, count);

                // Execute send
                _noahLink[side].EndMultiCmd(_noahLinkId, 1, out _);
            }
            catch (COMException ex)
            {
                ThrowCommunicationExceptionFromNoahLinkFailure(ex, Properties.CommunicationDeviceSendFail, DeviceName);
            }
        }

        /// <summary>
        /// Only I2CSpeed.High and I2CSpeed.Low are accepted; any other value throws
        /// ArgumentOutOfRangeException. The open check comes first, so a closed driver throws
        /// CommunicationDeviceNotOpenException even for an invalid speed.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void SetI2CSpeedCore(Side side, I2CSpeed speed)
        {
            _logger.Debug($"{DeviceName}: SetI2CSpeedCore: {side}, {speed}");
            lock (_deviceLock)
            {
                Validator.ValidateNotDisposed(_disposed);
                ValidateOpen();

                if (speed != I2CSpeed.High && speed != I2CSpeed.Low)
                {
                    throw new ArgumentOutOfRangeException(nameof(speed), speed, Properties.InvalidI2CSpeed);
                }

                _deviceTask = new SetI2CSpeedDeviceTask(side, speed);
                TransferTaskToNoahlinkThread();
            }
        }

        /// <summary>
        /// The same timing byte is used for both the transmit and receive parts of the timing call.
        /// Runs on the worker thread, either directly or from inside a batch.
        /// </summary>
        private void UnsafeSetI2CSpeedCore(Side side, I2CSpeed speed)
        {
            _logger.Debug($"{DeviceName}: UnsafeSetI2CSpeedCore: {side}, {speed}, {_noahLink}");
            try
            {
                byte timingCoyote = (speed == I2CSpeed.Low) ? _timingCoyoteLowSpeed : _timingCoyoteHighSpeed;

                _noahLink[side].SetI2CTiming(_noahLinkId, 1, timingCoyote, TransmitTimeout, 1, timingCoyote, ReceiveTimeout, InitialTimeout);
            }
            catch (COMException ex)
            {
                ThrowCommunicationExceptionFromNoahLinkFailure(ex, Properties.CommunicationDeviceSetI2CSpeedFail,
                    DeviceName);
            }
        }

        /// <summary>
        /// Sends the whole per-side setup as one multi-command after login, because every call
        /// needs the handle. UnsafeOpen runs it for the right side and then the left, after logging
        /// in both sides.
        /// </summary>
        private void InitializeSide(byte id, Side side)
        {
            // Batch up the I2C port initialization commands, enable I2C I/O lines, and allocate a receive buffer. Enable battery voltage reading also.
            _noahLink[side].BeginMultiCmd(MultiCommandHandler.MultiCommandId);
            _noahLink[side].SetOutputVoltage(id, 200);
            _noahLink[side].SetIOSpecification(id, IOState.IOState_0, LevelSelect._3000mV_Level, Pull.MAX_ALWAYSPULL);
            _noahLink[side].SetIOSpecification(id, IOState.IOState_1, LevelSelect._1200mV_Level, Pull.MIN_ALWAYSPULL);
            _noahLink[side].SetIOSpecification(id, IOState.IOState_2, LevelSelect._1200mV_Level, Pull.MIN_ALWAYSPULL);
            _noahLink[side].SetIOSpecification(id, IOState.IOState_3, LevelSelect._3000mV_Level, Pull.MAX_ALWAYSPULL);
            _noahLink[side].SetIOSpecification(id, IOState.IOState_4, LevelSelect._1200mV_Level, Pull.MIN_ALWAYSPULL);
            _noahLink[side].SetIOSpecification(id, IOState.IOState_5, LevelSelect._1200mV_Level, Pull.MIN_ALWAYSPULL);
            _noahLink[side].SetClockSpecification(id, PIN._0_Clock_Pin, CLOCK_TYPE.Push_Pull, CLOCK_TERMINATION.None);
            _noahLink[side].SetI2CTiming(id, 1, _timingCoyoteLowSpeed, TransmitTimeout, 1, _timingCoyoteLowSpeed, ReceiveTimeout, InitialTimeout);
            _noahLink[side].SetOutputDataLines(id, PIN._0_Clock_Pin, LEVEL.Logic_Level_High);
            _noahLink[side].SetOutputDataLines(id, PIN._1_Data_Pin, LEVEL.Logic_Level_High);
            _noahLink[side].EnableIO(id, 1);
            _noahLink[side].AllocateInputBuffer(id, 983);
            _noahLink[side].EnableBattVoltage(id, 1);
            _noahLink[side].EndMultiCmd(id, 1, out _);
        }

        /// <summary>
        /// Queues an I2C read of count bytes (for example, count 4 asks for 32 bits) and runs it
        /// with EndMultiCmd. It accepts the result only when the status byte is 0 and the reply has
        /// at least count + 3 elements. For count 4, that means 7 elements, and bytes 3 to 6 are
        /// copied to array[offset..offset+3].
        /// </summary>
        private void InternalReceive(Side side, byte address, byte[] array, int offset, int count)
        {
            // Docking station register 0 address
            const byte ReceiveRegister = 0;

            // Amount of data we expect in the buffer, 8 bit per data bit
            int numBits = count * 8;

            try
            {
                // Configure to do a I2C Read
                _noahLink[side].SetupI2C(_noahLinkId, 0, 1, address);

                // Ask for data
                _noahLink[side].ReceiveData(_noahLinkId, 0, numBits, ReceiveRegister);

                // GetInputBuffer appears to always return the complete input buffer, which we want.
                _noahLink[side].GetInputBuffer(_noahLinkId, out var pvBuffer);

                // Execute receive.
                _noahLink[side].EndMultiCmd(_noahLinkId, 1, out var data);

                /*
                 Array element 0: fixed to value 10
                 Array element 1: (command_status, page, command sequence)
                 Array element 2: noahlink “last operation status”.
                                    0: no error, transfer complete
                                    3: clock stall timeout
                                    4: listening, remote transmission aborted
                                    5: other reserved by firmware
                                    6: transmit aborted, arbitration lost
                                    7: subactive address end early
                                    8: remote nak’d
                                    9: transmit underrun
                Array element 3 … x: requested data
                */

                //(byte)data.GetValue(2) != 0 === last operation status
                if ((byte) data.GetValue(2) != 0 || data.Length < (count + 3))
                {
                    // This is not a COMException, so the catch below does not handle it and it
                    // reaches the caller unchanged.
                    throw new CommunicationException(side, Properties.CommunicationDeviceReceiveFail, DeviceName);
                }

                // BlockCopy offsets count bytes, which equal element positions here because the
                // reply holds bytes.
                Buffer.BlockCopy(data, 3, array, offset, count);
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == LoginObjectNotLoggedIn)
                {
                    UnsafeClose();
                    UnsafeOpen();
                }

                ThrowCommunicationExceptionFromNoahLinkFailure(ex, Properties.CommunicationDeviceReceiveFail, DeviceName);
            }
        }

        /// <summary>
        /// Queues an I2C write but does not run it; the caller's EndMultiCmd or the batch handler
        /// does that. The payload is padded with zero bytes to a multiple of three. For example,
        /// count 7 gives a 9-byte buffer with two trailing zeros, sent as 72 bits.
        /// </summary>
        private void InternalSend(Side side, byte address, byte[] array, int offset, int count)
        {
            // Docking station register 0 address
            const byte SendRegister = 0;

            try
            {
                // Configure to do a I2C Write
                _noahLink[side].SetupI2C(_noahLinkId, 0, 0, address);

                // We need to send the buffer as a multiple of three bytes
                int length = count;
                if ((length % 3) != 0)
                {
                    // round up to the next multiple of three
                    length += 3 - (count % 3);
                }

                // Send data, note that the destination count is the number of bits we are actually giving
                Array localBuffer = new byte[length];
                // The new array starts zero-filled, so only the first count bytes are copied and
                // the padding stays zero.
                Array.Copy(array, offset, localBuffer, 0, count);

                _noahLink[side].SendData(_noahLinkId, SendRegister, 8 * length, ref localBuffer);
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == LoginObjectNotLoggedIn)
                {
                    UnsafeClose();
                    UnsafeOpen();
                }

                ThrowCommunicationExceptionFromNoahLinkFailure(ex, Properties.CommunicationDeviceSendFail, DeviceName);
            }
        }

        /// <summary>
        /// Never returns normally. It formats the message with the current culture and appends the
        /// driver's text for the COM error code, looked up through the right-side object. The COM
        /// exception is kept as the inner exception.
        /// </summary>
        private void ThrowCommunicationExceptionFromNoahLinkFailure(ExternalException ex, string message, params object[] args)
        {
            string noahLinkMessage = _noahLink[Side.Right].GetErrorString(ex.ErrorCode);
            throw new CommunicationException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                message, args) + Environment.NewLine + noahLinkMessage, ex);
        }

        /// <summary>
        /// Throws CommunicationDeviceNotOpenException unless a login has completed and no close has
        /// happened since.
        /// </summary>
        private void ValidateOpen()
        {
            if (!_noahLinkIdValid)
            {
                throw new CommunicationDeviceNotOpenException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.CommunicationDeviceClosed, DeviceName));
            }
        }

        /// <summary>
        /// Runs only on the worker thread. It requires _noahlinkThread to be set and is a no-op
        /// when already open. Both sides are logged in with the retry policy, right first, and
        /// share the ref output variables. After that, the link is marked open, driver events are
        /// subscribed, and both sides are initialized.
        /// </summary>
        private void UnsafeOpen()
        {
            if (_noahLinkIdValid)
            {
                _logger.Debug("NoahLink: UnsafeOpen: NoahLink already open");
                return;
            }
            if (_noahlinkThread == null)
            {
                _logger.Error($"{nameof(UnsafeOpen)}: noahlinkThread not initiated");
                throw new Exception($"{nameof(UnsafeOpen)}: noahlinkThread not initiated");
            }

            // The driver's COM objects are made on the worker thread that makes every call on them.
            _noahLink ??= new _I2C2Class();

            int startAddress = 0;
            int entryPointOffset = 0;
            byte id = 0;

            // Retry logging in a few times before giving up.
            RetryPolicy retryPolicy = CreateRetryPolicy();
            retryPolicy.Execute(() =>
            {
                // Log in to NoahLink...
                _logger.Trace("UnsafeOpen: Logging in Right side");
                _noahLink[Side.Right].Login(MPEG_Options.MPEG_Undefined, 0, 1, SIDE.Right, 0,
                    ref startAddress, ref entryPointOffset, ref id);
            });
            retryPolicy.Execute(() =>
            {
                _logger.Trace("UnsafeOpen: Logging in Left side");
                _noahLink[Side.Left].Login(MPEG_Options.MPEG_Undefined, 0, 1, SIDE.Left, 1,
                    ref startAddress, ref entryPointOffset, ref id);
            });

            // Log in to NoahLink succeeded, initialize handle.
            _noahLinkId = 1;
            // The link is marked open before InitializeSide runs.
            _noahLinkIdValid = true;

            // Set up event handling
            _noahLink.general.OnSysError += OnSysError;
            _noahLink.general.OnPowerOff += OnPowerOff;
            _noahLink.general.OnChannelError += OnChannelError;
            _noahLink.general.OnBatteryStatus += OnBatteryStatus;

            // Set up I2C
            InitializeSide(_noahLinkId, Side.Right);
            InitializeSide(_noahLinkId, Side.Left);
        }

        /// <summary>
        /// Clears the open flag first, so a nested or repeated call returns at once. It then ends
        /// any pending multi-command on both sides and logs out, ignoring failures. Event handlers
        /// are unsubscribed even when those calls fail.
        /// </summary>
        private void UnsafeClose()
        {
            if (!_noahLinkIdValid)
            {
                _logger.Debug("NoahLink: UnsafeClose: NoahLink already closed");
                return;
            }
            _noahLinkIdValid = false;

            try
            {
                // The following magick seems to be necessary for release NoahLink from WoanTalk.
                // without it, next communication session will go busy.
                _noahLink[Side.Right].EndMultiCmd(_noahLinkId, 1, out _);
                _noahLink[Side.Left].EndMultiCmd(_noahLinkId, 1, out _);
                _noahLink.general.Logout(_noahLinkId);
            }
            catch
            {
                // Ignored, cleaning up...
            }

            _noahLink.general.OnSysError -= OnSysError;
            _noahLink.general.OnPowerOff -= OnPowerOff;
            _noahLink.general.OnChannelError -= OnChannelError;
            _noahLink.general.OnBatteryStatus -= OnBatteryStatus;
        }

        /// <summary>
        /// The worker loop. It waits under _locker until _go is set, runs _deviceTask, and signals
        /// _done under _locker2. A KillThreadDeviceTask or a null task ends the loop. The link is
        /// then closed and _done signaled one last time, so the caller of KillThread is released.
        /// </summary>
        private void ThreadProc()
        {
            _logger.Debug($"{DeviceName}: ThreadProc: Starting");
            bool terminated = false;
            while (!terminated)
            {
                // Wait for signal to do or die
                lock (_locker)
                {
                    while (!_go)
                    {
                        Monitor.Wait(_locker);
                    }
                }

                // Execute request
                try
                {
                    if (_logger.IsTraceEnabled)
                    {
                        _logger.Trace($"{DeviceName}: Executing {_deviceTask.GetType().Name}");
                    }

                    switch (_deviceTask)
                    {
                        case ExecuteCommandsDeviceTask executeCommandsDeviceTask:
                            UnsafeExecuteCommands(
                                executeCommandsDeviceTask.Side,
                                executeCommandsDeviceTask.Commands);
                            break;
                        case OpenDeviceTask _:
                            UnsafeOpen();
                            break;
                        case CloseDeviceTask _:
                            UnsafeClose();
                            break;
                        case ReceiveDeviceTask receiveDeviceTask:
                            UnsafeReceive(
                                receiveDeviceTask.Side,
                                receiveDeviceTask.Address,
                                receiveDeviceTask.Array,
                                receiveDeviceTask.Offset,
                                receiveDeviceTask.Count);
                            break;
                        case SendDeviceTask sendDeviceTask:
                            UnsafeSend(
                                sendDeviceTask.Side,
                                sendDeviceTask.Address,
                                sendDeviceTask.Array,
                                sendDeviceTask.Offset,
                                sendDeviceTask.Count);
                            break;
                        case SetI2CSpeedDeviceTask setI2CSpeedDeviceTask:
                            UnsafeSetI2CSpeedCore(
                                setI2CSpeedDeviceTask.Side,
                                setI2CSpeedDeviceTask.Speed);
                            break;
                        case KillThreadDeviceTask _:
                        case null:
                            terminated = true;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown here. Instead it is stored on the task, and
                    // TransferTaskToNoahlinkThread throws it on the waiting thread.
                    _logger.Warn(ex, "Exception in ThreadProc " + ex.WalkInner());
                    // Save exception to be rethrown on main thread
                    if (_deviceTask != null)
                    {
                        _deviceTask.Exception = ex;
                    }
                }

                // Signal done
                if (!terminated)
                {
                    _go = false;
                    lock (_locker2)
                    {
                        _done = true;
                        Monitor.PulseAll(_locker2);
                    }
                }
            }

            UnsafeClose();
            _go = false;
            lock (_locker2)
            {
                _done = true;
                Monitor.PulseAll(_locker2);
            }
            _logger.Trace($"ThreadProc: Exiting");
        }

        /// <summary>
        /// Hands _deviceTask to the worker and blocks until the worker has finished it. _done is
        /// reset before the pulse so the wait below cannot see an earlier completion. The while
        /// loop guards against wake-ups without a signal. ExceptionDispatchInfo rethrows the
        /// worker's exception with its original stack trace.
        /// </summary>
        private void TransferTaskToNoahlinkThread()
        {
            lock (_locker)
            {
                EnsureNoahLinkThreadIsRunning();
                _go = true;
                _done = false;
                Monitor.PulseAll(_locker);
            }

            lock (_locker2)
            {
                while (!_done)
                {
                    Monitor.Wait(_locker2);
                }
            }

            // Rethrow exceptions on main thread
            if (_deviceTask is {Exception: not null})
            {
                _logger.Error($"{DeviceName}: Exception during {_deviceTask.GetType()}: {_deviceTask.Exception.Message}");
                ExceptionDispatchInfo.Capture(_deviceTask.Exception).Throw();
            }
        }
    }
}
