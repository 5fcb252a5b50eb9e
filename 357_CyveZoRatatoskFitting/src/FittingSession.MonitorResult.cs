/*
 * Holds one side's monitored hearing-instrument state at one moment and compares such snapshots so
 * that change events can carry the old and new values. FittingSessionMonitorResultValue wraps a
 * RatatoskNodeMonitorResult and reads connection, battery, signal, state and receiver data through
 * to it. It adds an optional collection of plugin results, and two internal constructors copy an
 * existing value while replacing either the node result or the plugin results.
 * MonitorResultValueChangedEventArgs pairs an old and a new value for one side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.HardwareExtensions;
using HearingInstrumentState = CyveZo.Ratatosk.Product.HearingInstrumentState;

namespace CyveZo.Ratatosk.Fitting
{
    /// <summary>
	/// Represents one monitor result for a single side, at a specific moment.
	/// </summary>
	public class FittingSessionMonitorResultValue
    {
        /// <summary>
        /// Built from the node in the public constructors. The copy constructors reassign it after
        /// chaining, so the instance created by the chained call is dropped there.
        /// </summary>
        internal readonly RatatoskNodeMonitorResult RatatoskNodeMonitorResult;

        public FittingSessionMonitorResultValue(Side side, FittingNetworkNode node)
        {
            Side = side;
            Node = node;
            RatatoskNodeMonitorResult = new RatatoskNodeMonitorResult(node);
        }

        /// <summary>
        /// Takes the side from the node itself, so node must not be null because node.Side is read
        /// before the chained constructor runs.
        /// </summary>
        public FittingSessionMonitorResultValue(FittingNetworkNode node)
            : this(node.Side, node)
        {
        }

        /// <summary>
        /// Internal constructor to be used when replacing the monitor result for a specific node
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="ratatoskNodeMonitorResult">a new RatatoskNodeMonitorResult to use instead of the original ones</param>
        internal FittingSessionMonitorResultValue(
            FittingSessionMonitorResultValue original,
            RatatoskNodeMonitorResult ratatoskNodeMonitorResult)
            : this(original.Side, ratatoskNodeMonitorResult.Node)
        {
            // The chained call has already set Node from the replacement result's node. Here the
            // field is switched to that replacement result, and the plugin results are carried
            // over unchanged from the original.
            RatatoskNodeMonitorResult = ratatoskNodeMonitorResult;
            MonitorResults = original.MonitorResults;
        }

        /// <summary>
        /// Internal constructor to be used when replacing the custom monitor result ONLY
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="monitorResults">The new AdditionalMonitorResults item</param>
        internal FittingSessionMonitorResultValue(
            FittingSessionMonitorResultValue original,
            IEnumerable<INodeMonitorResult> monitorResults)
            : this(original.Side, original.Node)
        {
            // Keeps the original node result and node, so the copy differs from the original only
            // in MonitorResults.
            RatatoskNodeMonitorResult = original.RatatoskNodeMonitorResult;
            MonitorResults = monitorResults;
        }

        internal Side Side { get; }
        /// <summary>
        /// These properties hold no copies and read through to the wrapped node result on every
        /// access.
        /// </summary>
        public bool IsConnected => RatatoskNodeMonitorResult.IsConnected;
        public bool IsBatteryOK => RatatoskNodeMonitorResult.IsBatteryOK;
        public int? BatteryLevel => RatatoskNodeMonitorResult.BatteryLevel;
        public SignalStrengthValue SignalStrength => RatatoskNodeMonitorResult.SignalStrength;
        public ReceiverParseResult ReceiverParseResult => RatatoskNodeMonitorResult.ReceiverParseResult;

        public HearingInstrumentState HearingInstrumentState => RatatoskNodeMonitorResult.HearingInstrumentState;

        /// <summary>
		/// If the fittingsession monitor has a plugin that gives additional results, these will be here. 
        /// </summary>
        /// <remarks>This may be null if no plugin is installed that gives additional results</remarks>
		public IEnumerable<INodeMonitorResult> MonitorResults { get; }

		/// <summary>
		/// ToString tolerates a null Node. Equals and GetHashCode ignore it, as they also ignore
		/// IsReported.
		/// </summary>
		internal FittingNetworkNode Node { get; }

		/// <summary>
		/// Used when dispatching event that it has been reported
		/// </summary>
		internal bool IsReported { get; set; }

        /// <summary>
        /// Compares by value rather than by reference. Signal strength is compared only by its
        /// normalized value, so two results whose raw signals differ but normalize alike are equal.
        /// Plugin results are compared in sequence order, so the same items in another order make
        /// the values unequal.
        /// </summary>
        public bool Equals(FittingSessionMonitorResultValue other)
        {
			if (other == null)
			{
				return false;
			}

            return (Side == other.Side)
                && (IsBatteryOK == other.IsBatteryOK)
                && (BatteryLevel == other.BatteryLevel)
                && (IsConnected == other.IsConnected)
                && (SignalStrength == null && other.SignalStrength == null ||
                   SignalStrength?.NormalizedSignalStrength == other.SignalStrength?.NormalizedSignalStrength)
                && (HearingInstrumentState == other.HearingInstrumentState)
                && (ReceiverParseResult == null && other.ReceiverParseResult == null ||
                    ReceiverParseResult != null && ReceiverParseResult.Equals(other.ReceiverParseResult))
                && (MonitorResults == null && other.MonitorResults == null ||
                    MonitorResults != null && other.MonitorResults != null && MonitorResults.SequenceEqual(other.MonitorResults));    
        }

		/// <summary>
		/// Combines the same fields that Equals checks, with each null or missing value
		/// contributing 0. Plugin results are hashed in enumeration order, which keeps this
		/// consistent with the ordered SequenceEqual.
		/// </summary>
		public override int GetHashCode()
        {
            return HashUtility.CombineHashValues(
                Side.GetHashCode(),
                IsBatteryOK.GetHashCode(),
                BatteryLevel.HasValue ? BatteryLevel.GetHashCode() : 0,
                IsConnected.GetHashCode(),
                (SignalStrength != null) ? SignalStrength.GetHashCode() : 0,
                HearingInstrumentState.GetHashCode(),
                (ReceiverParseResult != null) ? ReceiverParseResult.GetHashCode() : 0,
                (MonitorResults != null) ?
                    HashUtility.CombineHashValues(MonitorResults.Select(x => x.GetHashCode()).ToArray()) : 0);
        }

		public override string ToString()
		{
			// Each plugin result is wrapped in parentheses and joined with commas, for example
			// "(a),(b)". A null collection prints as N/A.
			var additionalResultsString = MonitorResults == null ? "N/A" : string.Join(",", MonitorResults.Select(entry => $"({entry})"));
            var signalStrengthToString = SignalStrength == null ? "<none>" : SignalStrength.ToString();
            var serialNumberString = Node != null ? Node.SerialNumber : "N/A";
            var addressString = Node != null ? Node.Address.ToString() : "N/A";

            // A disconnected result leaves out battery, state and receiver fields, since only the
            // connection and signal data are shown for it.
            if (!IsConnected)
			{
				return
					$"Side: {Side}, Serial={serialNumberString}, Address={addressString}, Connected: {IsConnected}, Signal Strength: {signalStrengthToString}, CustomValues=[{additionalResultsString}]]";
			}

			return 
				$"Side: {Side}, Serial={serialNumberString}, Address={addressString}, BatteryOK: {IsBatteryOK}," +
				$" BatteryLevel: {(BatteryLevel.HasValue ? BatteryLevel.ToString() : "Unknown")}," +
				$" Connected: {IsConnected}, Signal Strength: {signalStrengthToString}, State: {HearingInstrumentState}," +
				$" ReceiverParseResult: " + ReceiverParseResult +
				$", CustomValues=[{additionalResultsString}]]";
		}
	}

	/// <summary>
	/// Raised with the side it concerns and both snapshots. OldValue and NewValue are passed
	/// through as given, with no null check in this constructor.
	/// </summary>
	public class MonitorResultValueChangedEventArgs : EventArgs
    {
        public Side Side { get; }
        public FittingSessionMonitorResultValue OldValue { get; }
        public FittingSessionMonitorResultValue NewValue { get; }

        public MonitorResultValueChangedEventArgs(
            Side side,
            FittingSessionMonitorResultValue oldValue,
            FittingSessionMonitorResultValue newValue)
        {
            Side = side;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public override string ToString()
        {
            return $"Monitor Results for side: {Side}, oldValue {OldValue}, newValue {NewValue}";
        }
    }
}
