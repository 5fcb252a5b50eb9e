/*
 * Tracks a BLE-attached fitting node for one side and keeps the shared monitor State up to date
 * with its connection, battery level, receiver data, hearing-instrument state and signal strength.
 * BLE connection events drive the lifecycle. An established connection waits for the node's
 * finalization event, which subscribes to notifications and reports. A lost connection
 * unsubscribes and reports. Subscribing reads current values where it can, then registers
 * notification handlers whose delegates are kept in fields so the same instances can be removed
 * later. Each handler writes State and reports only when a value changed, while the monitor timer
 * queries signal strength at most once per five seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Fitting
{
    using Communication;
    using Product;
    using XPlatform.BleIdentifier;
    using XPlatform.HardwareExtensions;
    using XPlatform.Ble.Contracts;
    using XPlatform.Ble.Contracts.Exceptions;
    using XPlatform.BLE.TALDERIO.Contracts;

    /// <summary>
    /// Monitors the state of a <see cref="FittingNetworkNode"/> that is attached via BLE.<br/>
    /// It subscribes to PiP notifications and report any updates.
    /// </summary>
    internal class BleNodeMonitor : RatatoskNodeMonitor
    {
        /// <summary>
        /// Invalid receiver version that should never be allowed.
        /// </summary>
        private static readonly Version InvalidReceiverRomVersion = new Version(0, 0);
        
        /// <summary>
        /// Key into HearingInstrument.Commands for the command that turns raw HI state notification
        /// bytes into a HearingInstrumentState; its presence is what
        /// IsHearingInstrumentStateSupported tests.
        /// </summary>
        private const string GetHearingInstrumentStateName = "HiStateHandler.GetHearingInstrumentState";
        /// <summary>
        /// Key for the command that actively reads the state over a channel; ReadHiState skips the
        /// initial read when the instrument lacks it.
        /// </summary>
        private const string ReadHearingInstrumentStateName = "HiStateHandler.ReadHearingInstrumentState";
        /// <summary>
        /// The service and characteristic identifiers are only passed to IsCharacteristicAvailable
        /// for availability checks; reads and subscriptions address characteristics by name
        /// instead.
        /// </summary>
        private const string FitServiceUuidString = "A53062B9-7DFD-446C-BCA5-1E13269560BD";
        private const string HiStateUuidString = "7A62B786-F2EF-4AFB-9AA8-81CC62A25862";
        private const string FitReceiverDataUuidString = "611335B0-1326-4189-8325-36986BF4F69C";
        private const string FitBatteryLevelUuidString = "539E6EA0-31E5-485A-A5A2-39FB763F0E08";
        /// <summary>
        /// Characteristic name shared by GattReceive for the initial read, SubscribeNotification
        /// and UnsubscribeNotification, so all three target the same characteristic.
        /// </summary>
        private const string FitReceiverDataCommandName = "FitReceiverDataCommand";
        /// <summary>
        /// Minimum gap between signal strength queries; GetSignalStrength returns null for ticks
        /// that fall inside it.
        /// </summary>
        private readonly TimeSpan _signalStrengthQueryFrequency = TimeSpan.FromSeconds(5);

        /// <summary>
        /// This is locked by operations to ensure only one threads subscribes / unsubscribes to notifications at once.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Both fields hold the same session.CommunicationDevice object, viewed through two
        /// interfaces.
        /// </summary>
        private readonly IBluetoothLowEnergyDevice _ble;
        private readonly IWireless _wireless;
        /// <summary>
        /// Each handler field doubles as a per-characteristic subscribed marker: non-null means
        /// that notification is registered, and the stored delegate is the exact instance later
        /// passed to UnsubscribeNotification.
        /// </summary>
        private EventHandler<BleNotificationEventArgs> _batteryLevelHandler;
        /// <summary>
        /// Name chosen by FindBestBatteryLevelCharacteristic and used for the initial read, the
        /// subscription and the unsubscription; null when no battery characteristic is available.
        /// </summary>
        private string _batteryLevelName;
        private EventHandler<BleNotificationEventArgs> _hiStateHandler;
        private EventHandler<BleNotificationEventArgs> _receiverDataHandler;
        /// <summary>
        /// Time of the last signal strength query attempt, successful or not; it starts at
        /// DateTime.MinValue, so the first query always runs.
        /// </summary>
        private DateTime _signalStrengthQueryTime;
        /// <summary>
        /// Set only after all three subscribe steps return, and cleared by Unsubscribe; it stops
        /// Subscribe and Unsubscribe from repeating work.
        /// </summary>
        private bool _subscribed;

        /// <summary>
        /// List of available charactristics used to read the battery level, sorted with the ones by preference.
        /// </summary>
        private static readonly List<(string service, string name, string characteristics)> PossibleBatteryCharacteristics = new List<(string service, string name, string characteristics)>
        {
            (service: FitServiceUuidString, name: "FITBatteryLevel", characteristics: FitBatteryLevelUuidString),
            (service: BleLeaCharacteristics.ServiceUuidString, name: BleLeaCharacteristics.BatteryLevelName, characteristics: BleLeaCharacteristics.BatteryLevelUuidString),
        };

        /// <summary>
        /// True if the monitor has been disposed.
        /// </summary>
        private bool _disposed;

        public BleNodeMonitor(FittingSession session, FittingNetworkNode node) : base(session, node)
        {
            // Both casts require the session's communication device to implement
            // IBluetoothLowEnergyDevice and IWireless; otherwise the constructor throws
            // InvalidCastException.
            _ble = (IBluetoothLowEnergyDevice)session.CommunicationDevice;
            _wireless = (IWireless)session.CommunicationDevice;
            // These handlers stay attached for the monitor's lifetime and are detached in Dispose.
            _ble.OnConnectionLost += OnConnectionLost;
            _ble.OnConnectionEstablished += OnConnectionEstablished;

            try
            {
                // Seeds IsConnected from the current BLE link; InnerStart relies on it to decide
                // whether to subscribe at once.
                State.IsConnected = _ble.GetConnectedNode(node.Side) != null;
            }
            catch (CommunicationException)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"[{nameof(BleNodeMonitor)}] Node not connected for Side={node.Side}");
                }

                // A CommunicationException from the lookup is treated as the node being absent
                // rather than as a failure.
                State.IsConnected = false;
            }
        }

        protected override INodeMonitorResult InnerStart()
        {
            // The base start runs first; subscription then happens here only if the node is
            // already connected, otherwise it waits until NodeOnOnNodeConnectionFinalized fires.
            var monitorResult = base.InnerStart();

            // C# lock is reentrant on the same thread, so Subscribe taking _lock again inside this
            // block does not deadlock.
            lock (_lock)
            {
                if (!_subscribed && State.IsConnected)
                {
                    try
                    {
                        Subscribe();
                    }
                    catch (NotConnectedException exception)
                    {
                        // Only NotConnectedException is absorbed, such as the one ReadHiState
                        // raises when the HI drops mid-read; Subscribe has already rolled back
                        // partial subscriptions, and other exceptions reach the caller.
                        Logger.Warn($"[{nameof(BleNodeMonitor)}] Node disconnected while BleMonitorStarted. Node={Node}", exception);
                    }
                }
            }

            return monitorResult;
        }



        protected override void InnerStop()
        {
            Logger.Info("[BleNodeMonitor] Stopping monitor: BleNodeMonitor");
            // Unsubscribe returns with only a trace message when nothing is subscribed, so
            // stopping an unsubscribed monitor goes straight on to the base stop.
            Unsubscribe();
            base.InnerStop();
        }

        /// <summary>
        /// Returns the receiver data in this data, or null if the data wasn't valid receiver data.
        /// </summary>
        private static ReceiverParseResult SafeParseReceiverData(byte[] data)
        {
            try
            {
                // Any parse exception yields null, which UpdateReceiverParseResult turns into a
                // no-receiver-attached result.
                return ReceiverDataParser.Parse(data);
            }
            catch (Exception exception)
            {
                Logger.Debug(exception,
                    $"[{nameof(BleNodeMonitor)}] Receiver data failed to parse: {data.ToHexString()}");
            }

            return null;
        }

        /// <summary>
        /// Parse the raw battery level, or 0 if it cannot be parsed.
        /// </summary>
        private static int ReadBatteryLevel(IReadOnlyList<byte> data)
        {
            if (data != null && data.Count > 0)
            {
                // Only the first byte counts; for example bytes 0x4B 0x00 give level 75. Null or
                // empty data gives 0, which CheckIsBatteryOk reports as not OK.
                return data[0];
            }

            return 0;
        }

        /// <summary>
        /// Waits for the node connection to be finalized once the BLE connection is established.
        /// </summary>
        private void OnConnectionEstablished(object sender, FittingNetworkNodeConnectionEstablishedEventArgs e)
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[{nameof(BleNodeMonitor)}] {nameof(OnConnectionEstablished)} called with e={e} ");
            }

            // Only events for this monitor's Node go further; all others are ignored.
            if (!e.FittingNetworkNode.Equals(Node))
            {
                return;
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[{nameof(BleNodeMonitor)}] Connection established for side {e.FittingNetworkNode.Side} ");
            }

            // Removing before adding keeps exactly one registration even if the connection is
            // established several times, so each finalization subscribes and reports once.
            Node.OnNodeConnectionFinalized -= NodeOnOnNodeConnectionFinalized;
            Node.OnNodeConnectionFinalized += NodeOnOnNodeConnectionFinalized;
        }

        /// <summary>
        /// Finalizes the node connection after node is confirmed to be on the same channel.
        /// </summary>
        private void NodeOnOnNodeConnectionFinalized(
            object sender,
            FittingNetworkNode.NodeConnectionFinalizedEventArgs e)
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[{nameof(BleNodeMonitor)}] Node fully connected for side {e.Node.Side} ");
            }

            lock (_lock)
            {
                // Subscribe checks _subscribed too; this check under the lock skips the call when
                // a start has already subscribed.
                if (!_subscribed)
                {
                    Subscribe();
                }
            }

            // IsConnected turns true only here, after finalization, not when the BLE link comes
            // up; NeedToReport is raised before the report, as OnConnectionLost does too.
            UpdateIsConnected(true);
            NeedToReport = true;
            ReportMonitorResult(State);
        }

        /// <summary>
        /// When the notification stream stops, mark the node as disconnected and unsubscribe.
        /// </summary>
        private void OnConnectionLost(object sender, FittingNetworkNodeConnectionLostEventArgs e)
        {
            // This filter compares sides, whereas OnConnectionEstablished compares the whole node.
            if (e.FittingNetworkNode.Side != Side)
            {
                Logger.Warn($"[BleNodeMonitor] Received on connection lost event, the event side is not the side {e.FittingNetworkNode.Side}");
                return;
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[BleNodeMonitor] Connection is lost for side {e.FittingNetworkNode.Side} ");
            }

            // Detaching the finalization handler stops a pending finalization from the lost
            // connection from subscribing again; OnConnectionEstablished attaches it afresh on the
            // next connection.
            Node.OnNodeConnectionFinalized -= NodeOnOnNodeConnectionFinalized;
            State.IsConnected = false;
            NeedToReport = true;
            // Each unsubscribe helper skips the BLE call when the node is no longer connected for
            // this side, but still clears its handler field.
            Unsubscribe();
            ReportMonitorResult(State);
        }

        /// <inheritdoc />
        protected override void InnerMonitorTimerTick()
        {
            // Timer ticks arriving after Dispose do nothing.
            if (_disposed)
            {
                return;
            }

            try
            {
                // Signal strength is only asked for while a node is connected for this side;
                // GetSignalStrength can still return null because of throttling or a failed query,
                // and that null is passed on to UpdateSignalStrength.
                if (_ble.GetConnectedNode(Side) != null)
                {
                    UpdateSignalStrength(GetSignalStrength());
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and not rethrown, so nothing escapes from the timer tick.
                Logger.Warn(exception,
                    $"[BleNodeMonitor] Error occurs when run {nameof(InnerMonitorTimerTick)} {Side} due to error:{exception.Message}, trace: {exception.StackTrace}");
            }
        }

        private void Subscribe()
        {
            lock (_lock)
            {
                // The flag is read under the lock, but that lock is released before the subscribe
                // block below takes it again.
                if (_subscribed)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"[{nameof(BleNodeMonitor)}] Ignoring Subscribe as already subscribed");
                    }

                    return;
                }
            }

            try
            {
                lock (_lock)
                {
                    // Battery and receiver data catch most of their own failures, so an exception
                    // here usually comes from SubscribeHiState or a BLE availability check, after
                    // earlier handlers may already be registered.
                    SubscribeBatteryLevel();
                    SubscribeReceiverData();
                    SubscribeHiState();

                    // Reached only when all three steps return; a step that skipped an unsupported
                    // or unavailable characteristic still counts, so _subscribed can be true while
                    // some handler fields stay null.
                    _subscribed = true;
                }
            }
            catch (Exception exception)
            {
                try
                {
                    // Errors from cleanup are swallowed so the original exception is the one
                    // rethrown. The flag is set so handlers registered before the failure are
                    // removed.
                    lock (_lock)
                    {
                        _subscribed = true;
                        // Unsubscribe then clears every handler field and sets _subscribed back to
                        // false.
                        Unsubscribe();
                    }
                }
                catch
                {
                }

                Logger.Error(exception, $"[BleNodeMonitor] Error occurs when Subscribe for side {Side} due to error: {exception.Message}, trace: {exception.StackTrace}");
                // The exception propagates; InnerStart catches it only when it is a
                // NotConnectedException.
                throw;
            }
        }

        private void Unsubscribe()
        {
            lock (_lock)
            {
                // Mirrors Subscribe: does nothing but trace when nothing is subscribed.
                if (!_subscribed)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"[{nameof(BleNodeMonitor)}] Ignoring Unsubscribe as not subscribed");
                    }

                    return;
                }
            }

            try
            {
                lock (_lock)
                {
                    // Each helper catches its own errors and always nulls its handler field in a
                    // finally block, so all three run even if one BLE unsubscribe call fails.
                    UnsubscribeHiState();
                    UnsubscribeBatteryLevel();
                    UnsubscribeReceiverData();

                    _subscribed = false;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"[BleNodeMonitor] Error occurs when Unsubscribe for side {Side} due to error: {exception.Message}, trace: {exception.StackTrace}");
                throw;
            }
        }

        private SignalStrengthValue GetSignalStrength()
        {
            // Example: a query at 12:00:00 makes ticks at 12:00:02 and 12:00:05 return null, since
            // the gap is at most 5 s; the tick at 12:00:06 queries again.
            if (DateTime.Now - _signalStrengthQueryTime <= _signalStrengthQueryFrequency)
            {
                return null;
            }

            try
            {
                // Picks this side's entry from the device's signal strength result.
                return _wireless.GetSignalStrength()[Side];
            }
            catch (Exception exception)
            {
                Logger.Warn(exception,
                    $"[{nameof(BleNodeMonitor)}] Error occurs in {nameof(GetSignalStrength)} on side {Side} due to error:{exception.Message}, trace: {exception.StackTrace}");
            }
            finally
            {
                // Runs on both success and failure, so a failing query is also retried only after
                // the five second gap.
                _signalStrengthQueryTime = DateTime.Now;
            }

            return null;
        }

        private void SubscribeHiState()
        {
            // Notification callback: parses the bytes through the HI command, and writes and
            // reports State only when the result differs from the stored state.
            void Handler(object s, BleNotificationEventArgs args)
            {
                var dataBytes = args.Value.ToArray();

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(
                        $"[BleNodeMonitor] Get a state notification from the {Side}: {dataBytes.ToHexString()}");
                }

                var state = ParseHiState(dataBytes);

                if (State.HearingInstrumentState.Equals(state))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("[BleNodeMonitor] Received HiState update, but ignoring as it is identical to existing state.");
                    }

                    return;
                }

                State.HearingInstrumentState = state;

                ReportMonitorResult(State);
            }

            // A stored handler means the notification is already registered.
            if (_hiStateHandler != null) // Already subscribed
            {
                return;
            }

            // Attempt to find HI State
            if (!IsHearingInstrumentStateSupported())
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"[{nameof(BleNodeMonitor)}] {nameof(IsHearingInstrumentStateSupported)}()=false");
                }

                return;
            }

            // Even when the command exists, the characteristic must be available on this side;
            // otherwise HI state monitoring is skipped with a warning and Subscribe continues.
            if (!_ble.IsCharacteristicAvailable(Node.Side, FitServiceUuidString, HiStateUuidString))
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"Unable to monitor HiState as BleFitCharacteristic.HiState is not available. (Node.Mode = {Node.Mode}, Side={Node.Side})");
                }

                return;
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(
                    $"[{nameof(BleNodeMonitor)}] Starting subscription for side: {Side}");
            }

            // The initial read fills State.HearingInstrumentState before notifications start, so
            // the handler's equality check has a baseline; an exception here aborts before any
            // handler is registered.
            ReadHiState();

            _ble.SubscribeNotification(Side, BleFitCharacteristics.HiState, Handler);
            // The handler is stored only after SubscribeNotification returns, so a failed
            // registration leaves the field null.
            _hiStateHandler = Handler;
        }

        private void SubscribeBatteryLevel()
        {
            if (_batteryLevelHandler != null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"[{nameof(BleNodeMonitor)}] Ignoring SubscribeBatterLevel as already subscribed");
                }

                return;
            }

            // Null when neither candidate characteristic is available.
            _batteryLevelName = FindBestBatteryLevelCharacteristic();

            if (_batteryLevelName == null)
            {
                if (Node.Mode == FittingNetworkNodeMode.Fitting)
                {
                    Logger.Warn($"[{nameof(BleNodeMonitor)}] Unable to find any available service and characteristic for monitoring the battery level on side: {Side}");
                }
                else
                {
                    Logger.Info($"[{nameof(BleNodeMonitor)}] Cannot find BatteryLevelCharacteristic as Node is in {nameof(Node.Mode)}={Node.Mode}");
                }
                // BatteryLevel null marks the level as unknown; no handler is stored, so a later
                // Subscribe repeats the lookup.
                DisableBatteryMonitoring();
                return;
            }

            // If the initial read fails, battery monitoring has already been disabled and no
            // notification is registered.
            if (!ReadInitialBatteryLevel())
            {
                return;
            }

            SetupBatteryLevelHandler();
        }

        private void SubscribeReceiverData()
        {
            // Notification callback: every notification passes through UpdateReceiverParseResult,
            // which also writes the node's CurrentReceiverData, before the comparison decides
            // whether State changes and a report goes out.
            void Handler(object s, BleNotificationEventArgs e)
            {
                var data = e.Value.ToArray();
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(
                        $"[BleNodeMonitor] Get a receiver data notification from the {Side}: {data.ToHexString()}");
                }

                var result = UpdateReceiverParseResult(data);
                
                if (State.ReceiverParseResult.Equals(result))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("[BleNodeMonitor] Received ReceiverData update, but ignoring as it is identical to existing state.");
                    }

                    return;
                }

                State.ReceiverParseResult = result;

                ReportMonitorResult(State);
            }

            if (_receiverDataHandler != null)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("[BleNodeMonitor] Ignoring SubscribeReceiver as NodeMonitor already subscribed.");
                }

                return;
            }

            // Only an explicit false skips; a null State.Node leaves the expression null, so the
            // code goes on to the availability check.
            if (State.Node?.ShouldHaveReceiverAttached == false)
            {
                return;
            }

            if (!_ble.IsCharacteristicAvailable(Node.Side, FitServiceUuidString, 
                FitReceiverDataUuidString))
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"[{nameof(BleNodeMonitor)}] Unable to monitor FitReceiverData as BleFitCharacteristic.HiSFitReceiverDataCommandUuidString is not available. (Node.Mode = {Node.Mode}, Side={Node.Side})");
                }

                return;
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[{nameof(BleNodeMonitor)}] Subscribing the receiver data for side {Node.Side}");
            }

            try
            {
                // The initial read comes first so State.ReceiverParseResult is set before the
                // handler compares against it.
                ReadReceiverData();
                _ble.SubscribeNotification(Side, FitReceiverDataCommandName, Handler);
                _receiverDataHandler = Handler;
            }
            catch (Exception exception)
            {
                Logger.Warn(exception,
                    $"[{nameof(BleNodeMonitor)}] Failed to subscribe to receiver data notification for FittingNetworkNode {State.Node}, error message: {exception.Message}");
                // Any failure in the read or the registration is absorbed here, so Subscribe goes
                // on to HI state with receiver data left unmonitored.
                _receiverDataHandler = null;
            }
        }

        private void ReadReceiverData()
        {
            try
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"[{nameof(BleNodeMonitor)}] Reading the ReceiverData");
                }

                // Reads the current value from this side's connected node under the same name
                // later used for notifications.
                var data = _ble.GattReceive(FitReceiverDataCommandName,
                    _ble.GetConnectedNode(Side));
                var parsedData = UpdateReceiverParseResult(data);
                // The initial result is stored through UpdateReceiverStatus, not by direct
                // assignment as the handler does.
                UpdateReceiverStatus(parsedData);

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(
                        $"[{nameof(BleNodeMonitor)}] Initial ReceiverData is: {State.ReceiverParseResult}");
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception,
                    $"[{nameof(BleNodeMonitor)}] Failed to read the receiver data notification for side {Side}, error message: {exception.Message}");
                // Clears any earlier result before rethrowing to SubscribeReceiverData.
                State.ReceiverParseResult = null;
                throw;
            }
        }

        private void SetupBatteryLevelHandler()
        {
            // Notification callback: derives the level and the OK flag from the first byte and
            // reports only when either differs from State.
            void Handler(object s, BleNotificationEventArgs n)
            {
                var newLevel = ReadBatteryLevel(n.Value.ToArray());
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"[BleNodeMonitor] Battery Level callback for {Side}: {newLevel}");
                }

                var newIsBatteryOk = CheckIsBatteryOk(newLevel);

                if (State.BatteryLevel == newLevel && State.IsBatteryOK == newIsBatteryOk)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"[BleNodeMonitor] Received BatteryLevel update, but ignoring as it is identical to existing state.");
                    }
                    return;
                }

                State.BatteryLevel = newLevel;
                State.IsBatteryOK = newIsBatteryOk;
                ReportMonitorResult(State);
            }

            try
            {
                _ble.SubscribeNotification(Side, _batteryLevelName, Handler);
                _batteryLevelHandler = Handler;
            }
            catch (Exception exception)
            {
                // A failed registration leaves BatteryLevel null and the handler field unset, the
                // same outcome as when no characteristic exists.
                DisableBatteryMonitoring();
                Logger.Warn(exception,
                    $"[{nameof(BleNodeMonitor)}] Failed to subscribe to battery level notification for side {Side}, error message: {exception.Message}");
            }
        }

        private bool ReadInitialBatteryLevel()
        {
            try
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"[{nameof(BleNodeMonitor)}] Reading the battery level for {Side}");
                }

                int? newLevel;
                var data = _ble.GattReceive(_batteryLevelName, _ble.GetConnectedNode(Side));
                // An empty read counts as level 0, which CheckIsBatteryOk turns into not OK.
                if (data.Length == 0) 
                {
                    Logger.Warn($"[{nameof(BleNodeMonitor)}] Reading initial battery level returns 0 bytes. Side: {Side}");
                    newLevel = 0;
                }
                else
                {
                    newLevel = data[0];
                }

                var isBatteryOk = CheckIsBatteryOk(newLevel.Value);
                // Level and OK flag are written together, matching the pair the notification
                // handler later compares.
                UpdateBatteryLevel(newLevel);
                UpdateIsBatteryOk(isBatteryOk);

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"[{nameof(BleNodeMonitor)}] Initial battery level is: {State.BatteryLevel}");
                }
            }
            catch (Exception exception)
            {
                DisableBatteryMonitoring();
                Logger.Warn(exception,
                    $"[{nameof(BleNodeMonitor)}] Failed to read battery level for side {Side}, error message: {exception.Message}");
                // False tells SubscribeBatteryLevel not to register a notification handler.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disables the battery monitoring. After this operation, <see cref="NodeMonitorState.BatteryLevel"/> will be null.
        /// </summary>
        private void DisableBatteryMonitoring()
        {
            // Only the level is cleared; IsBatteryOK keeps whatever value it had.
            State.BatteryLevel = null;
        }

        /// <summary>
        /// Finds the best supported characteristic to read the battery level from.
        /// </summary>
        private string FindBestBatteryLevelCharacteristic()
        {
            // When no entry matches, FirstOrDefault yields a default tuple whose fields are all
            // null, so the method returns null and the trace below prints empty values.
            var characteristic = PossibleBatteryCharacteristics
                .FirstOrDefault(c => _ble.IsCharacteristicAvailable(Side, c.service, c.characteristics));

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[{nameof(BleNodeMonitor)}] Using the service({characteristic.service}) and characteristic({characteristic.characteristics} - {characteristic.name}) for monitoring the battery level on side: {Side}");
            }

            // Returns the name, not the identifier, because BLE reads and subscriptions address
            // the characteristic by name.
            return characteristic.name;
        }

        private void UnsubscribeBatteryLevel()
        {
            try
            {
                if (_batteryLevelHandler == null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"[{nameof(BleNodeMonitor)}] Ignoring {nameof(UnsubscribeBatteryLevel)} as not subscribed");
                    }

                    return;
                }

                // The BLE call is skipped when the node is gone or no name was chosen; the finally
                // block clears the handler either way.
                if (_ble.GetConnectedNode(Side) != null && _batteryLevelName != null)
                {
                    _ble.UnsubscribeNotification(Side, _batteryLevelName, _batteryLevelHandler);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"[BleNodeMonitor] Error occurs in {nameof(UnsubscribeBatteryLevel)} : {ex}");
            }
            finally
            {
                _batteryLevelHandler = null;
            }
        }

        private void UnsubscribeReceiverData()
        {
            try
            {
                if (_receiverDataHandler == null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            $"[{nameof(BleNodeMonitor)}] Ignoring {nameof(UnsubscribeReceiverData)} as not subscribed");
                    }

                    return;
                }

                // Same pattern as the battery helper: the BLE call needs a connected node, and the
                // finally block clears the handler regardless.
                if (_ble.GetConnectedNode(Side) != null)
                {
                    _ble.UnsubscribeNotification(Side, FitReceiverDataCommandName, _receiverDataHandler);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"[BleNodeMonitor] Error occurs in {nameof(UnsubscribeReceiverData)} : {ex}");
            }
            finally
            {
                _receiverDataHandler = null;
            }
        }

        private void UnsubscribeHiState()
        {
            try
            {
                if (_hiStateHandler == null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"[{nameof(BleNodeMonitor)}] Ignoring {nameof(UnsubscribeHiState)} as not subscribed");
                    }

                    return;
                }

                // Same pattern again for the HI state notification registered under
                // BleFitCharacteristics.HiState.
                if (_ble.GetConnectedNode(Side) != null)
                {
                    _ble.UnsubscribeNotification(Side, BleFitCharacteristics.HiState, _hiStateHandler);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"[BleNodeMonitor] Error occurs in {nameof(UnsubscribeHiState)} : {ex}");
            }
            finally
            {
                _hiStateHandler = null;
            }
        }

        private bool IsHearingInstrumentStateSupported()
        {
            if (HearingInstrument == null)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(
                        $"[{nameof(BleNodeMonitor)}] {nameof(HearingInstrument)} is null => {nameof(HearingInstrumentState)} not supported");
                }

                return false;
            }

            // Support depends only on the instrument exposing the parse command; ReadHiState
            // checks for the read command on its own.
            return HearingInstrument.Commands.ContainsKey(GetHearingInstrumentStateName);
        }

        private void ReadHiState()
        {
            // Read once into a local so the null check and the uses below see the same instance.
            var hearingInstrument = HearingInstrument;

            if (hearingInstrument == null)
            {
                return;
            }

            try
            {
                if (hearingInstrument.Commands.ContainsKey(ReadHearingInstrumentStateName))
                {
                    // A new channel for this side is built on each read.
                    var channel = Channel.CreateChannel(Session.CommunicationDevice, Side);
                    var state = (HearingInstrumentState)hearingInstrument.Commands[ReadHearingInstrumentStateName]
                            .Execute(channel);

                    UpdateHiState(state);

                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("[{0}] A state ({1}) has been read from {2}", nameof(BleNodeMonitor),
                            State.HearingInstrumentState, Side);
                    }
                }
            }
            catch(BlackboardException exception) when (exception.InnerException is NotConnectedException)
            {
                Logger.Error(exception, $"[{nameof(BleNodeMonitor)}] HI disconnected while Reading HI State in {nameof(BleNodeMonitor)}");
                // Turns a wrapped disconnect into a plain NotConnectedException, which InnerStart
                // catches and logs instead of failing the start.
                throw new NotConnectedException($"HI disconnected while Reading HI State in {nameof(BleNodeMonitor)}", exception);
            }
            catch(Exception exception)
            {
                Logger.Error(exception, $"[{nameof(BleNodeMonitor)}] Error while Reading HI State in {nameof(BleNodeMonitor)}");
                throw;
            }
        }

        private HearingInstrumentState ParseHiState(IEnumerable<byte> data)
        {
            try
            {
                var hearingInstrument = HearingInstrument;

                if (!IsHearingInstrumentStateSupported() || hearingInstrument == null)
                {
                    // Unknown is returned when the HI cannot parse state; the handler stores it if
                    // it differs from the current state.
                    return HearingInstrumentState.Unknown;
                }

                // The command receives the raw bytes wrapped in a one-element object array.
                return (HearingInstrumentState)hearingInstrument.Commands[GetHearingInstrumentStateName]
                    .Execute(new object[] { data });
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"[{nameof(BleNodeMonitor)}] Error occurs in {nameof(ParseHiState)} : {exception}");
                // Rethrown after logging, so the exception leaves the notification handler.
                throw;
            }
        }

        private ReceiverParseResult UpdateReceiverParseResult(byte[] data)
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[{nameof(BleNodeMonitor)}] {nameof(UpdateReceiverParseResult)} : " + data.ToHexString());
            }

            var receiverData = SafeParseReceiverData(data);
            
            if (receiverData == null)
            {
                // Unparseable data becomes no receiver attached, carrying over the node's fitted
                // receiver data so that part is kept.
                receiverData = new ReceiverParseResult(
                    new ReceiverStatus { IsReceiverAttached = false },
                    null,
                    State.Node.FittedReceiverData);
            }
            else if (receiverData.CurrentReceiverData != null && receiverData.Status.IsRomVersionSupported)
            {
                var currentRomVersion = receiverData.CurrentReceiverData.RomVersion;

                // Checked only when the ROM version is flagged as supported; a reported version
                // equal to 0.0 is downgraded to no receiver attached, keeping the fitted data
                // parsed from the same bytes.
                if (currentRomVersion == InvalidReceiverRomVersion)
                {
                    var strReceiverData = receiverData.CurrentReceiverData.ToBytes().ToHexString();
                    Logger.Warn($"[{nameof(BleNodeMonitor)}] Got bad receiver version ({currentRomVersion}). Marking as no-receiver-attached\nNew current receiver: {strReceiverData}\nAll data: {data.ToHexString()}");
                    receiverData = new ReceiverParseResult(
                        new ReceiverStatus { IsReceiverAttached = false },
                        null,
                        receiverData.FittedReceiverData);
                }
            }

            // Runs on every parse, so the node's CurrentReceiverData becomes null whenever no
            // receiver counts as attached.
            State.Node.CurrentReceiverData = receiverData.CurrentReceiverData;
            return receiverData;
        }

        /// <summary>
        /// Returns true if battery level is ok, otherwise false. Returns false if Fitting process stopped or node not initialized
        /// </summary>
        private bool CheckIsBatteryOk(int batteryLevel)
        {
            // A null Node always reports not OK.
            if (Node == null)
            {
                return false;
            }
            // Example: level 1 gives false and level 2 gives true; level 0 from an empty read is
            // also false.
            return batteryLevel > 1;
        }

        protected override void Dispose(bool disposing)
        {
            // Event handlers are detached before InnerStop so no connection event can start a new
            // subscription during shutdown; _disposed makes a repeated Dispose skip this block.
            if (disposing && !_disposed)
            {
                if (Node != null)
                {
                    Node.OnNodeConnectionFinalized -= NodeOnOnNodeConnectionFinalized;
                }

                _ble.OnConnectionLost -= OnConnectionLost;
                _ble.OnConnectionEstablished -= OnConnectionEstablished;

                InnerStop();
                _disposed = true;
            }

            // Base disposal runs on every call, including repeats and calls with disposing false.
            base.Dispose(disposing);
        }
    }
}
