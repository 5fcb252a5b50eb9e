/*
 * Drives a HiPro I2C programming interface through native calls, running every native operation on
 * one dedicated background STA thread. Public methods take a device lock, store a task object in a
 * shared field and hand it to the worker thread through two monitor-guarded flags. They then block
 * until the thread signals completion and rethrow any exception it recorded on the task. The
 * worker thread logs in with its own hash code as handle, configures both channels, and wraps each
 * task in a COM port lock unless one is already held; a kill task ends it. Command batches are cut
 * into runs of one command type: sends are packed into bitstreams bounded by MaxSendBytes, and
 * each receive is retried for up to a second. Open must succeed before Execute or SetI2CSpeedCore,
 * and Close or Dispose stops the thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using CyveZo.Ratatosk.Communication.HiPro.Contracts;
using CyveZo.Ratatosk.Communication.HiPro.Service.Tasks;
using CyveZo.Ratatosk.Communication.Properties;
using CyveZo.Ratatosk.Communication.ServiceContracts.DeviceTask;
using CyveZo.Ratatosk.Windows;
using static CyveZo.Ratatosk.Windows.UnsafeNativeMethods;
using CyveZo.XPlatform.Logging;
using BITSTREAM = CyveZo.Ratatosk.Windows.UnsafeNativeMethods.BITSTREAM;
using CloseDeviceTask = CyveZo.Ratatosk.Communication.ServiceContracts.DeviceTask.CloseDeviceTask;
using OpenDeviceTask = CyveZo.Ratatosk.Communication.ServiceContracts.DeviceTask.OpenDeviceTask;

namespace CyveZo.Ratatosk.Communication.HiPro.Service
{
    /// <summary>
    /// Public members run under _deviceLock and pass work to the worker thread; the native calls
    /// themselves are made only from that thread's task handlers.
    /// </summary>
    [SuppressMessage("ReSharper", "FieldCanBeMadeReadOnly.Local")]
    internal sealed class HiProDriver : IDisposable
    {
        /// <summary>
        /// Serializes the public entry points so that only one task occupies _i2CTask and the
        /// handoff at a time; C# locks are reentrant, so Close can call KillThread while already
        /// holding it.
        /// </summary>
        private readonly object _deviceLock = new object();
        private const string DeviceName = "Hipro";
        private const string OperationTimeoutMessage = "The HIPRO device {0} operation timed out.";
        /// <summary>
        /// Timing values passed to SetHighSpeedTimingSpec by SetHipro2Speed; the faster the named
        /// speed, the smaller the value, and LegacyI2CSpeed is also the fallback for any speed not
        /// mapped there.
        /// </summary>
        private const ushort MediumHighI2CSpeed = 200;
        private const ushort UltraI2CSpeed = 90;
        private const ushort HighI2CSpeed = 400;
        private const ushort LowI2CSpeed = 720;
        private const ushort LegacyI2CSpeed = 3600;
        /// <summary>
        /// Output voltage and input threshold applied to both channels in UnsafeOpen; the threshold
        /// goes through VoltsToOffset first, so 120 becomes 76.
        /// </summary>
        private const byte HiproOutVoltage = 235;
        private const long InputThresholdVolts = 120;
        private const byte HiproHighSpec = 4;
        /// <summary>
        /// Line pattern written with SetOutputDataLines at the end of each channel's setup in
        /// UnsafeOpen, and the same value ends each ResetIicDevices round.
        /// </summary>
        private const byte BothPinsHigh = 7;
        private const byte Pin4AsDataPin = 0;
        private readonly ILogger _logger;
        /// <summary>
        /// Per-side speed memory read back by SetLastHipro2Speed: SetHipro2Speed stores a
        /// Side.Right speed into _lastLeftSpeed and a Side.Left speed into _lastRightSpeed, and the
        /// reader uses the same pairing.
        /// </summary>
        private I2CSpeed _lastLeftSpeed;
        private I2CSpeed _lastRightSpeed;
        /// <summary>
        /// Defaults to 5000 ms, is replaced by HiProDriverTimeout from configuration, and is handed
        /// to SetInitialTimeout whenever a new slave address is programmed.
        /// </summary>
        private readonly int _driverTimeoutInMs = 5000;
        /// <summary>
        /// Set only by UnsafeOpen after the whole setup succeeds, and cleared by UnsafeClose or by
        /// a failed LoggedIn check; ValidateOpen gates Execute and SetI2CSpeedCore on it.
        /// </summary>
        private bool _loggedIn;
        /// <summary>
        /// Hash code of the worker thread taken at login and passed to LoggedIn later to check the
        /// session.
        /// </summary>
        private int _loginHandle;
        /// <summary>
        /// TickCount of the last SetEnableIO call, compared by EnableIo.
        /// </summary>
        private uint _ioEnabledLast;
        /// <summary>
        /// Slave address whose com spec is currently programmed; 0xFF marks it unknown, so the next
        /// transfer programs it again.
        /// </summary>
        private byte _lastUsedSlaveAddress;
        /// <summary>
        /// Channel currently selected on the device; SwitchToSelectedSide caches it to skip
        /// redundant SetSelectedHI calls.
        /// </summary>
        private HIPROCHANNEL _currentlySelectedSide;
        private Thread _hiproThread;
        /// <summary>
        /// The caller writes this under _deviceLock before signalling, and the worker reads it and
        /// stores any exception back into it.
        /// </summary>
        private DeviceTask _i2CTask;


        /// <summary>
        /// Reads the send and receive limits and the driver timeout from configuration. A missing
        /// section or a read error keeps whatever was read before the error, and limits still at
        /// zero become 300. Nothing is opened and no thread is started here.
        /// </summary>
        public HiProDriver(string devicePath, int instance, ILogger logger)
        {
            _logger = logger;
            _logger.Info($"{nameof(HiProDriver)} created: path:{devicePath}, instance:{instance}");
            DevicePath = devicePath;
            Instance = instance;

            var settings = RatatoskConfiguration.TryGetSettings(@"CyveZo.Ratatosk.Communication.HiPro.Contracts");
            if(settings != null)
            {
                try
                {
                    MaxSendBytes = settings.Value<int>("HiProMaxSend");
                    MaxReceiveBytes = settings.Value<int>("HiProMaxRec");
                    _driverTimeoutInMs = settings.Value<int>("HiProDriverTimeout");
                }
                catch
                {
                    // Ignore: fall back to defaults below
                }
            }
            //If reading from config failed (should not happen) - go for 300:
            if(MaxSendBytes == 0 || MaxReceiveBytes == 0)
            {
                // Both limits are overwritten even when only one of them was zero.
                MaxSendBytes = MaxReceiveBytes = 300;

            }

            _lastUsedSlaveAddress = 0xFF;   // Initialize to unknown address value
        }

        /// <summary>
        /// Total time UnsafeReceive keeps retrying a failing read, measured from the first attempt.
        /// </summary>
        private static TimeSpan RetryTimeout { get; } = TimeSpan.FromMilliseconds(1000);
        public int MaxSendBytes { get; }

        public int MaxReceiveBytes { get; }
        public int Instance { get; }

        public string DevicePath { get; }

        /// <summary>
        /// Runs the batch on the worker thread and returns only after it has finished. An exception
        /// that escapes a command stops the rest of the batch and is rethrown here. Throws before
        /// queuing anything if the driver is disposed or not open.
        /// </summary>
        public void Execute(I2CCommunicationDeviceBatch batch)
        {
            // The type list is built only when debug logging is on, because the join walks every
            // command.
            if(_logger.IsDebugEnabled)
            {
                _logger.Debug("Hipro: Execute batch of " +
                              string.Join(", ", batch.Commands.Select(it => it.GetType().ToString())));
            }

            lock(_deviceLock)
            {
                Validator.ValidateNotDisposed(_disposed);
                ValidateOpen();
                _i2CTask = new ExecuteCommandsDeviceTask(batch);
                TransferTaskToHiproThread();
            }
        }
        /// <summary>
        /// Does nothing unless logged in. Otherwise it logs out on the worker thread and then stops
        /// the thread through KillThread in finally, so a close failure still propagates but only
        /// after the thread has been told to stop.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]

        #region Top level methods accessing UnsafeNativeMethods
        public void Close()
        {
            _logger.Debug("Hipro: Close");
            lock(_deviceLock)
            {
                if(!_loggedIn)
                {
                    _logger.Debug("Close: Not logged in");
                    return;
                }


                try
                {
                    _i2CTask = new CloseDeviceTask();
                    TransferTaskToHiproThread();
                }
                finally
                {
                    KillThread();
                }
            }
        }
        /// <summary>
        /// Logs in and configures the device on the worker thread, starting the thread if needed,
        /// and clears _disposed so a disposed driver can be opened again. A failure is logged and
        /// the thread is stopped, but no exception reaches the caller; _loggedIn stays false, so
        /// later calls fail in ValidateOpen.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Open()
        {
            _logger.Debug("Hipro: Open");
            lock(_deviceLock)
            {
                if(_loggedIn)
                {
                    _logger.Debug("Open: Already logged in");
                    return;
                }


                _i2CTask = new OpenDeviceTask();
                try
                {
                    TransferTaskToHiproThread();
                    _disposed = false;
                }
                catch(Exception ex)
                {
                    _logger.Error($"Open: Failed to open, {ex.WalkInner()}");
                    KillThread();
                }
            }
        }
        /// <summary>
        /// Takes the COM port lock on the worker thread and keeps it across later tasks: with
        /// IsLocked set, ThreadProc neither takes nor releases the lock around other tasks until
        /// UnLock runs.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Lock()
        {
            _logger.Debug("Hipro: Lock");
            lock(_deviceLock)
            {
                _i2CTask = new LockI2CTask(true);
                TransferTaskToHiproThread();
            }
        }

        /// <summary>
        /// Mirrors whether the COM port lock is held; LockMe and UnlockMe keep it in step, so
        /// repeated lock or unlock requests reach the native layer only once.
        /// </summary>
        private bool IsLocked { get; set; }
        /// <summary>
        /// Releases a lock taken by Lock; if none is held, UnlockMe does nothing and the call still
        /// succeeds.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]

        public void UnLock()
        {
            _logger.Debug("Hipro: UnLock");
            lock(_deviceLock)
            {
                _i2CTask = new LockI2CTask(false);
                TransferTaskToHiproThread();
                IsLocked = false;
            }
        }
        /// <summary>
        /// Applies one speed for one side through the worker thread. The timing call itself is not
        /// tied to a side; the side only decides which stored speed is updated. SetHipro2Speed
        /// swallows its own errors, so this call does not fail on them.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]

        #endregion


        public void SetI2CSpeedCore(Side side, I2CSpeed speed)
        {

            _logger.Debug($"{DeviceName}: SetI2CSpeedCore: {side}, {speed}");
            lock(_deviceLock)
            {
                Validator.ValidateNotDisposed(_disposed);
                ValidateOpen();
                _i2CTask = new SetI2CSpeedDeviceTask(side, speed);
                TransferTaskToHiproThread();
            }
        }
        /// <summary>
        /// Sends a kill task and waits until the worker has left its loop, run UnsafeClose and
        /// signalled; clearing _hiproThread afterwards lets EnsureHiProThreadIsRunning start a
        /// fresh thread for the next task.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]

        private void KillThread()
        {
            lock(_deviceLock)
            {
                if (_hiproThread == null)
                {
                    return;
                }
                _i2CTask = new KillThreadDeviceTask();
                TransferTaskToHiproThread();
                _hiproThread = null;
            }
        }

        /// <summary>
        /// Called under _locker from TransferTaskToHiproThread; a missing or dead thread is
        /// replaced, and the STA apartment is requested before Start because it cannot be changed
        /// once the thread runs.
        /// </summary>
        private void EnsureHiProThreadIsRunning()
        {
            if(_hiproThread?.IsAlive == true)
            {
                return;
            }
            _logger.Debug("Hipro: EnsureHiProThreadIsRunning: Starting new thread");

            _hiproThread = new Thread(ThreadProc)
            {
                IsBackground = true,
                Name = DeviceName
            };
            _hiproThread.TrySetApartmentState(ApartmentState.STA);
            _hiproThread.Start();
        }
        /// <summary>
        /// Gets a run in which every command has the same type, built by UnsafeExecuteCommands, so
        /// it dispatches on the first element and casts the rest. Sends go to SendCollection as a
        /// group for chunking, while receives and speed changes run one by one; anything that is
        /// neither a send nor a receive is treated as a speed command.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]

        private void ExecuteCommands(IReadOnlyList<I2CBatchCommand> commands, int start, int end)
        {
            switch(commands[start])
            {
            case I2CSendCommand _:
                if(_logger.IsTraceEnabled)
                {
                    _logger.Trace("ExecuteCommands: I2CSendCommand");
                }
                SendCollection(commands, start, end);
                break;
            case I2CReceiveCommand _:
                if(_logger.IsTraceEnabled)
                {
                    _logger.Trace("ExecuteCommands: I2CReceiveCommand");
                }
                
                // Each receive gets its own native read and its own retry window.
                for (var index = start; index < end; index++)
                {
                    var c = (I2CReceiveCommand) commands[index];
                    UnsafeReceive(c.Side, c.Address, c.Array, c.Offset, c.Count);
                }

                break;

            default:
                if(_logger.IsTraceEnabled)
                {
                    _logger.Trace("ExecuteCommands: SetI2CSpeedCommand");
                }

                for (var index = start; index < end; index++)
                {
                    var c = (SetI2CSpeedCommand) commands[index];
                    SetHipro2Speed(c.Side, c.Speed);
                }
                break;
            }
        }
        /// <summary>
        /// Starts the write of count bytes for one command from the bitstream that SendChunck
        /// already loaded. The start position is given in bits, so a command at byte offset 5
        /// starts at bit 40. Any answer other than success or no instrument triggers a bus reset
        /// and exactly one more try.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]

        private void SendSingle(byte address, int offset, int count)
        {
            SetIicSlaveAddress(address);

            EnableIo();
            var answer = HIPROANSWER.UNKNOWN_KOMANDO; // It is essential for driver that value is initialised to 255,

            StartIICWrite((ushort) (offset*8), (ushort) count, ref answer); //Start write	
            switch(answer)
            {
            // No retry when the instrument does not answer.
            case HIPROANSWER.NO_HEARING_INSTRUMENT:
                throw new CommunicationException("{0} is not responding", DeviceName);
            case HIPROANSWER.COMMAND_OK:
                return;
            default:                
                ResetIicDevices(DeviceName);
                StartIICWrite((ushort)(offset * 8), (ushort)count, ref answer);    //Start write	
                switch (answer)
                {
                    case HIPROANSWER.NO_HEARING_INSTRUMENT:
                        throw new CommunicationException("{0} is not responding", DeviceName);
                    case HIPROANSWER.COMMAND_OK:
                        return;
                    default:
                        throw new CommunicationException($"No Hi connected - status {answer}");
                }
            }
        }
        /// <summary>
        /// Packs the data of commands start to end-1 back to back into one bitstream of bytesNeeded
        /// bytes, loads it with SetPin4DataOutputBitStreamDiv1, then starts one write per command
        /// at its running byte offset. With counts 3 and 4, the second command starts at byte 3,
        /// which is bit 24.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void SendChunck(int bytesNeeded, IReadOnlyList<I2CBatchCommand> commands, int start, int end)
        {
            using (var bitstream = new BITSTREAM(bytesNeeded))
            {
                var offset = 0;
                for (var i = start; i < end; ++i)
                {
                    var batchCommand = (I2CSendCommand) commands[i];
                    bitstream.Copy(batchCommand.Array, batchCommand.Offset, batchCommand.Count, offset);
                    offset += batchCommand.Count;
                }
                if (!SetPin4DataOutputBitStreamDiv1(bitstream))
                {
                    throw new CommunicationException("{0} Failure {1}", DeviceName, "SetPin4DataOutputBitStreamDiv1");
                }

                // The offset must advance exactly as in the copy loop so that each write picks up
                // its own bytes.
                offset = 0;
                for (var i = start; i < end; ++i)
                {
                    var batchCommand = (I2CSendCommand) commands[i];
                    SendSingle(batchCommand.Address, offset, batchCommand.Count);
                    offset += batchCommand.Count;
                }
            }
        }
        /// <summary>
        /// Splits a run of sends into chunks whose byte total stays within MaxSendBytes, flushing
        /// the pending chunk before a command that would not fit. With a limit of 300 and counts
        /// 200, 150, 50: after 200, 100 bytes remain, so 150 flushes [200]; then 150 and 50 leave
        /// 100, and the final flush sends [150, 50] as 200 bytes.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]

        private void SendCollection(IReadOnlyList<I2CBatchCommand> commands, int start, int end)
        {
            var bytesLeft = MaxSendBytes;

            var index = start;
            for(var i = start; i < end; ++i)
            {

                var batchCommand = (I2CSendCommand) commands[i];
                if(bytesLeft < batchCommand.Count)
                {
                    SendChunck(MaxSendBytes - bytesLeft, commands, index, i);
                    index = i;
                    bytesLeft = MaxSendBytes;
                }
                bytesLeft -= batchCommand.Count;
            }

            // Flushes the last chunk only if it holds any bytes.
            if(bytesLeft != MaxSendBytes)
            {
                SendChunck(MaxSendBytes - bytesLeft, commands, index, end);
            }
        }


        #region Helpers

        /// <summary>
        /// Throws the resource-formatted not-open error unless UnsafeOpen has completed.
        /// </summary>
        private void ValidateOpen()
        {
            if(!_loggedIn)
            {
                throw new CommunicationDeviceNotOpenException(string.Format(CultureInfo.CurrentCulture, Resources.CommunicationDeviceClosed, DeviceName));
            }
        }

        /// <summary>
        /// Re-enables I/O at most once per 3500 ms. The unsigned subtraction keeps working across
        /// the TickCount wrap: a last value of 4294967000 and a current value of 500 give 796,
        /// which is under the limit, so nothing is sent.
        /// </summary>
        private void EnableIo()
        {
            var currentTickCount = (uint) Environment.TickCount; // TickCount is rolling over after 24,9 days
            if((currentTickCount - _ioEnabledLast) < 3500)
            {
                return;
            }

            UnsafeNativeMethods.SetEnableIO(true);
            _ioEnabledLast = currentTickCount;
        }

        /// <summary>
        /// Maps Side.Left to BOTH_RIGHT_ONLY and Side.Right to BOTH_LEFT_ONLY, and
        /// SetIicSlaveAddress uses the same pairing in reverse. The native call is made only when
        /// the channel changes, and the cache is updated only after it succeeds, so after a failure
        /// the next call tries again.
        /// </summary>
        private void SwitchToSelectedSide(Side side)
        {
            // NONE is treated as the device not being open.
            if(_currentlySelectedSide == HIPROCHANNEL.NONE)
            {
                throw new CommunicationDeviceNotOpenException(string.Format(CultureInfo.CurrentCulture, Resources.CommunicationDeviceClosed, DeviceName));
            }

            HIPROCHANNEL selectedChannel;

            switch(side)
            {
            case Side.Left:
                selectedChannel = HIPROCHANNEL.BOTH_RIGHT_ONLY;
                break;
            case Side.Right:
                selectedChannel = HIPROCHANNEL.BOTH_LEFT_ONLY;
                break;
            default:
                throw new ArgumentOutOfRangeException("side", side, Resources.InvalidSide);
            }

            if(_currentlySelectedSide == selectedChannel)
            {
                return;
            }

            if(!SetSelectedHI(selectedChannel))
            {
                throw new CommunicationException(
                    side, 
                    "{0} Failure {1}", DeviceName, "SetSelectedHI");
            }
            _currentlySelectedSide = selectedChannel;
        }

        /// <summary>
        /// Programs the com spec only when the address differs from the cached one. The address is
        /// shifted left one bit into the write byte, so 0x50 becomes 0xA0, and the byte cast keeps
        /// only the low eight bits. After the timeout is set, the stored speed of the current side
        /// is applied again.
        /// </summary>
        private void SetIicSlaveAddress(byte address)
        {
            if(address == _lastUsedSlaveAddress)
            {
                return;
            }

            const byte WRITEBITLIMIT = 0;
            const byte READBITLIMIT = 0;
            var writeToAcknowled = address * 2;
            const HIPROACKNOWLEDGE ackInOut = HIPROACKNOWLEDGE.AK1_OUT_AK2_IN; // default

            if(!SetIICComSpec(WRITEBITLIMIT, READBITLIMIT, ackInOut, (byte) writeToAcknowled))
            {
                throw new CommunicationException(
                    "{0} Failure {1}", DeviceName, "SetIICComSpec");
            }

            if(!UnsafeNativeMethods.SetInitialTimeout((ushort) _driverTimeoutInMs))
            {
                throw new InvalidOperationException("Failed to set initial timeout");
            }

            _lastUsedSlaveAddress = address;
            // BOTH_RIGHT_ONLY maps back to Side.Left, matching SwitchToSelectedSide.
            SetLastHipro2Speed(_currentlySelectedSide == HIPROCHANNEL.BOTH_RIGHT_ONLY ? Side.Left : Side.Right);
        }

        /// <summary>
        /// Writes the line sequence 0x03, 0x01, 0x03, 0x07 nine times and throws at the first write
        /// that fails; each round ends on 0x07, the same pattern UnsafeOpen leaves on the lines.
        /// </summary>
        private static void ResetIicDevices(string name)
        {
            for(var i = 0; i < 9; i++)
            {
                var success = SetOutputDataLines(0x03);
                if(success)
                {
                    success = SetOutputDataLines(0x01);
                }
                if(success)
                {
                    success = SetOutputDataLines(0x03);
                }
                if(success)
                {
                    success = SetOutputDataLines(0x07);
                }
                if(!success)
                {
                    throw new CommunicationException("{0} Failure {1}", name, "ResetIICDevices");
                }
            }
        }

        /// <summary>
        /// Waits for _go, runs _i2CTask, and stores any exception on the task instead of letting it
        /// end the thread, then clears _go and signals _done. A kill task leaves the loop; the
        /// thread then closes the device and signals once more, so the wait in KillThread also
        /// returns.
        /// </summary>
        private void ThreadProc()
        {
            _logger.Debug("Hipro: ThreadProc: Starting");
            var stop = false;

            while (!stop)
            {
                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace("Hipro: ThreadProc: Waiting for new task");
                }

                // Wait for trigger on task wakeup:
                lock(_locker)
                {
                    // Looping on _go covers spurious wakeups and a pulse that arrived before this
                    // thread began waiting, since _go is already true in that case.
                    while(!_go)
                    {
                        Monitor.Wait(_locker);
                    }
                }

                try
                {
                    if(_logger.IsTraceEnabled)
                    {
                        _logger.Trace("Hipro: Executing " + _i2CTask.GetType().Name);
                    }
                    switch(_i2CTask)
                    {
                    case KillThreadDeviceTask _:
                        stop = true;
                        break;
                    default:
                        // Every task except a lock task holds the COM port lock for its own
                        // duration and releases it in finally, unless the lock was already held.
                        // Lock tasks change the lock state themselves.
                        var lockedByTask = false;
                        if(!(_i2CTask is LockI2CTask))
                        {
                            // When Lock was called earlier, the lock is already held, so
                            // lockedByTask stays false and the task leaves it held.
                            lockedByTask = !IsLocked;
                            LockMe();
                        }
                        try
                        {
                            switch(_i2CTask)
                            {
                            case ExecuteCommandsDeviceTask executeCommandsDeviceTask:
                                // The commands are copied into a list so the run splitting can
                                // index them.
                                UnsafeExecuteCommands(
                                    executeCommandsDeviceTask.Side,
                                    executeCommandsDeviceTask.Commands.ToList());
                                break;

                            case OpenDeviceTask _:
                                UnsafeOpen();
                                break;

                            case CloseDeviceTask _:
                                UnsafeClose();
                                break;

                            case LockI2CTask lockTask:
                                if(lockTask.LockAction)
                                {
                                    LockMe();
                                    break;
                                }
                                UnlockMe();
                                break;

                            case SetI2CSpeedDeviceTask setI2CSpeedDeviceTask:
                                SetHipro2Speed(
                                    setI2CSpeedDeviceTask.Side, setI2CSpeedDeviceTask.Speed);
                                break;
                            }

                        }
                        finally 
                        {
                            if(lockedByTask)
                            {
                                UnlockMe();
                            }
                        }
                        break;
                    }
                }
                catch(Exception ex)
                {
                    _logger.Warn(ex, $"Exception during Hipro communication: {ex.WalkInner()}");
                    // The caller reads this after _done and rethrows it; the loop goes on to wait
                    // for the next task.
                    _i2CTask.Exception = ex;
                }

                if(!stop)
                {
                    // _go is cleared before _done is set, so the loop waits for the next handoff
                    // instead of running the same task again.
                    _go = false;

                    // Signal completion
                    lock(_locker2)
                    {
                        _done = true;
                        Monitor.PulseAll(_locker2);
                    }
                }
            }
            // Runs after the kill task: it releases a held lock and, if still logged in, logs out
            // on the thread that logged in.
            UnsafeClose();
            _go = false;

            // Signal completion
            lock(_locker2)
            {
                _done = true;
                Monitor.PulseAll(_locker2);
            }


            _logger.Trace("ThreadProc: Exiting");
        }

        /// <summary>
        /// _locker guards the _go handoff to the worker, and _locker2 guards the _done reply to the
        /// caller.
        /// </summary>
        private readonly object _locker = new object();
        private readonly object _locker2 = new object();

        private bool _go;
        private bool _done;

        /// <summary>
        /// Caller side of the handoff. It needs _i2CTask set first, and every caller here holds
        /// _deviceLock. It starts the worker if needed, raises _go, lowers _done, then blocks until
        /// the worker sets _done. An exception stored on the task is rethrown through
        /// ExceptionDispatchInfo, which keeps its original stack trace.
        /// </summary>
        private void TransferTaskToHiproThread()
        {
            lock(_locker)
            {
                EnsureHiProThreadIsRunning();

                // Ask the threadproc to take the task:
                _go = true;
                // _done is cleared here, before the pulse, so the wait below cannot return on the
                // previous task's completion.
                _done = false;
                Monitor.PulseAll(_locker);
            }

            // Wait for thread to finish previous task:
            lock(_locker2)
            {
                while(!_done)
                {
                    Monitor.Wait(_locker2);
                }
            }
            if(_i2CTask?.Exception != null)
            {
                _logger.Error($"{DeviceName}: Exception during {_i2CTask.GetType()}: {_i2CTask.Exception.Message}");
                ExceptionDispatchInfo.Capture(_i2CTask.Exception).Throw();
            }
        }

        /// <summary>
        /// Selects the side once, then cuts the list into maximal runs of one command type and
        /// executes each run in order. For Send, Send, Receive, Send, the runs are [0,2), [2,3) and
        /// [3,4), and the last one runs after the loop. An unknown type throws as soon as the scan
        /// reaches it; by then only the runs closed by an earlier type change have run.
        /// </summary>
        private void UnsafeExecuteCommands(Side side, IReadOnlyList<I2CBatchCommand> commands)
        {
            SwitchToSelectedSide(side);

            var start = -1;
            var type = HiProCommand.Unset;
            for(var current = 0; current < commands.Count; ++current)
            {
                var t = commands[current] switch
                            {
                                I2CReceiveCommand _ => HiProCommand.Receive,
                                I2CSendCommand _ => HiProCommand.Send,
                                SetI2CSpeedCommand _ => HiProCommand.SetSpeed,
                                _ => throw new InvalidOperationException()
                            };
                if(t != type)
                {
                    type = t;
                    if(start == -1)
                    {
                        start = 0;
                    }
                    else
                    {
                        ExecuteCommands(commands, start, current);
                        start = current;
                    }
                }
            }

            if(start != commands.Count)
            {
                ExecuteCommands(commands, start, commands.Count);
            }
        }

        /// <summary>
        /// Locks or unlocks the COM port natively; a false result or any exception from the native
        /// call ends up as a CommunicationException.
        /// </summary>
        private void UnsafeLock(bool lockHipro)
        {
            if(_logger.IsTraceEnabled)
            {
                _logger.Trace($"{DeviceName}: UnsafeLock: {lockHipro}");
            }

            try
            {
                if(!(lockHipro ? UnsafeNativeMethods.LockComPort() : UnsafeNativeMethods.UnLockComPort()))
                {
                    throw new CommunicationException("Hipro failed to " + (lockHipro ? "lock" : "unlock"));
                }
            }
            catch(Exception ex)
            {
                throw new CommunicationException("Hipro failed to " + (lockHipro ? "lock" : "unlock"), ex);
            }
        }

        

        /// <summary>
        /// Idempotent, so the automatic per-task lock in ThreadProc and an explicit Lock can both
        /// call it.
        /// </summary>
        private void LockMe()
        {
            if(IsLocked)
            {
                return;
            }
            UnsafeLock(true);
            IsLocked = true;
        }

        void UnlockMe()
        {
            if(!IsLocked)
            {
                return;
            }

            UnsafeLock(false);
            IsLocked = false;
        }


        /// <summary>
        /// Releases a held COM port lock first, even when not logged in, then logs out only if a
        /// session exists.
        /// </summary>
        private void UnsafeClose()
        {
            UnlockMe();
            _logger.Debug("UnsafeClose: Logging out");
            if(!_loggedIn)
            {
                _logger.Trace("UnsafeClose: Not logged in");
                return;
            }

            Logout();
            _loggedIn = false;
        }

        /// <summary>
        /// The first call logs in with the worker thread's hash code as handle, then runs a chain
        /// of setup steps in which each runs only if every earlier one returned true; any false
        /// result throws. A later call while logged in only checks the session with LoggedIn and,
        /// on failure, clears _loggedIn and throws.
        /// </summary>
        private void UnsafeOpen()
        {
            var result = true;

            if(!_loggedIn)
            {
                _logger.Trace("UnsafeOpen: Logging in");
                var currentThread = Thread.CurrentThread;
                _loginHandle = currentThread.GetHashCode();

                var port = "";
                var baudRate = "";
                var speed = "";
                // These defaults apply if the configuration or the ini file cannot be read; an
                // error partway through keeps the values already read.
                var inputThresholdVoltage = VoltsToOffset(InputThresholdVolts);
                var highSpec = HiproHighSpec;
                var defaultUseUsb = true;
                var defaultComPort = false;

                try
                {
                    var settings = RatatoskConfiguration.TryGetSettings(@"CyveZo.Ratatosk.Communication.HiPro.Contracts");
                    if(settings != null)
                    {
                        inputThresholdVoltage = VoltsToOffset(settings.Value<long>("HiproInputThresholdVoltage"));
                        highSpec = settings.Value<byte>("HiproHighSpec");
                        speed = settings.Value<string>("HiproSpeedSettings");
                        
                        // The ini file in the Windows directory is read only when the
                        // configuration section exists. GetPrivateProfileString returns the number
                        // of characters copied, so 0 means the key is missing or empty, and the
                        // default stays.
                        var windir = Environment.ExpandEnvironmentVariables("%Windir%");
                        var buff = new StringBuilder(1024);
                        if(SafeNativeMethods.GetPrivateProfileString("Settings", "UseUSB", "", buff, (uint) buff.Capacity, windir + "\\Hipro.ini") > 0)
                        {
                            // Only a case-insensitive "yes" keeps USB; any other value selects the
                            // COM port path.
                            defaultUseUsb = buff.ToString().ToLowerInvariant() == "yes";
                        }
                        if(!defaultUseUsb)
                        {
                            if(SafeNativeMethods.GetPrivateProfileString("Settings", "COMPort", "", buff, (uint) buff.Capacity, windir + "\\Hipro.ini") > 0)
                            {
                                port = buff.ToString().Trim();
                            }
                            if(SafeNativeMethods.GetPrivateProfileString("Settings", "Baudrate", "", buff, (uint) buff.Capacity, windir + "\\Hipro.ini") > 0)
                            {
                                baudRate = buff.ToString().Trim();
                            }
                            defaultComPort = true;
                        }
                    }
                }
                catch(Exception ex)
                {
                    _logger.Warn($"Failed to open HiPro: {ex.WalkInner()}");
                    // Ignore: Just use defaults if reading from config settings failed
                }
                // COM settings are rewritten only for a COM port setup whose configured speed
                // string is set and differs from the ini baud rate string.
                if(!defaultUseUsb && defaultComPort && speed != "" && baudRate != speed)
                {
                    result = SetComSettings(port + "," + speed, false);
                }
                if(result)
                {
                    result = Login(_loginHandle);
                }
                if(result)
                {
                    result = SetHIInterfaceToDefault();
                }
                if(result)
                {
                    result = SetEnable50mAbat(true);
                }
                if(result)
                {
                    // Both channels get the same voltage, threshold, pin 3 and pin 4 specs and
                    // line pattern, the left-only channel first and the right-only channel second.
                    result = SetSelectedHI(HIPROCHANNEL.BOTH_LEFT_ONLY);
                }
                if(result)
                {
                    result = SetOutputVoltage(HiproOutVoltage);
                }
                if(result)
                {
                    result = SetInputThresholdVoltage(inputThresholdVoltage);
                }
                if(result)
                {
                    result = SetOutput3Specification(Pin4AsDataPin, highSpec, 0x01);
                }
                if(result)
                {
                    result = SetOutput4Specification(Pin4AsDataPin, highSpec, 0x01);
                }
                if(result)
                {
                    result = SetOutputDataLines(BothPinsHigh);
                }
                if(result)
                {
                    result = SetSelectedHI(HIPROCHANNEL.BOTH_RIGHT_ONLY);
                }
                if(result)
                {
                    result = SetOutputVoltage(HiproOutVoltage);
                }
                if(result)
                {
                    result = SetInputThresholdVoltage(inputThresholdVoltage);
                }
                if(result)
                {
                    result = SetOutput3Specification(Pin4AsDataPin, highSpec, 0x01);
                }
                if(result)
                {
                    result = SetOutput4Specification(Pin4AsDataPin, highSpec, 0x01);
                }
                if(result)
                {
                    result = SetOutputDataLines(BothPinsHigh);
                }
                // Reset on success and failure alike, so the next transfer reprograms the com spec
                // and the timeout.
                _lastUsedSlaveAddress = 0xFF;   // Initialize to unknown address value
                if(!result)
                {
                    throw new CommunicationException(Resources.CommunicationDeviceOpenFail, DeviceName);
                }
                // Setup ends with the right-only channel selected, and the cache must match that.
                _currentlySelectedSide = HIPROCHANNEL.BOTH_RIGHT_ONLY;
                _loggedIn = true;
            }
            else
            {
                result = LoggedIn(_loginHandle);
                if(result)
                {
                    return;
                }
                _loggedIn = false;
                throw new CommunicationException(Resources.CommunicationDeviceOpenFail, DeviceName);
            }
        }

        /// <summary>
        /// Maps the value linearly so that 0 gives 128 and 300 gives 0. With 120: 120/100*128/3 is
        /// 51.2, minus 128 is -76.8, negated is 76.8, and the byte cast truncates it to 76.
        /// </summary>
        private static byte VoltsToOffset(long volts)
        {
            return (byte) -((volts/100f*128/3) - 128);
        }

        /// <summary>
        /// Reads count bytes from one address into array at offset. Each attempt selects the side
        /// and address again and enables I/O. Any failure other than WindowsCommunicationException
        /// is dropped and retried after 1 ms until RetryTimeout has passed since the first attempt;
        /// the final exception does not carry the last cause.
        /// </summary>
        private void UnsafeReceive(Side side, byte address, byte[] array, int offset, int count)
        {
            void Receive()
            {
                SwitchToSelectedSide(side);
                SetIicSlaveAddress(address);

                EnableIo();

                using(var bitstream = new BITSTREAM(count))
                {
                    var answer = HIPROANSWER.UNKNOWN_KOMANDO; // It is essential for driver that value is initialised to 255,
                    if(!StartIICRead((ushort) count, ref answer))
                    {
                        throw new CommunicationException(side, "{0} Failure {1}", DeviceName, "StartIICRead");
                    }

                    switch(answer)
                    {
                    // An input or output error answer is reported as a timeout of StartIICRead.
                    case HIPROANSWER.INPUT_ERROR:
                    case HIPROANSWER.OUTPUT_ERROR:
                        throw new CommunicationException(side, OperationTimeoutMessage, "StartIICRead");
                    case HIPROANSWER.COMMAND_OK:
                        if(!GetInputData(bitstream))
                        {
                            throw new CommunicationException(side, "{0} Failure {1}", DeviceName, "GetInputData(stage0)");
                        }

                        // Copies from the bitstream's native buffer straight into the caller's
                        // array.
                        Marshal.Copy(bitstream.DataBlock, array, offset, count);
                        break;

                    // ReSharper disable RedundantCaseLabel
                    case HIPROANSWER.NO_HEARING_INSTRUMENT:
                    case HIPROANSWER.UNKNOWN_KOMANDO:
                    default:
                        throw new CommunicationException(side, "{0} Failure {1}", DeviceName, "StartIICRead");
                        // ReSharper restore RedundantCaseLabel
                    }
                }
            }
            // The do-while runs at least one attempt even if the clock has already moved past the
            // window.
            var start = DateTime.Now;
            do
            {
                try
                {
                    Receive();
                }
                catch(WindowsCommunicationException)
                {
                    throw;
                }
                catch
                {
                    Thread.Sleep(1);
                    continue;
                }
                return;
            } while((DateTime.Now - start).TotalMilliseconds < RetryTimeout.TotalMilliseconds);

            throw new CommunicationException("Receive command has failed after full timeout and retries for {0} HI", side);
        }

        /// <summary>
        /// Reapplies the stored speed for a side. Side.Right reads _lastLeftSpeed, the field
        /// SetHipro2Speed writes for Side.Right, and the value passes through SetHipro2Speed, which
        /// writes that field again with the same value.
        /// </summary>
        void SetLastHipro2Speed(Side side)
        {
            SetHipro2Speed(side, side == Side.Right ? _lastLeftSpeed : _lastRightSpeed);
        }

        /// <summary>
        /// Does nothing when GetDeviceType reports false. Otherwise it maps the speed to a timing
        /// value, records it for the side and applies it with SetHighSpeedTimingSpec; an unmapped
        /// speed uses LegacyI2CSpeed with useDefault true. Every exception, including ones from the
        /// native calls, is only logged at debug level.
        /// </summary>
        void SetHipro2Speed(Side side, I2CSpeed speed)
        {
            try
            {
                var type = false;
                GetDeviceType(ref type);

                if(!type)
                {
                    //Hipro1
                    return;
                }

                var speedSetting = LegacyI2CSpeed;
                var useDefault = true;
                switch(speed)
                {
                case I2CSpeed.HighSpeed:
                    speedSetting = HighI2CSpeed;
                    useDefault = false;
                    break;
                case I2CSpeed.LowSpeed:
                    speedSetting = LowI2CSpeed;
                    useDefault = false;
                    break;
                case I2CSpeed.MediumHighSpeed:
                    speedSetting = MediumHighI2CSpeed;
                    useDefault = false;
                    break;
                case I2CSpeed.UltraSpeed:
                    speedSetting = UltraI2CSpeed;
                    useDefault = false;
                    break;
                }

                // The speed is stored before the timing call, so it is kept even if that call
                // throws.
                if(side == Side.Right)
                {
                    _lastLeftSpeed = speed;
                }
                else
                {
                    _lastRightSpeed = speed;
                }

                SetHighSpeedTimingSpec(speedSetting, useDefault);
            }
            catch
            {
                _logger.Debug("SetHipro2Speed failed");
            }
        }

#endregion


        /// <summary>
        /// Closes once under _deviceLock, ignoring any close error, and marks the driver disposed,
        /// so Execute and SetI2CSpeedCore refuse to run until Open clears the flag again.
        /// </summary>
        public void Dispose()
        {
            _logger.Debug("Hipro: Dispose");
            lock(_deviceLock)
            {
                if(_disposed)
                {
                    return;
                }

                try
                {
                    Close();
                }
                catch
                {
                    // Ignore: No-op
                }
                _disposed = true;
            }
        }

        private bool _disposed;
        /// <summary>
        /// Finalization goes through the same Dispose path.
        /// </summary>
        ~HiProDriver()
        {
            Dispose();
        }
    }
}
