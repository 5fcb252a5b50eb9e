using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.L2CAP;

namespace CyveZo.Nibelung
{
    /// <summary>
    /// Provides control of Nibelung and exposes optional features that can be used to customize its behavior.
    /// </summary>
    /// <remarks>
    /// If nothing is changed Nibelung default behavior will be kept and Nibelung
    /// will only behave different if you utilize the users intentions through the 
    /// methods exposed from <see cref="AreFeaturesEnabled"/>.
    /// 
    /// By setting <see cref="EnabledFeatures"/> you enable behavior that changes Nibelung behavior
    /// for all connections.
    ///
    /// Please read the comments on each flag in the <see cref="FeatureFlags"/> before using any of these features.
    /// </remarks>
    public class NibelungOptions
    {
        private readonly Dictionary<CommandOpcode, TimeSpan> _specificCommandStatusTimeOut;
        private readonly Dictionary<CommandOpcode, TimeSpan> _specificCommandCompletedTimeOut;
        private string _toStringValue;

        /// <summary>
        /// A bit flag of features that are enabled.
        /// </summary>
        /// <remarks>
        /// Starts out using <see cref="NibelungOptionsDefaults.DefaultFeatureFlags"/>.
        /// </remarks>
        public FeatureFlags EnabledFeatures { get; }

        /// <summary>
        /// If <c>true</c> then Nibelung will not restart the transport layer during initialization.
        /// </summary>
        /// <remarks>
        /// Starts out using <see cref="NibelungOptionsDefaults.DefaultBypassReboot"/>.
        /// </remarks>
        public bool BypassReboot { get; }

        /// <summary>
        /// How Nibelung uses signalling on channels once they are open.
        /// </summary>
        /// <remarks>
        /// Starts out using <see cref="NibelungOptionsDefaults.DefaultL2CapSignallingMode"/>.
        /// </remarks>
        public L2CapSignallingMode L2CapSignallingMode { get; }

        /// <summary>
        /// Changes the IO mode between Full Async and a selective blocking/asynchronous mode.
        /// </summary>
        /// <remarks>
        /// Starts out using <see cref="NibelungOptionsDefaults.DefaultUseAsynchronousIo"/>.
        /// </remarks>
        public bool UseAsynchronousIo { get; }

        /// <summary>
        /// How long Nibelung wait for a response to a HCI command.
        /// </summary>
        /// <remarks>
        /// Starts out using <see cref="NibelungOptionsDefaults.GetDefaultHciResponseTimeout"/>.
        ///
        /// Timeout are customizable for specific <see cref="CommandOpcode"/>s in the ctor.
        /// </remarks>
        public TimeSpan HciCommandResponseTimeout { get; }

        /// <summary>
        /// How long Nibelung wait for a response to a ATT request.
        /// </summary>
        /// <remarks>
        /// Starts out using <see cref="NibelungOptionsDefaults.GetDefaultAttResponseTimeout"/>.
        /// </remarks>
        public TimeSpan AttCommandResponseTimeout { get; }

        /// <summary>
        /// How long Nibelung wait for a response to a SMP request.
        /// </summary>
        /// <remarks>
        /// Starts out using <see cref="NibelungOptionsDefaults.GetDefaultSmpResponseTimeout"/>.
        /// </remarks>
        public TimeSpan SmpCommandResponseTimeout { get; }

        /// <summary>
        /// How long Nibelung will wait before it fails the open channel since there aren't any more credits before the channel can be used again.
        /// </summary>
        /// <remarks>
        /// Starts out using <see cref="NibelungOptionsDefaults.GetCoCSendTimeout"/>.
        /// </remarks>
        public TimeSpan CoCSendTimeout { get; }

        /// <summary>
        /// How long Nibelung will wait for the channel to close when there are still buffers allocated.
        /// </summary>
        /// <remarks>
        /// Starts out using <see cref="NibelungOptionsDefaults.GetCoCDisconnectTimeout"/>.
        /// </remarks>
        public TimeSpan CoCDisconnectTimeout { get; }

        /// <summary>
        /// Creates a new instance using defaults for options.
        /// </summary>
        public NibelungOptions()
        {
            EnabledFeatures = NibelungOptionsDefaults.DefaultFeatureFlags;
            BypassReboot = NibelungOptionsDefaults.DefaultBypassReboot;
            UseAsynchronousIo = NibelungOptionsDefaults.DefaultUseAsynchronousIo;
            L2CapSignallingMode = NibelungOptionsDefaults.DefaultL2CapSignallingMode;
            HciCommandResponseTimeout = NibelungOptionsDefaults.GetDefaultHciResponseTimeout();
            AttCommandResponseTimeout = NibelungOptionsDefaults.GetDefaultAttResponseTimeout();
            SmpCommandResponseTimeout = NibelungOptionsDefaults.GetDefaultSmpResponseTimeout();
            CoCSendTimeout = NibelungOptionsDefaults.GetCoCSendTimeout();
            CoCDisconnectTimeout = NibelungOptionsDefaults.GetCoCDisconnectTimeout();

            // Both override maps start empty, so every opcode falls back on
            // HciCommandResponseTimeout.
            _specificCommandStatusTimeOut = new Dictionary<CommandOpcode, TimeSpan>();
            _specificCommandCompletedTimeOut = new Dictionary<CommandOpcode, TimeSpan>();
        }

        /// <summary>
        /// Creates a new instance customized based on the given options.
        /// </summary>
        public NibelungOptions(FeatureFlags featureFlags, bool bypassReboot, bool useAsynchronousIo, L2CapSignallingMode l2CapSignallingMode, TimeSpan hciCommandResponseTimeout, TimeSpan attCommandResponseTimeout, TimeSpan smpCommandResponseTimeout, TimeSpan coCSendTimeout, TimeSpan coCDisconnectTimeout, IDictionary<CommandOpcode, TimeSpan> specificCommandStatusTimeouts = null, IDictionary<CommandOpcode, TimeSpan> specificCommandCompleteTimeouts = null)
        {
            EnabledFeatures = featureFlags;
            BypassReboot = bypassReboot;
            UseAsynchronousIo = useAsynchronousIo;
            L2CapSignallingMode = l2CapSignallingMode;
            HciCommandResponseTimeout = hciCommandResponseTimeout;
            AttCommandResponseTimeout = attCommandResponseTimeout;
            SmpCommandResponseTimeout = smpCommandResponseTimeout;
            CoCSendTimeout = coCSendTimeout;
            CoCDisconnectTimeout = coCDisconnectTimeout;

            // ToDictionary copies the caller's entries, so later changes to the caller's
            // dictionary do not reach this instance. Clone relies on this because it passes this
            // instance's own dictionaries back in.
            _specificCommandStatusTimeOut = specificCommandStatusTimeouts == null
                        ? new Dictionary<CommandOpcode, TimeSpan>()
                        : specificCommandStatusTimeouts.ToDictionary(kv => kv.Key, kv => kv.Value);

            _specificCommandCompletedTimeOut = specificCommandCompleteTimeouts == null
                        ? new Dictionary<CommandOpcode, TimeSpan>()
                        : specificCommandCompleteTimeouts.ToDictionary(kv => kv.Key, kv => kv.Value);

            static void ValidateHciTimeout(string command, string commandType, TimeSpan value)
            {
                // The cast truncates toward zero, so a value such as -0.5 ms becomes 0 and passes.
                // Only a whole negative millisecond or less is rejected. Zero is accepted.
                if ((long)value.TotalMilliseconds < 0)
                {
                    // The override is reported under a composed name rather than a parameter name,
                    // so the message shows which opcode and which timeout type failed.
                    throw new ArgumentOutOfRangeException(paramName: "Command: " + command + " (" + commandType + ")",
                                                          message: "Must be positive");
                }
            }

            // This runs after assignment, but the check reads the argument itself, so the order
            // makes no difference to what is rejected.
            if ((long)hciCommandResponseTimeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(hciCommandResponseTimeout),
                                                      "Must be positive");
            }

            if ((long)attCommandResponseTimeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(attCommandResponseTimeout),
                                                      "Must be positive");
            }

            if ((long)smpCommandResponseTimeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(smpCommandResponseTimeout),
                                                      "Must be positive");
            }

            if ((long)coCSendTimeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(coCSendTimeout),
                                                      "Must be positive");
            }

            if ((long)coCDisconnectTimeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(coCDisconnectTimeout),
                                                      "Must be positive");
            }

            // Validation runs over the copies made above, so the overrides checked are exactly the
            // ones kept. A failure throws from the constructor, and the partly filled instance is
            // never handed out.
            foreach (var kv in _specificCommandStatusTimeOut)
            {
                ValidateHciTimeout(command: kv.Key.Name, commandType: "Command-Status", kv.Value);
            }

            foreach (var kv in _specificCommandCompletedTimeOut)
            {
                ValidateHciTimeout(command: kv.Key.Name, commandType: "Command-Completed", kv.Value);
            }
        }

        /// <summary>
        /// Creates a clone of this instance.
        /// </summary>
        public NibelungOptions Clone()
        {
            // We could use MemberWiseClone, however this requires less mind overhead to ensure correctness allowing easy extension of options.
            return new NibelungOptions(EnabledFeatures, BypassReboot, UseAsynchronousIo, L2CapSignallingMode, HciCommandResponseTimeout, AttCommandResponseTimeout, SmpCommandResponseTimeout, CoCSendTimeout, CoCDisconnectTimeout, _specificCommandStatusTimeOut, _specificCommandCompletedTimeOut);
        }

        /// <summary>
        /// The timeout for the status of a specific HCI command. If not found then the <see cref="HciCommandResponseTimeout"/> value is returned.
        /// </summary>
        public TimeSpan GetHciCommandStatusTimeout(CommandOpcode opcode)
        {
            // This gives a named ArgumentNullException for a null opcode instead of an exception
            // from the dictionary lookup.
            if (opcode == null)
            {
                throw new ArgumentNullException(nameof(opcode));
            }

            // A per-opcode Status override takes precedence. Without one, the general HCI timeout
            // applies.
            if (_specificCommandStatusTimeOut.TryGetValue(opcode, out var result))
            {
                return result;
            }

            return HciCommandResponseTimeout;
        }

        /// <summary>
        /// The timeout for the completed event from a specific HCI command that additionally has a status event. If not found then the <see cref="HciCommandResponseTimeout"/> value is returned.
        /// </summary>
        public TimeSpan GetHciCommandCompletedTimeout(CommandOpcode opcode)
        {
            if (opcode == null)
            {
                throw new ArgumentNullException(nameof(opcode));
            }

            // Completed overrides are looked up independently of Status overrides, so an opcode
            // can override one and fall back on the other.
            if (_specificCommandCompletedTimeOut.TryGetValue(opcode, out var result))
            {
                return result;
            }

            return HciCommandResponseTimeout;
        }

        /// <summary>
        /// The isEnabled check for what features are enabled on top of the base enabled <see cref="EnabledFeatures" />.
        /// </summary>
		public bool AreFeaturesEnabled(FeatureFlags featureFlags)
        {
            // BypassStandardSetup does more than enable itself. While it is set, Afh and
            // SecurityManager always report disabled, even if their own bits are set.
            var isBypassActive = EnabledFeatures.HasFlag(FeatureFlags.BypassStandardSetup);

            // Every flag in the request must pass its own check. Passing no flags at all returns
            // true, because none of the checks below match.
            if (featureFlags.HasFlag(FeatureFlags.BypassStandardSetup) && !isBypassActive)
            {
                return false;
            }

            if (featureFlags.HasFlag(FeatureFlags.MergeScanReports))
            {
                if (!EnabledFeatures.HasFlag(FeatureFlags.MergeScanReports))
                {
                    return false;
                }
            }

            if (featureFlags.HasFlag(FeatureFlags.NoAclData))
            {
                if (!EnabledFeatures.HasFlag(FeatureFlags.NoAclData))
                {
                    return false;
                }
            }

            // Afh requires its own bit and also requires that the bypass is off.
            if (featureFlags.HasFlag(FeatureFlags.Afh))
            {
                if (isBypassActive || !EnabledFeatures.HasFlag(FeatureFlags.Afh))
                {
                    return false;
                }
            }

            // SecurityManager follows the same rule as Afh. Both its bit and an inactive bypass
            // are needed.
            if (featureFlags.HasFlag(FeatureFlags.SecurityManager))
            {
                if (isBypassActive || !EnabledFeatures.HasFlag(FeatureFlags.SecurityManager))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a human readable form of this instance.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // The text is built once and then cached. This holds because every property and both
            // override dictionaries are fixed after construction. The debugger note is captured on
            // the first call and is not re-evaluated afterwards.
            if (_toStringValue == null)
            {
                StringBuilder builder = new StringBuilder();

                // This only changes the wording of the header. The timeout values shown are the
                // ones stored in this instance.
                var inDebugMode = Debugger.IsAttached ? " (Running under a Debugger. Higher than normal timeouts used!)" : string.Empty;

                builder.AppendLine(" Timeout for specific HCI commands:");
                AddSpecificCommandTimeouts(builder)
                    .AppendLine()
                    .AppendLine(" Timeout for all other HCI Commands : (" + HciCommandResponseTimeout.ToString(GetFormatStringForTimeSpan(HciCommandResponseTimeout)) + ")")
                    .AppendLine()
                    .AppendLine(" Other timeouts" + inDebugMode + ":")
                    .AppendLine("   AttCommandResponseTimeout : (" + AttCommandResponseTimeout.ToString(GetFormatStringForTimeSpan(AttCommandResponseTimeout)) + ")")
                    .AppendLine("   SmpCommandResponseTimeout : (" + SmpCommandResponseTimeout.ToString(GetFormatStringForTimeSpan(SmpCommandResponseTimeout)) + ")")
                    .AppendLine("   CoCSendTimeout            : (" + CoCSendTimeout.ToString(GetFormatStringForTimeSpan(CoCSendTimeout)) + ")")
                    .AppendLine("   CoCDisconnectTimeout      : (" + CoCDisconnectTimeout.ToString(GetFormatStringForTimeSpan(CoCDisconnectTimeout)) + ")")
                    .AppendLine()
                    .AppendLine(" Settings:")
                    .AppendLine($"   L2CapSignalling Mode      : {L2CapSignallingMode}")
                    .AppendLine($"   Bypass Reboot             : {BypassReboot}")
                    .AppendLine($"   Using Asynchronous IO     : {UseAsynchronousIo}")
                    .AppendLine()
                    .AppendLine(" Feature Flags:")
                    .AppendLine($"   AFH                     : {EnabledFeatures.HasFlag(FeatureFlags.Afh)} (actual: {AreFeaturesEnabled(FeatureFlags.Afh)})")
                    .AppendLine($"   MergeScanReports        : {EnabledFeatures.HasFlag(FeatureFlags.MergeScanReports)} (actual: {AreFeaturesEnabled(FeatureFlags.MergeScanReports)})")
                    .AppendLine($"   BypassStandardSetup     : {EnabledFeatures.HasFlag(FeatureFlags.BypassStandardSetup)} (actual: {AreFeaturesEnabled(FeatureFlags.BypassStandardSetup)})")
                    .AppendLine($"   NoAclData               : {EnabledFeatures.HasFlag(FeatureFlags.NoAclData)} (actual: {AreFeaturesEnabled(FeatureFlags.NoAclData)})");

                _toStringValue = builder.ToString();
            }

            return _toStringValue;
        }

        [ExcludeFromCodeCoverage]
        private StringBuilder AddSpecificCommandTimeouts(StringBuilder sb)
        {
            var completedSeen = new HashSet<CommandOpcode>();

            // The padding width depends only on the Completed overrides. The longest Completed
            // name plus the three leading spaces and one trailing space fits exactly. For example,
            // a 10-character name gives width 14. A longer Status-only name is not cut off,
            // because PadRight never truncates; it just pushes its colon further right.
            var indent = _specificCommandCompletedTimeOut.Any() ? _specificCommandCompletedTimeOut.Max(kv => kv.Key.Name.Length) + 4 : 4;

            static string FormatTime(TimeSpan value)
            {
                return value.ToString(GetFormatStringForTimeSpan(value));
            }

            void BuildLine(string header, int indent, string rest)
            {
                sb.Append(header.PadRight(indent))
                  .AppendLine(rest);
            }

            // Overrides are listed from longest to shortest timeout. An opcode that has both a
            // Status and a Completed override is printed once, on a combined line.
            foreach (var kv in _specificCommandStatusTimeOut.OrderByDescending(kv => kv.Value))
            {
                var status = FormatTime(kv.Value);

                if (_specificCommandCompletedTimeOut.TryGetValue(kv.Key, out var completedTimeSpan))
                {
                    var completed = FormatTime(completedTimeSpan);

                    BuildLine(header: "   " + kv.Key.Name + " ", indent, rest: ": (Status: " + status + ", Completed: " + completed + ")");

                    // This records that the Completed value was already printed, so the second
                    // loop skips the opcode.
                    completedSeen.Add(kv.Key);
                }
                else
                {
                    BuildLine(header: "   " + kv.Key.Name + " ", indent, rest: ": (Status: " + status + ")");
                }
            }

            // This covers opcodes that have only a Completed override, again longest first.
            foreach (var kv in _specificCommandCompletedTimeOut.Where(kv => !completedSeen.Contains(kv.Key)).OrderByDescending(kv => kv.Value))
            {
                var completed = FormatTime(kv.Value);

                BuildLine(header: "   " + kv.Key.Name + " ", indent, rest: ": (Completed: " + completed + ")");
            }

            return sb;
        }

        [ExcludeFromCodeCoverage]
        private static string GetFormatStringForTimeSpan(TimeSpan value)
        {
            // The format is chosen from the Minutes and Seconds components, not the totals. For
            // example, 1.5 s gives "1s 500ms", and 250 ms gives "250ms". "fff" always prints three
            // digits, so 5 ms prints as "005ms".
            if (value.Minutes > 0)
            {
                return "m'm 's's 'fff'ms'";
            }
            else if (value.Seconds > 0)
            {
                return "s's 'fff'ms'";
            }
            else
            {
                // Below one second only the millisecond part is printed. A zero timeout prints as
                // "000ms".
                return "fff'ms'";
            }
        }
    }
}
