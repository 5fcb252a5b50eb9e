/*
 * Turns a three-part sequence of vendor HCI events into per-channel statistics, asks the injected
 * algorithm for a channel map, and sends changed maps to the controller from a background thread.
 * The vendor event handler takes lost-packet counts, then connection counts, then noise samples. A
 * small state machine advances with each event, so only that order produces a result. When the
 * third event is accepted, OnAfhNotify subscribers are told and the map is recomputed. A changed
 * map sets a reset event that the worker thread waits on before calling
 * LeSetHostChannelClassification. Start must come before events arrive, and Stop cancels the
 * worker and waits briefly for it to exit.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Events;
using CyveZo.Nibelung.HCI.Manager.Event;

namespace CyveZo.Nibelung.Communication.AFH
{
    /// <inheritdoc />
    internal sealed class AdaptiveFrequencyHoppingManager : IAdaptiveFrequencyHoppingManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IEventManager _eventManager;
        private readonly IHciLayer _hciLayer;

        /// <summary>
        /// Progress through the three-event sequence. It advances only through CheckSetState and
        /// goes back to Idle after a full cycle, a rate-limited cycle or a zero sample count.
        /// </summary>
        private AdaptiveFrequencyHoppingState _state;
        private readonly IAdaptiveFrequencyHoppingAlgorithm _afhAlgorithm;

        /// <summary>
        /// Last computed channel map, where bit i set means channel i may be used. Each new result
        /// is compared with it, and the worker reads it when sending.
        /// </summary>
        private ulong _lastChannelMap;
        private bool _started;
        private bool _disposed;
        private readonly object _stateLock;
        /// <summary>
        /// Minimum gap between channel map sends; a noise event arriving sooner than this after
        /// _lastSendUpdate abandons the cycle.
        /// </summary>
        private readonly TimeSpan _updateInterval = TimeSpan.FromSeconds(1);
        private DateTime _lastSendUpdate;
        private int[] _lastNumberOfLostPackages;
        private int[] _lastNumberOfConnections;
        private int[] _lastNumberOfHighNoiseSamples;
        private ulong _lastNoiseSampleCount;
        /// <summary>
        /// Set when a changed map is ready; the worker resets it before sending.
        /// </summary>
        private ManualResetEventSlim _updateReadyEvent;
        /// <summary>
        /// Bounds each wait in the worker, so it rechecks cancellation and the nulled fields at
        /// least twice a second.
        /// </summary>
        private readonly TimeSpan _updateEventTimeout = TimeSpan.FromMilliseconds(500);
        private CancellationTokenSource _cts;
        /// <summary>
        /// Signalled by the worker as it exits; Stop waits on it for up to _maxShutdownWaitTime.
        /// </summary>
        private ManualResetEvent _workerShutDownEvent;
        private readonly TimeSpan _maxShutdownWaitTime = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Each state names the last event accepted, which fixes the one event that may come next.
        /// </summary>
        internal enum AdaptiveFrequencyHoppingState
        {
            Idle,
            
            NumberOfLostPackagesReceived,
                          
            NumberOfConnectionsReceived
        }

        /// <inheritdoc />
        public event EventHandler<AfhNotifyEventArgs> OnAfhNotify;

        public AdaptiveFrequencyHoppingManager(IEventManager eventManager, IHciLayer hciLayer, IAdaptiveFrequencyHoppingAlgorithm afhAlgorithm, NibelungOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            _eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
            _hciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
            _afhAlgorithm = afhAlgorithm ?? throw new ArgumentNullException(nameof(afhAlgorithm));

            // The 37 low bits are set (0x1FFFFFFFFF), so every channel counts as enabled at first
            // and an all-enabled first result is never sent.
            _lastChannelMap = (1UL << 37) - 1;
            _stateLock = new object();
            _state = AdaptiveFrequencyHoppingState.Idle;

            Logger.Debug("Instantiating {0}()", GetType().Name);
        }

        /// <inheritdoc />
        public void Start()
        {
            if (_started) return;
            // Starting the clock here means the first cycle can send an update only after
            // _updateInterval has passed.
            _lastSendUpdate = DateTime.Now;
            _workerShutDownEvent = new ManualResetEvent(false);
            _updateReadyEvent = new ManualResetEventSlim(false);
            _cts = new CancellationTokenSource();
            // The thread reads _cts and _updateReadyEvent, so they are created just above, before
            // it starts.
            new Thread(UpdateThreadWorker){IsBackground = true}.Start();

            Logger.Debug("AFH Manager Started");

            _started = true;
            // Subscribing last means the handler, which throws unless _started is true, only runs
            // once the worker and its events exist.
            _eventManager.OnVendorEventReceived += EventManagerOnVendorEventReceived;
        }

        /// <inheritdoc />
        public void Stop()
        {
            if (!_started) return;
            // Unsubscribing first stops new cycles from setting _updateReadyEvent while it is
            // being torn down.
            _eventManager.OnVendorEventReceived -= EventManagerOnVendorEventReceived;
            _started = false;
            // The worker re-reads _cts and _updateReadyEvent on each pass, so cancelling and
            // nulling them here makes its next check break out.
            _cts.SafeCancel();
            _updateReadyEvent.Dispose();
            _updateReadyEvent = null;
            _cts.Dispose();
            _cts = null;
            var wsdEvent = _workerShutDownEvent;
            if (wsdEvent != null)
            {
                // On timeout the event is still disposed, and only a warning is logged.
                var signaled = wsdEvent.WaitOne(_maxShutdownWaitTime);
                if (!signaled) Logger.Warn("Timeout shutting down AFH Worker");
                wsdEvent.Dispose();
                _workerShutDownEvent = null;
            }

            Logger.Debug("AFH Manager Stopped");
        }

        /// <summary>
        /// Byte 0 of the payload is the header marker and byte 1 is the AfhEventType; the rest
        /// holds per-channel 32-bit integers. The length check runs before the state check, so a
        /// short packet leaves the sequence where it was. An event that arrives out of order is
        /// ignored and not marked handled.
        /// </summary>
        private void EventManagerOnVendorEventReceived(object sender, VendorDataEventArgs e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            if (!_started) throw new InvalidOperationException("Call Start() first");

            var vendorData = e.Data.ToArray();
            // Check if it's LINDA AFH (AFH_EVENTS) from header
            if (vendorData.Length <= 2 || vendorData[0] != 254) return;
            // Any byte value casts to the enum; values with no case fall to default and leave
            // e.Handled unset.
            var eventType = (AfhEventType) vendorData[1];
            var actualData = vendorData.Skip(2).ToArray();

            switch (eventType)
            {
                case AfhEventType.NumberOfLostPackages:
                    // Example: with 37 channels this needs at least 148 bytes after the two header
                    // bytes; extra trailing bytes are ignored.
                    if (!CheckDataLength(eventType, actualData, AfhConsts.ChannelCount * sizeof(int))) return;
                    // Accepted only from Idle, so a second lost-packet event before the cycle ends
                    // is dropped.
                    if (!CheckSetState(AdaptiveFrequencyHoppingState.Idle, AdaptiveFrequencyHoppingState.NumberOfLostPackagesReceived)) return;
                    // Channel i occupies bytes 4i to 4i+3, read in host byte order.
                    _lastNumberOfLostPackages = Enumerable.Range(0, AfhConsts.ChannelCount)
                        .Select(i => BitConverter.ToInt32(actualData, i * sizeof(int))).ToArray();
                    Logger.Trace("'Number of Lost Packages per Channel' received: {0}",
                        LoggingHelpers.DebugArrayToString(_lastNumberOfLostPackages));
                    break;

                case AfhEventType.NumberOfConnections:
                    if (!CheckDataLength(eventType, actualData, AfhConsts.ChannelCount * sizeof(int))) return;
                    // Requires the lost-packet counts to have been accepted first.
                    if (!CheckSetState(AdaptiveFrequencyHoppingState.NumberOfLostPackagesReceived, AdaptiveFrequencyHoppingState.NumberOfConnectionsReceived)) return;
                    _lastNumberOfConnections = Enumerable.Range(0, 37)
                        .Select(i => BitConverter.ToInt32(actualData, i * sizeof(int))).ToArray();
                    Logger.Trace("'Number of Connection Events per Channel' received: {0}",
                        LoggingHelpers.DebugArrayToString(_lastNumberOfConnections));
                    break;

                case AfhEventType.NumberOfHighNoiseSamples:
                    // An 8-byte sample count is followed by one 32-bit count per channel, so 37
                    // channels need 156 bytes.
                    if (!CheckDataLength(eventType, actualData, sizeof(ulong) + AfhConsts.ChannelCount*sizeof(int))) return;
                    // The expected and new states are equal, so this only checks that both earlier
                    // events arrived; the finally block resets the state.
                    if (!CheckSetState(AdaptiveFrequencyHoppingState.NumberOfConnectionsReceived, AdaptiveFrequencyHoppingState.NumberOfConnectionsReceived)) return;
                    // If the last send was under a second ago, the collected counts are abandoned
                    // and the sequence restarts at Idle.
                    if (DateTime.Now - _lastSendUpdate < _updateInterval)
                    {
                        _state = AdaptiveFrequencyHoppingState.Idle;
                        return;
                    }

                    _lastNoiseSampleCount = BitConverter.ToUInt64(actualData, 0);
                    // The algorithm divides every noise count by this value, so a zero count drops
                    // the cycle instead.
                    if (_lastNoiseSampleCount == 0)
                    {
                        Logger.Trace("'Number of Times Noise Level was Sampled' received: {0}", _lastNoiseSampleCount);
                        _state = AdaptiveFrequencyHoppingState.Idle;
                        return;
                    }
                    _lastNumberOfHighNoiseSamples = Enumerable.Range(0, AfhConsts.ChannelCount)
                        .Select(i => BitConverter.ToInt32(actualData, 8 + i * sizeof(int))).ToArray();
                    Logger.Trace("'Number of Times Noise Level was Sampled' received: {0}", _lastNoiseSampleCount);
                    Logger.Trace("'Number of High Noise Samples: {0}", LoggingHelpers.DebugArrayToString(_lastNumberOfHighNoiseSamples));
                    try
                    {
                        // If FireUserEvent throws, the map is not recomputed this cycle, and the
                        // exception leaves the handler after the finally block runs.
                        if (_lastNumberOfLostPackages != null && _lastNumberOfConnections != null)
                        {
                            FireUserEvent();
                            ComputeAndSetChannelMap();
                        }
                    }
                    finally
                    {
                        // Clearing everything here means each map is computed from one complete,
                        // new sequence.
                        _lastNoiseSampleCount = 0;
                        _lastNumberOfLostPackages = _lastNumberOfConnections = _lastNumberOfHighNoiseSamples = null;
                        _state = AdaptiveFrequencyHoppingState.Idle;
                    }
                    break;
                default:
                    Logger.Warn("Unknown Block Type received ({0})", (byte) eventType);
                    return;
            }
            // Reached only after a recognised event passed all its checks; early returns leave
            // Handled unchanged.
            e.Handled = true;
        }

        /// <summary>
        /// Compare-and-set under _stateLock, so two events can't both pass the same expected state.
        /// </summary>
        private bool CheckSetState(AdaptiveFrequencyHoppingState expectedState, AdaptiveFrequencyHoppingState newState)
        {
            lock (_stateLock)
            {
                if (_state != expectedState) return false;
                _state = newState;
                return true;
            }
        }

        /// <summary>
        /// Algorithm exceptions are logged and swallowed here, which leaves _lastChannelMap and any
        /// pending send unchanged.
        /// </summary>
        private void ComputeAndSetChannelMap()
        {
            try
            {
                var channelMap = ComputeChannelMap();
                if (_lastChannelMap != channelMap)
                {
                    Logger.Debug("New Channel Map : {0}  (0x{1:X}), updating", AfhFormattingTools.ChannelMapToString(AfhConsts.ChannelCount, channelMap), channelMap);
                    _lastChannelMap = channelMap;
                    Logger.Trace("AFH Channel Map Update scheduled");
                    // Null-conditional because Stop nulls the event; the worker sends whatever
                    // _lastChannelMap holds when it wakes.
                    _updateReadyEvent?.SafeSet();
                }
                else
                {
                    Logger.Debug("Same Channel Map: {0}  (0x{1:X}), skipping", AfhFormattingTools.ChannelMapToString(AfhConsts.ChannelCount, channelMap), channelMap);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Exception in ComputeAndSetChannelMap() : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Each pass copies _cts and _updateReadyEvent into locals because Stop disposes and nulls
        /// them from another thread. The loop ends on cancellation, a null field or
        /// OperationCanceledException.
        /// </summary>
        private void UpdateThreadWorker()
        {
            Thread.CurrentThread.Name = "AFH Updater Thread";
            Logger.Debug("AFH Updater thread started");
            try
            {
                while (true)
                {
                    var cts = _cts;
                    if (cts == null || cts.IsCancellationRequested) break;
                    bool evt;
                    try
                    {
                        var updateReadyEvent = _updateReadyEvent;
                        if (updateReadyEvent == null) break;
                        if (cts.IsCancellationRequested) break;
                        evt = updateReadyEvent.SafeWait(_updateEventTimeout, cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    // A false wait result sends the loop back to its cancellation checks.
                    if (!evt) continue;
                    if (cts.IsCancellationRequested) continue;
                    var ure = _updateReadyEvent;
                    if (ure == null) break;
                    // Resetting before the send means a map that changes during the HCI call sets
                    // the event again and goes out on a later pass.
                    ure.Reset();
                    try
                    {
                        Logger.Trace("Sending AFH Channel Map Update");
                        SetHostChannelClassification();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, "Channel Map update failed: {0}", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Exception shutting down AFH worker : {0}", ex.Message);
            }
            // Runs after both normal and exceptional exit, releasing Stop's wait.
            _workerShutDownEvent.SafeSet();
            Logger.Debug("AFH Updater thread closes down");
        }

        /// <summary>
        /// _lastSendUpdate is stamped before and after the call, so the one-second limit counts
        /// from when the send finished, even if it threw.
        /// </summary>
        private void SetHostChannelClassification()
        {
            try
            {
                _lastSendUpdate = DateTime.Now;
                // On a little-endian host the first five bytes of the ulong hold bits 0 to 39,
                // which covers the 37 channel bits.
                var response = _hciLayer.LeSetHostChannelClassification(BitConverter.GetBytes(_lastChannelMap).Take(5).ToArray());
                Logger.Trace("Response of LeSetHostChannelClassification: {0}", response);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in call to LeSetHostChannelClassification({0}) : {1}",_lastChannelMap ,  ex.Message);
            }
            finally
            {
                _lastSendUpdate = DateTime.Now;
            }
        }

        /// <summary>
        /// Logs a failure with the algorithm's type name, then rethrows with the original stack
        /// trace for ComputeAndSetChannelMap to catch.
        /// </summary>
        private ulong ComputeChannelMap()
        {
            try
            {
                return _afhAlgorithm.CalculateChannelClassificationData(_lastNumberOfLostPackages, _lastNumberOfConnections, _lastNumberOfHighNoiseSamples, _lastNoiseSampleCount);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in AFH Algorithm implementation ({0}) : {1}",_afhAlgorithm.GetType().Name, ex.Message);
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
        }

        /// <summary>
        /// Fire OnAfhNotify user EventHandler
        /// </summary>
        /// <exception cref="AggregateException">If one or more UsersEvents throws an Exception, they are rethrown within an AggregateException</exception>
        private void FireUserEvent()
        {
            EventHelpers.InvokeUserEvent(this, nameof(OnAfhNotify), OnAfhNotify,
                () => new AfhNotifyEventArgs(_lastNumberOfLostPackages, _lastNumberOfConnections,
                    _lastNumberOfHighNoiseSamples, _lastNoiseSampleCount), InvokeMethod.InParallelBlocking);
        }

        /// <summary>
        /// Checks only a minimum length; longer payloads pass, and their trailing bytes are never
        /// read.
        /// </summary>
        private static bool CheckDataLength(AfhEventType eventType, byte[] data, int expectedLength)
        {
            if (data.Length < expectedLength)
            {
                Logger.Error("Received AFH data '{0}' of invalid length. Expected length: {1}. Actual length: {2}", eventType, expectedLength, data.Length);
                return false;
            }
            return true;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Subscribers are cleared before Stop, and any exception from Stop is discarded.
            OnAfhNotify = null;
            try
            {
                Stop();
            }
            catch (Exception)
            {
            }
        }
    }
}
