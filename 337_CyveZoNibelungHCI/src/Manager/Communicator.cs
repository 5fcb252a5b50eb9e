/*
 * Connects an HCI device to the rest of the stack, handling traffic in both directions. Outgoing
 * commands go to the command manager and outgoing ACL data to the communication manager's send
 * queue; the sender thread pulls both back out through the two TryGetFrom callbacks. The reader
 * thread hands received events, LE meta events and ACL data to callbacks here. Each callback wraps
 * the packet in an IncomingEvent or IncomingData object and queues it on one of two blocking
 * collections, each drained by its own background thread that calls Dispatch. The constructor
 * starts the sender and both dispatch threads, but nothing is read until StartReader is called.
 * Shutdown uses one cancellation token and one CountdownEvent handed to every thread; Dispose
 * cancels the token and waits on the countdown.
 */
using System;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.HCI.Manager.Event;
using CyveZo.Nibelung.HCI.Manager.PackageReader;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace CyveZo.Nibelung.HCI.Manager
{
    /// <summary>
    /// Base for a queued received event, holding the dispatcher it will be handed to, its payload
    /// and its packet info. Subclasses set EventCode, and Dispatch is called by the event dispatch
    /// thread after the item is dequeued.
    /// </summary>
    internal abstract class IncomingEvent : IEventAndDataDispatch
    {
        protected IHciEventDispatcher HciEventDispatcher { get; }
        /// <summary>
        /// InterceptHciEvent compares this against LeMetaEvent to decide which interceptor method
        /// judges the event.
        /// </summary>
        public HciEvent EventCode { get; protected set; }
        public byte[] Data { get; }
        protected IncomingPacketInfo PacketInfo { get; }

        protected IncomingEvent(IHciEventDispatcher hciEventDispatcher, byte[] data, IncomingPacketInfo packetInfo)
        {
            HciEventDispatcher = hciEventDispatcher;
            Data = data;
            PacketInfo = packetInfo;
        }

        public abstract void Dispatch();
    }

    internal class IncomingHciEvent : IncomingEvent
    {
        public IncomingHciEvent(IHciEventDispatcher hciEventDispatcher, HciEvent eventCode, byte[] data, IncomingPacketInfo packetInfo)
            : base(hciEventDispatcher, data, packetInfo)
        {
            EventCode = eventCode;
        }

        public override void Dispatch()
        {
            HciEventDispatcher.ProcessHCIEvent(EventCode, Data, PacketInfo);
        }

        public override string ToString()
        {
            return string.Format("HciEvent: {0}", EventCode);
        }
    }

    internal class IncomingHciLeMetaEvent : IncomingEvent
    {
        public HciLeMetaEvent SubEventCode { get; }

        public IncomingHciLeMetaEvent(IHciEventDispatcher hciEventDispatcher, HciLeMetaEvent subEventCode, byte[] data, IncomingPacketInfo packetInfo)
            : base(hciEventDispatcher, data, packetInfo)
        {
            // Because this is set to LeMetaEvent, InterceptHciEvent sends the item to
            // AllowHciLeMetaEvent, which reads the subevent from Data[0] rather than from
            // SubEventCode.
            EventCode = CyveZo.Nibelung.Core.Domain.HciEvent.LeMetaEvent;
            SubEventCode = subEventCode;
        }

        public override void Dispatch()
        {
            HciEventDispatcher.ProcessHCILeMetaEvent(SubEventCode, Data, PacketInfo);
        }

        public override string ToString()
        {
            return string.Format("HcILeMetaEvent: {0}", SubEventCode);
        }
    }

    /// <summary>
    /// Base for queued received ACL data. Data and PacketInfo stay protected because only Dispatch
    /// forwards them.
    /// </summary>
    internal abstract class IncomingData : IEventAndDataDispatch
    {
        protected IHciDataDispatcher HciDataDispatcher { get; }
        protected byte[] Data { get; }
        protected IncomingPacketInfo PacketInfo { get; }

        protected IncomingData(IHciDataDispatcher hciDataDispatcher, byte[] data, IncomingPacketInfo packetInfo)
        {
            HciDataDispatcher = hciDataDispatcher;
            Data = data;
            PacketInfo = packetInfo;
        }

        public abstract void Dispatch();
    }

    /// <summary>
    /// Created for ACL packets on connection handle 0, and dispatched to ProcessHCIEchoData.
    /// </summary>
    internal class IncomingHCIEchoData : IncomingData
    {
        public IncomingHCIEchoData(IHciDataDispatcher hciDataDispatcher, byte[] data, IncomingPacketInfo packetInfo)
            : base(hciDataDispatcher, data, packetInfo)
        {
        }

        public override void Dispatch()
        {
            HciDataDispatcher.ProcessHCIEchoData(Data, PacketInfo);
        }
    }

    /// <summary>
    /// Created for ACL packets on any other handle. It keeps the handle and packet boundary flags
    /// so ProcessL2CAPData can pass them to the L2CAP receiver.
    /// </summary>
    internal class IncomingHCIChannelData : IncomingData
    {
        private readonly ConnectionHandle _connectionHandle;
        private readonly AclPacketBoundaryFlags _pbFlags;

        public IncomingHCIChannelData(IHciDataDispatcher hciDataDispatcher, ConnectionHandle connectionHandle, AclPacketBoundaryFlags pbFlags, byte[] data, IncomingPacketInfo packetInfo)
            : base(hciDataDispatcher, data, packetInfo)
        {
            _connectionHandle = connectionHandle;
            _pbFlags = pbFlags;
        }

        public override void Dispatch()
        {
            HciDataDispatcher.ProcessL2CAPData(Data, _connectionHandle, _pbFlags, PacketInfo);
        }
    }

    /// <summary>
    /// Because the class implements IHciDataDispatcher itself, the data items it queues are
    /// dispatched back into its own ProcessL2CAPData and ProcessHCIEchoData.
    /// </summary>
    internal class Communicator : ICommunicator, IDisposable, IHciDataDispatcher
    {
        #region Fields (private)

        private readonly static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Passed to both device timeout setters in GetMaxCloseDowntime; only the values they
        /// return are used.
        /// </summary>
        private static readonly TimeSpan ReadCurrentTimeoutValue = TimeSpan.FromTicks(-1);
        /// <summary>
        /// Taken from _cancellationTokenSource and given to the reader, the sender and both
        /// dispatch loops. Cancelling it in Dispose ends their consuming enumerations.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly ICommandManager _commandManager;
        private readonly IEventManager _eventManager;
        private readonly IHciEventSender _hciEventSender;
        private readonly ICommunicationManager _communicationManager;
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// These flags are written by DispatchThread through its out parameter, which refers to the
        /// field itself. They are read only by GetRunningThreadsString for the shutdown report.
        /// </summary>
        private bool _dispatchDataRunning;
        private bool _dispatchEventsRunning;
        private IL2CapReceiver _l2CapReceiver;
        /// <summary>
        /// Stays null until SetSupportedCommands is called; while null, CheckCommandsSupported lets
        /// every opcode through.
        /// </summary>
        private ISupportedCommands _supportedCommands;
        private bool _disposed;

        /// <summary>
        /// Only one thread consumes this collection, so events are dispatched one at a time in the
        /// order they were queued, independently of the data queue.
        /// </summary>
        private readonly BlockingCollection<IncomingEvent> _dispatchEventCollection;

        /// <summary>
        /// Has its own consumer thread, so slow L2CAP handling does not delay event dispatch.
        /// </summary>
        private readonly BlockingCollection<IncomingData> _dispatchDataCollection;
        private readonly ReaderThread _readerThread;
        private readonly SenderThread _senderThread;
        /// <summary>
        /// Set to the larger device timeout plus two seconds; this is the longest time Dispose
        /// waits for threads to deregister.
        /// </summary>
        private readonly TimeSpan _maxCloseDownWaitTime;

        #endregion Fields (private)
        #region Properties (public)

        /// <summary>
        /// When set, every received HCI event is checked against it before being queued, and
        /// rejected events are dropped.
        /// </summary>
        private IEventInterceptor _eventInterceptor;

        public IEventInterceptor EventInterceptor
        {
            get => _eventInterceptor;
            set
            {
                Logger.Debug(value == null ? $"EventInterceptor cleared" : $"EventInterceptor set up");
                _eventInterceptor = value;
            }
        }

        private IDevice _device;
        private IDeviceIoWrapper _deviceIoWrapper;
        private readonly IHciEvents _hciEvents;

        public IDevice Device
        {
            get => _device;
            private set => _device = value;
        }

        public int FreeCommandBuffers => _commandManager.FreeCommandBuffers;
        public IHciEvents HciEvents => _hciEvents;

        #endregion Properties (public)

        #region Constructors (public)

        public Communicator(IDevice device, IHciEvents hciEvents, IHciEventSender hciEventSender,
            ICommunicationManager communicationManager, ICommandManager commandManager, IEventManager eventManager,
            NibelungOptions options, IPerfCounterHelper perfCounterHelper, IDeviceIoWrapper deviceIoWrapper, IBlePackageReader blePackageReader)
        {
            // These four arguments are checked first because they are used only while the threads
            // are built.
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (perfCounterHelper == null) throw new ArgumentNullException(nameof(perfCounterHelper));
            if (deviceIoWrapper == null) throw new ArgumentNullException(nameof(deviceIoWrapper));
            if (blePackageReader == null) throw new ArgumentNullException(nameof(blePackageReader));

            Logger.Debug("");
            Logger.Debug("=================== Constructing Communicator =================== ");

            Logger.Debug("Using IO Wrapper: {0}", deviceIoWrapper.GetType().Name);

            // The source is created before any thread object, so every thread receives the same
            // token.
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            Device = device ?? throw new ArgumentNullException(nameof(device));
            _hciEvents = hciEvents ?? throw new ArgumentNullException(nameof(hciEvents));
            _hciEventSender = hciEventSender ?? throw new ArgumentNullException(nameof(hciEventSender));
            _communicationManager = communicationManager ?? throw new ArgumentNullException(nameof(communicationManager));
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            _eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));

            _dispatchEventCollection = new BlockingCollection<IncomingEvent>();
            _dispatchDataCollection = new BlockingCollection<IncomingData>();

            // The reader's callbacks run on the reader thread and only log and enqueue; the
            // handlers themselves run later on the dispatch threads. _closeDownEvent is already
            // usable here because field initializers run before the constructor body.
            _readerThread = new ReaderThread(Device, _closeDownEvent, perfCounterHelper, deviceIoWrapper, blePackageReader)
            {
                L2CAPDataReceived = L2CAPDataReceived,
                HciEventReceived = HciEventReceived,
                HciLeMetaEventReceived = HciLeMetaEventReceived,
                CancellationToken = _cancellationToken
            };

            // The sender pulls commands and data through these delegates, and the event manager
            // supplies the opcode text it uses.
            _senderThread = new SenderThread(Device, _closeDownEvent, communicationManager, perfCounterHelper, deviceIoWrapper)
            {
                TryGetDataFromCommandQueue = TryGetFromCommandQueue,
                TryGetDataFromDataQueue = TryGetFromDataQueue,
                GetCommandOpcode = eventManager.GetRegisteredOpcodeText_Send,
                CancellationToken = _cancellationToken
            };

            // Calls the device's timeout setters, so it runs after both thread objects are
            // configured but before any thread is started.
            _maxCloseDownWaitTime = GetMaxCloseDowntime(Device);
            Logger.Debug("MaxCloseDownWaitTime set to {0}", _maxCloseDownWaitTime);

            // The reader is not started here; until StartReader is called, no incoming packet
            // reaches the queues.
            StartDispatchThreads();
            StartSender();
        }

        #endregion Constructors (public)

        #region Methods (public)

        private readonly TimeSpan _threadStartMaxWaitTime = TimeSpan.FromSeconds(5);
        private readonly TimeSpan _threadStopMaxWaitTime = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Starts at 1, which stands for Dispose's own signal. Each dispatch thread adds one on
        /// start and signals on exit, and the same event is handed to the reader and sender
        /// threads. Dispose's wait ends only when the count reaches zero.
        /// </summary>
        private readonly CountdownEvent _closeDownEvent = new CountdownEvent(1);

        public bool StartReader()
        {
            Logger.Debug("StartReader()");
            // An already running reader returns true without restarting. Otherwise the result is
            // whether the thread started within five seconds.
            return IsReaderRunning || _readerThread.StartThreadWait(_threadStartMaxWaitTime);
        }

        public bool StopReader()
        {
            Logger.Debug("StopReader()");
            // Starts as true, so a reader that was not running counts as successfully stopped.
            var retval = true;

            var sw = System.Diagnostics.Stopwatch.StartNew();
            if (IsReaderRunning)
            {
                retval = _readerThread.StopThreadWait(_threadStopMaxWaitTime);

                if (!retval)
                {
                    Logger.Error("Error stopping ReaderThread");
                }
            }

            Logger.Debug($"StopReader() - runtime: {sw.ElapsedMilliseconds}ms");
            return retval;
        }

        private void StartSender()
        {
            Logger.Debug("StartSender()");
            // Unlike StartReader, the result of starting is not returned to the caller.
            if (!_senderThread.IsRunning)
            {
                _senderThread.StartThreadWait(_threadStartMaxWaitTime);
            }
        }

        public bool IsReaderRunning => _readerThread.IsRunning;

        public void ResetFreeCommandBuffers()
        {
            Logger.Debug("ResetFreeCommandBuffers()");
            _commandManager.ResetFreeCommandBuffers();
        }

        public void CancelAllCommandsForConnection(int connectionHandleValue, byte hciErrorCode)
        {
            _commandManager.CancelAllCommandsForConnection(connectionHandleValue, hciErrorCode);
        }

        public SendResult<T> SendCommand<T>(CommandOpcode opcode, byte[] data, TimeSpan? timeout = null)
            where T : CommandResponseBase
        {
            // The opcode is checked before the command manager sees it, so unsupported commands
            // are never queued.
            CheckCommandsSupported(opcode);
            // Passes a connection handle value of -1; the other overload lets the caller choose
            // it.
            return _commandManager.SendCommand<T>(opcode, data, -1, timeout);
        }

        public SendResult<T> SendCommand<T>(CommandOpcode opcode, byte[] data, int connectionHandleValue,
            TimeSpan? timeout = null, string extraInfo = null, CustomAfterSendHandler customAfterSendHandler = null)
            where T : CommandResponseBase
        {
            CheckCommandsSupported(opcode);
            return _commandManager.SendCommand<T>(opcode, data, connectionHandleValue, timeout, extraInfo, customAfterSendHandler);
        }

        public PendingCommand PrepareSecondaryResponse(CommandOpcode commandOpcode, int connectionHandleValue)
        {
            return _commandManager.PrepareSecondaryResponse(commandOpcode, connectionHandleValue);
        }

        public void SendData(ConnectionHandle connectionHandle, byte[] data, IL2CapEvent signalSendAckIl2CapEvent, bool ownsEvent, int customPduSize = -1)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            // -1 selects the communication manager's MaxDataPacketLength, and any other value
            // overrides it. For example, customPduSize 27 gives a length of 27, and the log marks
            // it "(custom)".
            var maxDataPacketLength = customPduSize == -1 ? _communicationManager.MaxDataPacketLength : customPduSize;

            // The hex dump of the payload is built only when Debug logging is enabled.
            if (Logger.IsDebugEnabled)
            {
                var pduText = $"PDU Size: {maxDataPacketLength}" + (customPduSize != -1 ? " (custom)" : string.Empty);
                Logger.Debug("SendData(Connection Handle: {0}, Data: {1}, Ack: {2}, {3})", connectionHandle, data.ToHexString(false), signalSendAckIl2CapEvent != null ? "Yes" : "No", pduText);
            }

            // Length, handle, payload and acknowledgement event travel together in one DataToSend,
            // which the sender thread later reaches through GetDataToSend in TryGetFromDataQueue.
            var dataToSend = new DataToSend(maxDataPacketLength, connectionHandle, data, signalSendAckIl2CapEvent, ownsEvent);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Enqueuing package to send: {dataToSend}");
            }

            _communicationManager.PutInSendQueue(dataToSend);
        }

        /// <summary>
        /// Enqueues exactly as SendData does, all before the first await. The returned task is
        /// already complete once the item is queued; it does not wait for transmission.
        /// </summary>
        public async Task SendDataAsync(ConnectionHandle connectionHandle, byte[] data, IL2CapEvent signalSendAckIl2CapEvent, bool ownsEvent, int customPduSize = -1)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            var maxDataPacketLength = customPduSize == -1 ? _communicationManager.MaxDataPacketLength : customPduSize;

            if (Logger.IsDebugEnabled)
            {
                var pduText = $"PDU Size: {maxDataPacketLength}" + (customPduSize != -1 ? " (custom)" : string.Empty);
                Logger.Debug("SendDataAsync(Connection Handle: {0}, Data: {1}, Ack: {2}, {3})", connectionHandle, data.ToHexString(false), signalSendAckIl2CapEvent != null ? "Yes" : "No", pduText);
            }

            var dataToSend = new DataToSend(maxDataPacketLength, connectionHandle, data, signalSendAckIl2CapEvent, ownsEvent);
            Logger.Debug($"Enqueuing package to send: {dataToSend}");

            _communicationManager.PutInSendQueue(dataToSend);

            await Task.CompletedTask;
        }

        public void SetSupportedCommands(ISupportedCommands supportedCommands)
        {
            // Null is rejected, so once a command set is installed, checking cannot be switched
            // off through this method.
            _supportedCommands = supportedCommands ?? throw new ArgumentNullException(nameof(supportedCommands));
        }

        public void SetL2CapReceiver(IL2CapReceiver l2CapReceiver)
        {
            _l2CapReceiver = l2CapReceiver ?? throw new ArgumentNullException(nameof(l2CapReceiver));
        }

        private void CheckCommandsSupported(CommandOpcode opcode)
        {
            // Copied to a local so the null check and the IsCommandSupported call use the same
            // reference even if another thread replaces it in between.
            var supportedCommands = _supportedCommands;
            if (supportedCommands != null && !supportedCommands.IsCommandSupported(opcode))
            {
                HciExceptionHelpers.LogThrowHciCommandException(Logger, nameof(CheckCommandsSupported), opcode, "CheckCommandsSupported: Command {0} not supported", opcode);
            }
        }

        /// <summary>
        /// Called from the sender thread. It returns the raw bytes of the next queued data item, or
        /// null when the communication manager has none.
        /// </summary>
        private byte[] TryGetFromDataQueue()
        {
            var dataToSend = _communicationManager.GetDataToSend();
            if (dataToSend != null)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"TryGetFromDataQueue: Returning data to send: {LoggingHelpers.DebugBufferToString(dataToSend.Data)}");
                }

                return dataToSend.Data;
            }

            Logger.Trace("TryGetFromDataQueue: Returning *NO* data to send");
            return null;
        }

        /// <summary>
        /// Called from the sender thread; it returns whatever the command manager has queued next.
        /// </summary>
        private CommandToSend TryGetFromCommandQueue()
        {
            return _commandManager.GetCommandToSend();
        }

        #endregion Methods (public)
        #region Methods (private)

        private void StartDispatchThreads()
        {
            // Background threads do not keep the process alive. The lambdas pass the status fields
            // as out arguments, so each thread updates its field directly.
            var dispatchEventThread = new Thread(() => DispatchThread(_dispatchEventCollection, "Events", out _dispatchEventsRunning)) { IsBackground = true };
            dispatchEventThread.Start();

            var dispatchDataThread = new Thread(() => DispatchThread(_dispatchDataCollection, "Data", out _dispatchDataRunning)) { IsBackground = true };
            dispatchDataThread.Start();
        }

        /// <summary>
        /// Shared loop for both dispatch threads: it joins the close-down countdown, dispatches
        /// items one at a time, and leaves the countdown on exit.
        /// </summary>
        private void DispatchThread<T>(BlockingCollection<T> dispatchCollection, string name, out bool running)
            where T : IEventAndDataDispatch
        {
            var threadName = "Dispatch Thread - " + name;
            // An out parameter must be assigned before any exit. False here means that a failure
            // before AddCount leaves the countdown untouched in finally.
            running = false;

            try
            {
                Thread.CurrentThread.Name = threadName;
                // The count is added before running becomes true, so finally signals only after
                // this thread has joined.
                _closeDownEvent.SafeAddCount();
                running = true;

                var eventFiredCounter = 0L;
                var longestDispatch = 0L;
                var sw = new System.Diagnostics.Stopwatch();

                // The enumeration blocks until an item arrives. It throws
                // OperationCanceledException when the token is cancelled, and ends normally once
                // adding is completed and the collection is empty.
                foreach (var dispatchEvent in dispatchCollection.GetConsumingEnumerable(_cancellationToken))
                {
                    // Checked again for each item so that nothing more is dispatched once
                    // cancellation has been requested.
                    _cancellationToken.ThrowIfCancellationRequested();

                    var eventNumber = Interlocked.Increment(ref eventFiredCounter);
                    // A failing Dispatch is logged and the loop moves on to the next item, so one
                    // bad handler does not stop the thread.
                    try
                    {
                        sw.Restart();
                        dispatchEvent.Dispatch();
                        var dispatchTime = sw.ElapsedMilliseconds;
                        // A dispatch taking 1500 ms logs a warning with its item number; one
                        // taking exactly 1000 ms does not.
                        if (dispatchTime > 1000 && Logger.IsWarnEnabled)
                        {
                            Logger.Warn($"Dispatch '{name}' completed for event number {eventNumber} in {dispatchTime}ms. Took longer than 1 sec!");
                        }

                        if (dispatchTime > longestDispatch) longestDispatch = dispatchTime;
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception, threadName + ": Error invoking dispatch '" + name + "' action - " + exception.Message);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Debug("{0}: Cancellation requested", threadName);
            }
            catch (ObjectDisposedException)
            {
                // Reached when Dispose has already disposed the collection or the token source
                // while this thread was waiting.
                Logger.Debug("{0}: Disposed (without cancellation)", threadName);
            }
            catch (ArgumentNullException)
            {
                Logger.Debug("{0}: Throws ArgumentNullException (can happen at shutdown)", threadName);
            }
            catch (Exception e)
            {
                // Any other exception is logged and rethrown with its original stack trace, and
                // nothing above this thread catches it. The finally block still signals the
                // countdown first.
                Logger.Error(e, "{0}: Exception", threadName);
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
            finally
            {
                // Only a thread that joined the countdown signals it, which keeps the count
                // balanced against Dispose's wait.
                if (running)
                {
                    SignalCloseDownEvent();
                    running = false;
                }
            }
        }

        /// <summary>
        /// Runs on the reader thread: the interceptor decides whether the event is queued, and a
        /// rejected event is only logged.
        /// </summary>
        private void DispatchIncomingEvent(IncomingEvent dispatchEvent)
        {
            var intercepted = InterceptHciEvent(dispatchEvent);
            if (intercepted != null)
            {
                _dispatchEventCollection.SafeAdd(intercepted, _cancellationToken);
            }
            else if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"HCI Event received override - event skipped: {dispatchEvent}");
            }
        }

        /// <summary>
        /// Returns the event unchanged when no interceptor is set, the same event when the
        /// interceptor allows it, and null when it rejects it.
        /// </summary>
        private IncomingEvent InterceptHciEvent(IncomingEvent dispatchEvent)
        {
            if (EventInterceptor == null)
            {
                return dispatchEvent;
            }

            if (dispatchEvent.EventCode == CyveZo.Nibelung.Core.Domain.HciEvent.LeMetaEvent)
            {
                // than its actually a LeMetaEvent
                var leMetaEvent = (HciLeMetaEvent)dispatchEvent.Data[0];
                // For LE meta events, the first data byte is cast to the subevent code; this
                // assumes Data holds at least one byte.
                return EventInterceptor.AllowHciLeMetaEvent(leMetaEvent, dispatchEvent.Data) ? dispatchEvent : null;
            }
            return EventInterceptor.AllowHciEvent(dispatchEvent.EventCode, dispatchEvent.Data) ? dispatchEvent : null;
        }

        /// <summary>
        /// Data items skip the interceptor and go straight to the data queue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DispatchIncomingData(IncomingData dispatchEvent)
        {
            _dispatchDataCollection.SafeAdd(dispatchEvent, _cancellationToken);
        }

        /// <summary>
        /// Called by the reader thread; headerData is used only to rebuild the full packet for the
        /// log line.
        /// </summary>
        private void HciEventReceived(HciEvent eventCode, byte[] eventData, IncomingPacketInfo packetInfo, byte[] headerData)
        {
            // Vendor events whose first data byte is 0xFE are logged at Trace, and every other
            // event at Debug. The length check means an empty vendor event is not indexed and is
            // logged at Debug.
            var isHciReception = eventCode == CyveZo.Nibelung.Core.Domain.HciEvent.VendorEvent && eventData.Length >= 1 && eventData[0] == 0xFE;
            if (isHciReception ? Logger.IsTraceEnabled : Logger.IsDebugEnabled)
            {
                var level = isHciReception ? LogLevel.Trace : LogLevel.Debug;
                if (Logger.IsEnabled(level))
                {
                    var sequenceData = CommunicationPackagingHelpers.ReconstructPacketForLogging(HciPacketType.Event, headerData, eventData);
                    var eventCodeString = CommunicationPackagingHelpers.GetEventCodeString(_eventManager, eventCode, sequenceData);
                    Logger.Log(level, "#HCICOM# #RECEIVE# " + "HCI Event received. Event: {0} :" + "\r\n" + "   {1}", eventCodeString, sequenceData.ToHexString(false));
                }
            }

            // _eventManager serves as the IHciEventDispatcher, so the event dispatch thread later
            // calls into the event manager.
            DispatchIncomingEvent(new IncomingHciEvent(_eventManager, eventCode, eventData, packetInfo));
        }

        private void HciLeMetaEventReceived(HciLeMetaEvent subEventCode, byte[] eventData, IncomingPacketInfo packetInfo, byte[] headerData)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("#HCICOM# #RECEIVE# " + "HCI LE Meta Event received. SubEvent: {0} :" + "\r\n" + "   {1}", subEventCode, LoggingHelpers.DebugBufferToString(CommunicationPackagingHelpers.ReconstructPacketForLogging(HciPacketType.Event, headerData, eventData)));
            }

            DispatchIncomingEvent(new IncomingHciLeMetaEvent(_eventManager, subEventCode, eventData, packetInfo));
        }

        private void L2CAPDataReceived(ConnectionHandle connectionHandle, byte[] data, AclPacketBoundaryFlags pbFlags, IncomingPacketInfo packetInfo, byte[] headerData)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("#HCICOM# #RECEIVE# " + "L2CAP Data received. Connection Handle: {0}, PB-Flags: 0x{1:X} :" + "\r\n" + "   {2}",
                    connectionHandle, pbFlags, LoggingHelpers.DebugBufferToString(CommunicationPackagingHelpers.ReconstructPacketForLogging(HciPacketType.AclData, headerData, data)));
            }

            // Handle value 0 takes the echo path; every other handle takes the L2CAP path.
            if (connectionHandle.Value == 0)
            {
                DispatchIncomingData(new IncomingHCIEchoData(this, data, packetInfo));
            }
            else
            {
                DispatchIncomingData(new IncomingHCIChannelData(this, connectionHandle, pbFlags, data, packetInfo));
            }
        }

        /// <summary>
        /// Runs on the data dispatch thread through IncomingHCIChannelData.Dispatch.
        /// </summary>
        public void ProcessL2CAPData(byte[] data, ConnectionHandle connectionHandle, AclPacketBoundaryFlags pbFlags, IncomingPacketInfo packetInfo)
        {
            Logger.Debug("ProcessL2CAPData ({0}): Data received. Connection Handle: {1}, PB: {2}, Data Length: {3} (without header)", packetInfo, connectionHandle, pbFlags, data == null ? "<null>" : data.Length.ToString());

            // Copied to a local because Dispose sets the field to null, and the copy keeps the
            // check and the call on the same reference.
            var l2CapReceiver = _l2CapReceiver;
            if (l2CapReceiver != null)
            {
                // Passes along the reader thread's current HciDataPacketSequenceNr as read at this
                // moment.
                l2CapReceiver.DispatchL2CAPData(connectionHandle, _readerThread.HciDataPacketSequenceNr, pbFlags, data);
            }
            else
            {
                // Before SetL2CapReceiver is called, or after Dispose, L2CAP data is logged and
                // discarded.
                Logger.Debug("No receiver for L2CAP data for Connection Handle: {0}", connectionHandle);
            }
        }

        public void ProcessHCIEchoData(byte[] data, IncomingPacketInfo packetInfo)
        {
            // Runs on the data dispatch thread and hands the payload to the event sender together
            // with the reader's current sequence number.
            Logger.Debug("ProcessHCIEchoData ({0}): Data received. {1} bytes (without header)", packetInfo, data == null ? "<null>" : data.Length.ToString());
            _hciEventSender.OnDataEchoEventReceived(data, _readerThread.HciDataPacketSequenceNr, packetInfo);
        }

        /// <summary>
        /// Each setter is called with ReadCurrentTimeoutValue, and its return value is taken as
        /// that direction's timeout. The result is the larger of the two plus two seconds; for
        /// example, read 3 s and write 5 s give 7 s.
        /// </summary>
        private static TimeSpan GetMaxCloseDowntime(IDevice device)
        {
            var readTimeout = device.SetReadTimeout(ReadCurrentTimeoutValue);
            var writeTimeout = device.SetWriteTimeout(ReadCurrentTimeoutValue);
            var maxTimeout = readTimeout > writeTimeout ? readTimeout : writeTimeout;
            var delay = TimeSpan.FromSeconds(2);
            return delay + maxTimeout;
        }

        private string GetRunningThreadsString()
        {
            var list = new System.Collections.Generic.List<string>();
            if (_senderThread.IsRunning)
            {
                list.Add("SENDER");
            }

            if (_readerThread.IsRunning)
            {
                list.Add("READER");
            }

            if (_dispatchDataRunning)
            {
                list.Add("DISPATCH-DATA");
            }

            if (_dispatchEventsRunning)
            {
                list.Add("DISPATCHER-EVENTS");
            }

            if (!list.Any())
            {
                list.Add("<none>");
            }

            return "Threads running: " + string.Join(", ", list);
        }

        /// <summary>
        /// Used both for Dispose's own initial count and by each dispatch thread as it exits.
        /// </summary>
        private void SignalCloseDownEvent()
        {
            _closeDownEvent.SafeSignal();
        }

        #endregion Methods (private)
        #region IDisposable members

        /// <summary>
        /// Cleanup runs only once, and Dispose(false) does nothing. Handlers are detached first,
        /// then the queues stop accepting items, then cancellation wakes every thread, and only
        /// then does it wait for them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                Logger.Debug("");
                Logger.Debug("=================== Disposing Communicator =================== ");
                Logger.Debug("");

                // Any data dispatched after this point finds no L2CAP receiver and is dropped in
                // ProcessL2CAPData.
                _l2CapReceiver = null;

                _hciEvents.ClearAll();

                // Once adding is completed, each consuming loop ends as soon as its queue is
                // empty, even without cancellation.
                _dispatchEventCollection.SafeCompleteAdding();
                _dispatchDataCollection.SafeCompleteAdding();

                Logger.Debug("Communicator signalling cancellation of threads");
                _cancellationTokenSource.SafeCancel();

                try
                {
                    // Removes the count of 1 the event started with, so the wait below ends only
                    // after every registered thread has signalled.
                    SignalCloseDownEvent();
                    // On timeout, the countdown and token source are left undisposed because
                    // threads may still use them, and the names of the running threads are logged
                    // instead.
                    if (_closeDownEvent.SafeWait(_maxCloseDownWaitTime))
                    {
                        _closeDownEvent.Dispose();
                        _cancellationTokenSource.Dispose();
                    }
                    else
                    {
                        var currentRunning = GetRunningThreadsString();
                        Logger.Error("Error disposing Communicator - Some threads are still running! {0}", currentRunning);
                    }

                    // The collections are disposed whether or not the wait succeeded.
                    _dispatchEventCollection.Dispose();
                    _dispatchDataCollection.Dispose();
                }
                catch (Exception e)
                {
                    var currentRunning = GetRunningThreadsString();
                    Logger.Error(e, "Exception in Communicator Dispose {0} ({1})", currentRunning, e.Message);
                }

                Logger.Debug("Disposing objects");
                // The collaborators are disposed last, after the threads have been asked to stop.
                _eventManager.Dispose();
                _readerThread.Dispose();
                _senderThread.Dispose();
                _disposed = true;
            }
        }

        /// <summary>
        /// There is no finalizer, so cleanup happens only when this is called.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
