/*
 * Runs the sending side of an HCI link on a worker thread. It waits for the communication
 * manager's send signal, then drains two queues reached through delegates, writing each item to
 * the device with its packet type byte prepended. Queued ACL data is tried before queued commands,
 * and both queues are checked again after every single write, so data that arrives between
 * commands goes out next. Commands learn the outcome of their write through SignalAfterSend. The
 * worker's cancellation token is forwarded to a private token source that the manager also
 * watches, and the shared CountdownEvent is raised on entry and signalled on exit so shutdown can
 * wait for this thread.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Manager
{
    internal sealed class SenderThread : WorkerThreadBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IDeviceIoWrapper _deviceIoWrapper;
        private readonly IDevice _device;
        private readonly CountdownEvent _closeDownEvent;
        private readonly ICommunicationManager _communicationManager;
        private readonly IPerfCounterHelper _perfCounterHelper;
        private readonly CancellationTokenSource _privateCts;
        private bool _disposed;

        public delegate byte[] TryGetDataFromDataQueueDelegate();
        /// <summary>
        /// Returns the next ACL payload without its type byte, or null when nothing is queued.
        /// </summary>
        public TryGetDataFromDataQueueDelegate TryGetDataFromDataQueue;

        public delegate CommandToSend TryGetDataFromCommandQueueDelegate();
        /// <summary>
        /// Returns the next command, or null; each command returned is disposed once it has been
        /// sent and its callback has run.
        /// </summary>
        public TryGetDataFromCommandQueueDelegate TryGetDataFromCommandQueue;

        public delegate string GetCommandOpcodeDelegate(ushort opcodeValue, byte[] fullBuffer, int index);
        /// <summary>
        /// Optional formatter that turns an opcode into log text; a null return falls back to a hex
        /// form.
        /// </summary>
        public GetCommandOpcodeDelegate GetCommandOpcode;

        public SenderThread(IDevice device, CountdownEvent closeDownEvent, ICommunicationManager communicationManager, IPerfCounterHelper perfCounterHelper, IDeviceIoWrapper deviceIoWrapper)
        {
            _device = device.ThrowIfNull("device");
            _closeDownEvent = closeDownEvent.ThrowIfNull("closeDownEvent");
            _communicationManager = communicationManager.ThrowIfNull("communicationManager");
            _perfCounterHelper = perfCounterHelper.ThrowIfNull("perfCounterHelper");
            _deviceIoWrapper = deviceIoWrapper.ThrowIfNull("deviceIoWrapper");
            _privateCts = new CancellationTokenSource();
        }

        protected override void WorkerMethod(CancellationToken cancellationToken, bool restartedFromException)
        {
            Thread.CurrentThread.Name = "HCI Sender Thread";
            if (GlobalThreadSettings.ReaderThreadPriority != ThreadPriority.Normal)
            {
                Thread.CurrentThread.Priority = GlobalThreadSettings.WriterThreadPriority;
            }
            Logger.Debug("Writer Thread priority: {0}", Thread.CurrentThread.Priority);
            // Raised here and signalled in the finally block, so the count stays balanced whether
            // the loop ends normally, by cancellation or by an exception.
            _closeDownEvent.SafeAddCount(1);

            // Maps the worker token onto the private source, whose token is what the manager and
            // the loop condition watch.
            cancellationToken.Register(CancelSenderThreadCallback);

            Logger.Debug("SenderThread is running");
            try
            {
                _communicationManager.SetCancellationToken(_privateCts.Token);
                while (!_privateCts.Token.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // A false return from the manager ends the loop the same way cancellation
                    // does.
                    if (!_communicationManager.WaitSendEvent())
                    {
                        break;
                    }

                    // Each pass sends at most one item; the loop ends only when both queues return
                    // nothing, so a single signal can flush many queued items.
                    while (true)
                    {
                        // send HCI data before HCI commands (data has higher priority)
                        bool yield = TryProcessData();
                        if (!yield)
                        {
                            yield = TryProcessCommands();
                        }
                        if (!yield)
                        {
                            break;
                        }
                    }
                }
                Logger.Debug("SenderThread: Cancellation signalled. Exiting!");
            }
            catch (OperationCanceledException)
            {
                Logger.Debug("SenderThread: Cancellation signalled (ex). Exiting!");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in SenderThread ({0})", ex.Message);
                // Rethrown with its original stack, so the base class decides whether the worker
                // restarts.
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
            finally
            {
                Logger.Debug("Shutdown SenderThread");
                _closeDownEvent.SafeSignal(1);
            }
        }

        private void CancelSenderThreadCallback()
        {
            // Skipped after Dispose, because the private source has been disposed by then.
            if (!_disposed)
            {
                Logger.Debug("CancelSenderThreadCallback()");
                _privateCts.SafeCancel();
            }
        }

        private bool TryProcessData()
        {
            var dataHandler = TryGetDataFromDataQueue;
            var data = dataHandler?.Invoke();
            if (data == null)
            {
                return false;
            }

            var actualDataBuffer = PackingHelpers.Combine((byte)HciPacketType.AclData, data);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("#HCICOM# #SEND# HCI Send Data:\r\n{0}", actualDataBuffer.DebugBufferToString());
                Logger.Debug("#SPECIAL# SEND {0}", DataLogMapper.SendHci(actualDataBuffer));
            }

            try
            {
                WriteToDevice(actualDataBuffer);

                _perfCounterHelper.Att_IncrPacketsSend();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in Write (TryProcessData) ({0})", ex.Message);
            }

            // Returns true even when the write failed: the payload was already dequeued, so it is
            // dropped after logging and the loop moves on to the next item.
            return true;
        }

        private bool TryProcessCommands()
        {
            var commandsHandler = TryGetDataFromCommandQueue;
            if (commandsHandler == null)
            {
                return false;
            }

            using (var dataElementToSend = commandsHandler())
            {
                if (dataElementToSend == null)
                {
                    Logger.Trace("txEvent was signalled but no data or command to send!");
                    return false;
                }
                var data = dataElementToSend.Data;

                var actualDataBuffer = PackingHelpers.Combine((byte)HciPacketType.Command, data);
                if (Logger.IsDebugEnabled)
                {
                    var commandText = GetSendCommandText(actualDataBuffer);
                    Logger.Debug("#HCICOM# #SEND# HCI Send Command{0} (id: {1}):\r\n{2}", commandText, dataElementToSend.Identifier, actualDataBuffer.ToHexString(false));
                }

                // Write errors are caught so that the callback still hears the outcome, with false
                // meaning the bytes may not have reached the device.
                bool success = true;
                try
                {
                    WriteToDevice(actualDataBuffer);
                }
                catch (Exception swex)
                {
                    Logger.Error(swex, "Exception in Write (TryProcessCommands) {0}", swex.Message);
                    success = false;
                }
              
                // Signal that we have sent a command ..
                try
                {
                    dataElementToSend.SignalAfterSend?.Invoke(success);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Exception in Command's custom Signal handler ({dataElementToSend.Opcode}(success:{success})) : {ex.Message}");
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void WriteToDevice(byte[] actualDataBuffer)
        {
            _deviceIoWrapper.Write(_device, actualDataBuffer);
        }

        private string GetSendCommandText(byte[] data)
        {
            // At least three bytes are needed: the type byte at index 0 and the two opcode bytes
            // at 1 and 2.
            if (data.Length > 2)
            {
                var opcodeValue = BitConverter.ToUInt16(data, 1);
                var opcodeText = GetCommandOpcodeText(opcodeValue, data);
                return " (" + opcodeText + ")";
            }
            return string.Empty;
        }

        private string GetCommandOpcodeText(ushort opcodeValue, byte[] fullBuffer)
        {
            var handler = GetCommandOpcode;
            if (handler != null)
            {
                // The formatter gets the whole buffer and offset 4, which is past the type byte,
                // the two opcode bytes and the parameter length byte of an HCI command.
                var text = handler(opcodeValue, fullBuffer, 4);
                if (text != null)
                {
                    return text;
                }
            }
            // For example 0x0C03 prints as "Opcode : 0x0C03"; X2 pads only to two digits, so
            // 0x0003 prints as 0x03.
            return $"Opcode : 0x{opcodeValue:X2}";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                // The flag is set before the private source is disposed so the cancellation
                // callback can skip it; clearing the delegates makes both queue readers report
                // nothing from here on.
                _disposed = true;
                TryGetDataFromDataQueue = null;
                TryGetDataFromCommandQueue = null;
                GetCommandOpcode = null;
                _privateCts.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
