/*
 * Runs one timed temporary-bonding session for accessories on a left and/or right hearing
 * instrument. The caller's thread blocks in CreateTemporaryBonds while the instruments report
 * accessories through per-side callback events; progress is raised about every 100 ms. An
 * accessory is written to the instruments' pairing tables and reported once it has shown up on
 * every present side and was not already paired at the start. The session ends when the duration
 * elapses, when every present side signals stop, on Dispose, or on an error; Cancel then runs once
 * and disables discovery. It also copies the left table onto the right and raises the completion
 * event.
 */
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Product
{
    internal sealed class Ble2AccessoryPairer : IDisposable
    {
        /// <summary>
        /// Property key for the pairing-table capacity. ValidateHearingInstrument compares it with
        /// the count of entries that are not Unpaired.
        /// </summary>
        private const string OsBlePairingTableLength = "Os.BlePairingTableLength";

        /// <summary>
        /// The property must both exist and hold true, otherwise validation rejects the instrument.
        /// </summary>
        private const string IsBlePairingSupported = "Os.IsTemporaryBondingSupported";

        private const string PairingTable = "PairingTable";

        private const string EnableDiscoveryCommand = "WirelessConfiguration.SetBleDiscoverabilityStatus";

        private const string DisableDiscoveryCommand = "WirelessConfiguration.EndBleDiscoverabilityStatus";

        #region Private Fields

        /// <summary>
        /// Sets how often the blocking loop in Discover raises progress: roughly ten times a
        /// second.
        /// </summary>
        private readonly TimeSpan _discoverLoopDelay = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Guards _discoveredAccessories. ShouldReport also reads the per-side temp lists under it.
        /// </summary>
        private readonly object _accessoryLock = new object();

        /// <summary>
        /// Guards the token source and the stop-callback fields. Monitor locks are reentrant, so
        /// Cancel can call DisableDiscovery, which takes this lock again.
        /// </summary>
        private readonly object _cancelLock = new object();

        private readonly TimeSpan _duration;

        private readonly HearingInstrument _leftHearingInstrument;

        private readonly HearingInstrument _rightHearingInstrument;

        /// <summary>
        /// Accessories already reported in this session. ShouldReport checks them by PublicAddress
        /// so each address is reported at most once.
        /// </summary>
        private readonly List<Ble2Accessory> _discoveredAccessories = new List<Ble2Accessory>();

        /// <summary>
        /// Accessories the right instrument has reported through its callback, de-duplicated by
        /// PublicAddress.
        /// </summary>
        private readonly List<Ble2Accessory> _rightTempTableAccessories = new List<Ble2Accessory>();

        private readonly List<Ble2Accessory> _leftTempTableAccessories = new List<Ble2Accessory>();

        /// <summary>
        /// Accessories with a status other than Unpaired in either table when the session starts.
        /// They are never reported again.
        /// </summary>
        private readonly List<Ble2Accessory> _initialAccessories = new List<Ble2Accessory>();

        private readonly CommunicationDevice _device;

        private readonly Logger _logger;

        /// <summary>
        /// Base time for CalculateProgress, reset on each CreateTemporaryBonds call.
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// Null before a session and after Cancel. Cancel uses this to act only once per session.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        #endregion

        #region Constructors and Destructor


        /// <summary>
        /// Throws when both instruments are null or the duration is zero or negative, so a
        /// constructed pairer always has one side and a positive timeout.
        /// </summary>
        public Ble2AccessoryPairer(
            TimeSpan duration,
            HearingInstrument leftHearingInstrument,
            HearingInstrument rightHearingInstrument,
            CommunicationDevice device)
        {
            _duration = duration;
            _leftHearingInstrument = leftHearingInstrument;
            _rightHearingInstrument = rightHearingInstrument;
            _device = device;
            _logger = LogManager.GetLogger("Ratatosk.ActualPairing");
            ValidateInput();
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Set when validation in CreateTemporaryBonds fails and whenever Cancel completes.
        /// </summary>
        public bool IsCancelled { get; private set; }
        #endregion
        #region Events
        internal event EventHandler<AccessoryPairingCompletedEventArgs> AccessoryPairingCompletedHandler;
        internal event EventHandler<AccessoryPairingProgressEventArgs> AccessoryPairingProgressHandler;
        internal event EventHandler<AccessoryDiscoveredEventArgs> AccessoryDiscoveredHandler;

        //Callbacks
        private event EventHandler<Accessory[]> PairerCallBackLeft;
        private event EventHandler<Accessory[]> PairerCallBackRight;
        /// <summary>
        /// Besides being callbacks, the stop events act as per-side flags: non-null means discovery
        /// is still active on that side. HandleStopPairingFlow and DisableDiscovery both rely on
        /// this.
        /// </summary>
        private event EventHandler<bool> StopPairingCallBackLeft;
        private event EventHandler<bool> StopPairingCallBackRight;
        #endregion
        #region Command Methods
        /// <summary>
        /// Blocks until the session ends. The steps run in order: reset state, validate, subscribe
        /// callbacks, arm the timeout, snapshot the existing pairings, start discovery on the
        /// instruments, then wait in Discover.
        /// </summary>
        public void CreateTemporaryBonds()
        {
            _startTime = DateTime.Now;
            CancellationToken token;
            lock (_accessoryLock)
            {
                _discoveredAccessories.Clear();
            }
            _leftTempTableAccessories.Clear();
            _rightTempTableAccessories.Clear();
            _initialAccessories.Clear();
            try
            {
                // Validation runs before any token source exists. A failure leaves Cancel with
                // nothing to do, so IsCancelled is set here instead.
                VerifyHearingInstruments();
                SetPairingCallbacks();
            }
            catch
            {
                IsCancelled = true;
                throw;
            }
            lock (_cancelLock)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                token = _cancellationTokenSource.Token;
                // The timeout cancels the token, which ends the Discover loop and leads to
                // Cancel(Timeout).
                _cancellationTokenSource.CancelAfter(_duration);
            }
            // The snapshot is taken before discovery starts, so accessories bonded earlier are not
            // reported as newly found.
            SetInitialAccessories();
            EnableDiscovery();
            Discover(token);
        }

        private void SetInitialAccessories()
        {
            List<Accessory> pairingTable = (GetPairingTable(Side.Left) ?? new List<Accessory>());
            pairingTable.AddRange(GetPairingTable(Side.Right) ?? new List<Accessory>());
            foreach (Ble2Accessory accessory in pairingTable.OfType<Ble2Accessory>())
            {
                if (accessory.PairingStatus != BlePairingStatus.Unpaired && !_initialAccessories.Any(it => it.Equals(accessory)))
                {
                    _initialAccessories.Add(accessory);
                }
            }
        }

        /// <summary>
        /// Subscribes only for sides that have an instrument. An absent side's stop event stays
        /// null, so that side counts as already stopped.
        /// </summary>
        private void SetPairingCallbacks()
        {
            if (_leftHearingInstrument != null)
            {
                PairerCallBackLeft += (_, accessories) =>
                {
                    HandleDiscoveredAccessory(accessories, Side.Left);
                };
                StopPairingCallBackLeft += (_, shouldStop) =>
                {
                    HandleStopPairingFlow(shouldStop, Side.Left);
                };
            }
            if (_rightHearingInstrument != null)
            {
                StopPairingCallBackRight += (_, shouldStop) =>
                {
                    HandleStopPairingFlow(shouldStop, Side.Right);
                };
                PairerCallBackRight += (_, accessories) =>
                {
                    HandleDiscoveredAccessory(accessories, Side.Right);
                };
            }
        }

        /// <summary>
        /// Runs on each callback from an instrument. It records every new address in that side's
        /// temp list with a progress message, then asks ShouldReport whether the accessory is now
        /// complete. If so, it stores the accessory in the pairing tables and raises the discovered
        /// event.
        /// </summary>
        private void HandleDiscoveredAccessory(IEnumerable<Accessory> accessories, Side side)
        {
            foreach (Ble2Accessory accessory in accessories.OfType<Ble2Accessory>())
            {
                if (side == Side.Left)
                {
                    if (!_leftTempTableAccessories.Any(leftAccessory => leftAccessory.PublicAddress.SequenceEqual(accessory.PublicAddress)))
                    {
                        OnProgressChanged($"Paired {accessory} on {side} side.");
                        _leftTempTableAccessories.Add(accessory);
                    }
                }
                else if (!_rightTempTableAccessories.Any(rightAccessory => rightAccessory.PublicAddress.SequenceEqual(accessory.PublicAddress)))
                {
                    OnProgressChanged($"Paired {accessory} on {side} side.");
                    _rightTempTableAccessories.Add(accessory);
                }

                if (ShouldReport(accessory, side))
                {
                    _logger.Info($"Accessory completed pairing on all sides: {accessory}");
                    AddToPairingTable(accessory);
                    OnAccessoryFound(new AccessoryDiscoveredEventArgs(accessory));
                }
            }
        }

        /// <summary>
        /// Ignores false. On true, it clears that side's stop event, marking the side finished.
        /// With both sides present, the token is cancelled only after both have signalled; with one
        /// side absent, a single signal is enough.
        /// </summary>
        private void HandleStopPairingFlow(bool shouldStop, Side side)
        {
            lock (_cancelLock)
            {
                if (!shouldStop) return;

                switch (side)
                {
                    case Side.Right:
                        StopPairingCallBackRight = null;
                        break;
                    case Side.Left:
                        StopPairingCallBackLeft = null;
                        break;
                    default:
                        break;
                }

                if (StopPairingCallBackLeft == null && StopPairingCallBackRight == null)
                {
                    _cancellationTokenSource.SafeCancel();
                }
            }
        }

        /// <summary>
        /// Reads both tables afresh, aligns the automatic-streaming flag with any matching entry on
        /// the other side, then appends the accessory. Each table is written back through the
        /// property because GetPairingTable returns a new list.
        /// </summary>
        private void AddToPairingTable(Accessory accessory)
        {
            List<Accessory> leftPairingTable = GetPairingTable(Side.Left);
            List<Accessory> rightPairingTable = GetPairingTable(Side.Right);

            if (leftPairingTable != null)
            {
                MatchAndConsolidateAutomaticStreaming(rightPairingTable, accessory);
                leftPairingTable.Add(accessory);
                _leftHearingInstrument.HearingInstrumentProperties[PairingTable].Value = leftPairingTable.ToArray();
            }
            if (rightPairingTable != null)
            {
                MatchAndConsolidateAutomaticStreaming(leftPairingTable, accessory);
                rightPairingTable.Add(accessory);
                _rightHearingInstrument.HearingInstrumentProperties[PairingTable].Value = rightPairingTable.ToArray();
            }
        }

        /// <summary>
        /// Returns null when that side has no instrument. Otherwise it returns a new List copy of
        /// the property's array, so changes to it do not reach the instrument until written back.
        /// </summary>
        private List<Accessory> GetPairingTable(Side side)
        {
            Accessory[] pairingTable = (Accessory[])(side == Side.Right ? _rightHearingInstrument : _leftHearingInstrument)?.HearingInstrumentProperties[PairingTable].Value;
            return pairingTable?.ToList();
        }

        /// <summary>
        /// Returns true at most once per PublicAddress, recording it in _discoveredAccessories. An
        /// address from the initial snapshot is never reported.
        /// </summary>
        private bool ShouldReport(Ble2Accessory ble2Accessory, Side side)
        {
            lock (_accessoryLock)
            {
                if (_initialAccessories.Any(a => a.PublicAddress.SequenceEqual(ble2Accessory.PublicAddress)) || _discoveredAccessories.Any(a => a.PublicAddress.SequenceEqual(ble2Accessory.PublicAddress)))
                {
                    _logger.Debug($"{side} accessory is already paired: {ble2Accessory}.");
                    return false;
                }
                // With a single instrument, one side's report completes the accessory.
                if (_leftHearingInstrument == null || _rightHearingInstrument == null)
                {
                    _discoveredAccessories.Add(ble2Accessory);
                    return true;
                }
                // With two instruments, the accessory must be in both temp lists. For example, a
                // left-only report returns false, and the later right report for the same address
                // returns true.
                bool isOnTempTableForBothSides = _leftTempTableAccessories.Any(a => a.PublicAddress.SequenceEqual(ble2Accessory.PublicAddress))
                    && _rightTempTableAccessories.Any(b => b.PublicAddress.SequenceEqual(ble2Accessory.PublicAddress));
                if (!isOnTempTableForBothSides) return false;

                _discoveredAccessories.Add(ble2Accessory);
                return true;
            }
        }

        /// <summary>
        /// Returns early for a null table, an empty one (All is true on an empty sequence) or one
        /// holding only nulls. Otherwise it consolidates with the first Ble2Accessory on the other
        /// side that has the same PublicAddress.
        /// </summary>
        internal void MatchAndConsolidateAutomaticStreaming(IReadOnlyCollection<Accessory> otherSideTable, Accessory accessory)
        {
            if (otherSideTable == null || otherSideTable.All(x => x == null))
            {
                return;
            }
            Ble2Accessory ble2Accessory = accessory as Ble2Accessory;
            if (ble2Accessory == null)
            {
                return;
            }

            Ble2Accessory otherSideAccessory = otherSideTable.OfType<Ble2Accessory>().FirstOrDefault(x => x.PublicAddress.SequenceEqual(ble2Accessory.PublicAddress));
            if (otherSideAccessory != null)
            {
                ConsolidateAutomaticStreaming(otherSideAccessory, ble2Accessory);
            }

        }
        /// <summary>
        /// Makes both flags the OR of the two. For example, true on the other side and false here
        /// sets this one to true. When both are false, nothing changes.
        /// </summary>
        internal static void ConsolidateAutomaticStreaming(Ble2Accessory matchingAccessoryOtherSide, Ble2Accessory accessory)
        {
            if (matchingAccessoryOtherSide.IsAutomaticStreamingEnabled && !accessory.IsAutomaticStreamingEnabled)
            {
                accessory.IsAutomaticStreamingEnabled = true;
            }
            if (!matchingAccessoryOtherSide.IsAutomaticStreamingEnabled && accessory.IsAutomaticStreamingEnabled)
            {
                matchingAccessoryOtherSide.IsAutomaticStreamingEnabled = true;
            }
        }

        private void VerifyHearingInstruments()
        {
            ValidateHearingInstrument(_leftHearingInstrument, Side.Left);
            ValidateHearingInstrument(_rightHearingInstrument, Side.Right);
        }

        /// <summary>
        /// Holds the calling thread until the token is cancelled. Any other exception is logged
        /// rather than thrown.
        /// </summary>
        private void Discover(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    OnProgressChanged();
                    // Wait(token) throws OperationCanceledException once the token is cancelled,
                    // which leaves the loop.
                    Task.Delay(_discoverLoopDelay, token).Wait(token);
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info("Pairing flow was completed.");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An unknown error occured, " + ex.Message);
            }
            finally
            {
                // Always passes Timeout, even when the instruments stopped the session. If Dispose
                // already ran Cancel, the token source is null and this call returns at once.
                Cancel(CancelReason.Timeout);
            }
        }

        /// <summary>
        /// Does nothing if no accessory was reported in the session.
        /// </summary>
        private void ConsolidatePairingTable()
        {
            lock (_accessoryLock)
            {
                if (!_discoveredAccessories.Any())
                {
                    return;
                }
            }

            if (_leftHearingInstrument != null && _rightHearingInstrument != null)
            {
                // The right instrument receives the same value object as the left, so both end
                // with the left table.
                _rightHearingInstrument.HearingInstrumentProperties[PairingTable].Value =
                    _leftHearingInstrument.HearingInstrumentProperties[PairingTable].Value;
            }
        }

        /// <summary>
        /// Elapsed time as a percentage of the duration. For example, 15 s into a 30 s session
        /// gives 15000 / 30000 * 100 = 50. The result is not clamped.
        /// </summary>
        private int CalculateProgress()
        {
            return (int)((DateTime.Now - _startTime).TotalMilliseconds / _duration.TotalMilliseconds * 100);
        }

        private void EnableDiscovery()
        {
            try
            {
                _logger.Info("Enabling pairing mode in hearing instruments.");
                lock (_cancelLock)
                {
                    // Passes the current delegate instances to the command. Delegates are
                    // immutable, so later assignments to these event fields do not change what the
                    // instrument already holds.
                    _leftHearingInstrument?.Program.Commands[EnableDiscoveryCommand].BlackboardCommand.Invoke(Channel.CreateChannel(_device, Side.Left), PairerCallBackLeft, StopPairingCallBackLeft);
                }
                lock (_cancelLock)
                {
                    _rightHearingInstrument?.Program.Commands[EnableDiscoveryCommand].BlackboardCommand.Invoke(Channel.CreateChannel(_device, Side.Right), PairerCallBackRight, StopPairingCallBackRight);
                }
            }
            catch (Exception ex)
            {
                // Cancels before rethrowing as AccessoryException for both sides, so discovery is
                // disabled and the completion event is raised even though CreateTemporaryBonds
                // then throws without waiting.
                Cancel(CancelReason.Error);
                throw new AccessoryException("An error occured during pairing flow.", Side.Both, AccessoryErrorCode.PairingException, ex);
            }
        }

        /// <summary>
        /// Sends the disable command only to sides whose stop event is still set, which are the
        /// sides that have not signalled stop. It clears the field first so the command is sent at
        /// most once per side.
        /// </summary>
        private void DisableDiscovery()
        {
            lock (_cancelLock)
            {
                _logger.Info("Disabling pairing mode in hearing instruments.");

                if (StopPairingCallBackLeft != null)
                {
                    StopPairingCallBackLeft = null;
                    _leftHearingInstrument?.Program.Commands[DisableDiscoveryCommand].BlackboardCommand.Invoke();
                }

                if (StopPairingCallBackRight != null)
                {
                    StopPairingCallBackRight = null;
                    _rightHearingInstrument?.Program.Commands[DisableDiscoveryCommand].BlackboardCommand.Invoke();
                }
            }

            //Remove callbacks just to be sure
            PairerCallBackLeft = null;
            PairerCallBackRight = null;
        }

        private void OnAccessoryFound(AccessoryDiscoveredEventArgs e)
        {
            EventHelpers.AsyncInvokeHandlers(_logger, this, "AccessoryDiscovered", AccessoryDiscoveredHandler, e);
        }

        private void OnProgressChanged(string message = null)
        {
            int progress = CalculateProgress();
            AccessoryPairingProgressHandler?.Invoke(this, new AccessoryPairingProgressEventArgs(progress, message ?? "pairing"));
        }

        private enum CancelReason
        {
            ByUser,
            Timeout,
            Error
        }

        /// <summary>
        /// Only the first call per session does anything, because it nulls the token source. The
        /// steps run in order: cancel the token, mark cancelled, disable discovery, copy tables,
        /// raise completion, then drop all handlers so no later call raises events.
        /// </summary>
        private void Cancel(CancelReason reason)
        {
            lock (_cancelLock)
            {
                if (_cancellationTokenSource == null)
                {
                    return;
                }
                string cancelReason;
                switch (reason)
                {
                    case CancelReason.ByUser:
                        cancelReason = "(cancelled by user)";
                        break;
                    case CancelReason.Timeout:
                        cancelReason = "(after timeout)";
                        break;
                    case CancelReason.Error:
                        cancelReason = "due to error in Hearing Instrument";
                        break;
                    default: cancelReason = "Unknown reason"; break;
                }
                _logger.Info("Cancelling pairing " + cancelReason + ".");

                _cancellationTokenSource?.SafeCancel();
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;

                IsCancelled = true;
                DisableDiscovery();
                ConsolidatePairingTable();
                // Reports the left table, or the right table when there is no left instrument. The
                // user-cancel flag is true only for ByUser, which comes from Dispose.
                EventHelpers.AsyncInvokeHandlers(_logger, 
                    this,
                    "AccessoryPairingCompleted",
                    AccessoryPairingCompletedHandler,
                    new AccessoryPairingCompletedEventArgs(GetPairingTable(Side.Left) ?? GetPairingTable(Side.Right), null, reason == CancelReason.ByUser));
                //Removing handlers to avoid double run
                ClearHandlers();
            }
        }

        private void ValidateInput()
        {
            if (_leftHearingInstrument == null && _rightHearingInstrument == null)
            {
                throw new ArgumentNullException("_leftHearingInstrument,_rightHearingInstrument");
            }
            if (_duration <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("_duration");
            }
        }

        /// <summary>
        /// Skips an absent side. A present instrument must have the support flag, the pairing-table
        /// property and the disable command, and it must have room left.
        /// </summary>
        private void ValidateHearingInstrument(HearingInstrument hearingInstrument, Side side)
        {
            if (hearingInstrument == null)
            {
                return;
            }

            if (!hearingInstrument.HearingInstrumentProperties.ContainsKey(IsBlePairingSupported)
                || !(bool)hearingInstrument.HearingInstrumentProperties[IsBlePairingSupported].Value)
            {
                throw new InvalidOperationException($"{side} hearing instrument does not support temporary bonding");
            }

            if (!hearingInstrument.HearingInstrumentProperties.ContainsKey(PairingTable))
            {
                throw new InvalidOperationException($"{side} hearing instrument does not support temporary bonding: {PairingTable} property is missing");
            }

            if (!hearingInstrument.Commands.ContainsKey(DisableDiscoveryCommand))
            {
                throw new InvalidOperationException($"{side} hearing instrument does not support temporary bonding: {DisableDiscoveryCommand} command is missing");
            }

            // Counts only Ble2Accessory entries that are not Unpaired. For example, a capacity of
            // 8 with 8 such entries throws PairingTableFull, and 7 entries passes.
            var pairingTableCount = GetPairingTable(side)?.OfType<Ble2Accessory>().Count(ble2Accessory => ble2Accessory.PairingStatus != BlePairingStatus.Unpaired) ?? 0;
            if ((int)hearingInstrument.HearingInstrumentProperties[OsBlePairingTableLength].Value <= pairingTableCount)
            {
                throw new AccessoryException($"{side} hearing instrument does not have space for temporary bonding", side, AccessoryErrorCode.PairingTableFull);
            }
        }

        /// <summary>
        /// Ends a running session as a user cancel. Errors are logged rather than thrown; after the
        /// session has ended, the call does nothing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Cancel(CancelReason.ByUser);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error occured during cancelling of discovery " + ex.Message);
            }
        }

        private void ClearHandlers()
        {
            AccessoryPairingCompletedHandler = null;
            AccessoryPairingProgressHandler = null;
            AccessoryDiscoveredHandler = null;

            PairerCallBackLeft = null;
            PairerCallBackRight = null;

            StopPairingCallBackLeft = null;
            StopPairingCallBackRight = null;
        }
        #endregion
    }
}
