/*
 * Immutable holder for four preferred connection parameters: the minimum and maximum connection
 * interval, the connection latency and the supervision timeout. The constructor stores each ushort
 * as given and checks nothing. Any range rules, such as the minimum interval not exceeding the
 * maximum, rest with the caller.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.GAP
{
    [ExcludeFromCodeCoverage]
    public class PreferredConnectionParameters
    {
        #region Properties

        public ushort ConnIntervalMin { get; }
        public ushort ConnIntervalMax { get; }
        public ushort ConnLatency { get; }
        public ushort SupervisionTimeout { get; }

        #endregion

        #region Constructors

        public PreferredConnectionParameters(ushort connIntervalMin, ushort connIntervalMax, ushort connLatency, ushort supervisionTimeout)
        {
            ConnIntervalMin = connIntervalMin;
            ConnIntervalMax = connIntervalMax;
            ConnLatency = connLatency;
            SupervisionTimeout = supervisionTimeout;
        }

        #endregion

        #region Custom formatters

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"ConnIntervalMin: {ConnIntervalMin}, ConnIntervalMax: {ConnIntervalMax}, " +
                   $"ConnLatency: {ConnLatency}, SupervisionTimeout: {SupervisionTimeout}";
        }

        #endregion
    }
}
