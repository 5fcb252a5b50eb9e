using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.HCI.Events;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Static data gathered from Le Connection Complete event (and optionally from Le Connection Update Complete event)
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("ReSharper", "MemberCanBeInternal")]
    public class ConnectionParameters
    {
        /// <summary>
        /// Defined in units of 1.25ms between 7.5 ms and 4000 ms
        /// </summary>
        public ushort ConnectionInterval { get; internal set; }

        /// <summary>
        /// Counted in connection events that the peripheral may skip; it has no time unit.
        /// </summary>
        public ushort ConnectionLatency { get; internal set; }

        /// <summary>
        /// Defined in units of 10 ms between 100 ms and 32000 ms
        /// </summary>
        public ushort SupervisionTimeout { get; internal set; }

        /// <summary>
        /// Defined in units of 0.625 ms
        /// </summary>
        public ushort MinCeLength { get; internal set; }

        /// <summary>
        /// Defined in units of 0.625 ms
        /// </summary>
        public ushort MaxCeLength { get; internal set; }

        /// <summary>
        /// Makes a field-by-field copy, so callers can change the clone without affecting the
        /// stored parameters. Any new property must be added here.
        /// </summary>
        public ConnectionParameters Clone()
        {
            return new ConnectionParameters
            {
                ConnectionInterval = ConnectionInterval,
                ConnectionLatency = ConnectionLatency,
                MaxCeLength = MaxCeLength,
                MinCeLength = MinCeLength,
                SupervisionTimeout = SupervisionTimeout,
            };
        }

        /// <summary>
        /// Prints the raw unit counts, not milliseconds. For example, ConnectionInterval 24 means
        /// 30 ms.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"ConnectionInterval: {ConnectionInterval}, ConnectionLatency: {ConnectionLatency}, SupervisionTimeout: {SupervisionTimeout}, MinCeLength: {MinCeLength}, MaxCeLength: {MaxCeLength}";
        }
    }
}
