/*
 * Carries the get-only settings used to create a connection, all set once through the constructor.
 * Helper properties derive the priority, white-list use and event throttling from
 * CreateConnectionFlags and InitiatorFilterPolicy. FinalConnLatency folds high priority into the
 * latency value. DumpParameters renders every setting, with millisecond conversions, as multi-line
 * diagnostic text.
 */
using System.Text;
using Nibelung.Domain;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.HCI.Domain;

namespace CyveZo.Nibelung.HCI
{
    public class CreateConnectionParameters
    {
        /// <summary>
        /// Top bit of the 16-bit latency (0x8000); FinalConnLatency ORs it in for high-priority
        /// connections.
        /// </summary>
        private const ushort HighLatencyBit = 1 << 15;

        #region Constructor

        /// <summary>
        /// Stores every value as given, with no range or null checks, so peerAddress or
        /// connectionPrepare may be null and a minimum interval larger than the maximum is
        /// accepted.
        /// </summary>
        public CreateConnectionParameters(ushort scanInterval, ushort scanWindow, ConnectFilterPolicy initiatorFilterPolicy, Address peerAddress, OwnAddressType ownAddressType,
            ushort connIntervalMin, ushort connIntervalMax, ushort connLatency, ushort supervisionTimeout, ushort minCeLength, ushort maxCeLength, CreateConnectionFlags connectionFlags, ConnectionPrepare connectionPrepare)
        {
            ScanInterval = scanInterval;
            ScanWindow = scanWindow;
            InitiatorFilterPolicy = initiatorFilterPolicy;
            PeerAddress = peerAddress;
            OwnAddressType = ownAddressType;
            ConnIntervalMin = connIntervalMin;
            ConnIntervalMax = connIntervalMax;
            ConnLatency = connLatency;
            SupervisionTimeout = supervisionTimeout;
            MinCeLength = minCeLength;
            MaxCeLength = maxCeLength;
            CreateConnectionFlags = connectionFlags;
            ConnectionPrepare = connectionPrepare;
        }

    #endregion

    #region Parameters

    public ushort ScanInterval { get; }

        public ushort ScanWindow { get; }

        public ConnectFilterPolicy InitiatorFilterPolicy { get; }

        public Address PeerAddress { get; }

        public OwnAddressType OwnAddressType { get; }

        public ushort ConnIntervalMin { get; }

        public ushort ConnIntervalMax { get; }

        public ushort ConnLatency { get; }

        public ushort SupervisionTimeout { get; }

        public ushort MinCeLength { get; }

        public ushort MaxCeLength { get; }

        public CreateConnectionFlags CreateConnectionFlags { get; }

        public ConnectionPrepare ConnectionPrepare { get; }

        #endregion

        #region Dump

        /// <summary>
        /// Dumps the parameters.
        /// </summary>
        /// <remarks>
        /// A good way to create verbose diagnostic 
        /// </remarks>
        public string DumpParameters()
        {
            var sb = new StringBuilder();

            sb.AppendFormatLine("scanInterval        : {0} mu ({1:0.00} ms)", ScanInterval,
                MsMuConverter.ToMs(ScanInterval));
            sb.AppendFormatLine("scanWindow          : {0} mu ({1:0.00} ms)", ScanWindow, MsMuConverter.ToMs(ScanWindow));
            sb.AppendFormatLine("filterPolicy        : {0}", InitiatorFilterPolicy);
            sb.AppendFormatLine("peerAddress         : {0}", PeerAddress);
            sb.AppendFormatLine("ownAddressType      : {0}", OwnAddressType);
            // Interval units are turned into milliseconds here by multiplying by 1.25 instead of
            // going through MsMuConverter; for example, 24 prints as 30.00 ms.
            sb.AppendFormatLine("Connection-Interval : {0} mu - {1} mu ({2:0.00} ms - {3:0.00} ms)", ConnIntervalMin,
                ConnIntervalMax, ConnIntervalMin * 1.25, ConnIntervalMax * 1.25);
            // Shows the raw latency in decimal next to FinalConnLatency in hex, so a high-priority
            // latency of 4 prints as 4 events (0x8004).
            sb.AppendFormatLine("ConnLatency         : {0} events (0x{1:X})", ConnLatency, FinalConnLatency);
            // The timeout counts 10 ms steps, so 400 prints a total of 4000ms.
            sb.AppendFormatLine("supervisionTimeout  : {0} x10ms (total: {1}ms)", SupervisionTimeout,
                SupervisionTimeout * 10);
            sb.AppendFormatLine("CE-Length           : {0} - {1}", MinCeLength, MaxCeLength);
            // Uses the same flag test as IsHighPriority.
            sb.AppendFormatLine("Connection Type     : {0}",
                CreateConnectionFlags.HasFlag(CreateConnectionFlags.HighPriorityConnection)
                    ? "High-Priority"
                    : "Low-Priority");
            sb.AppendFormatLine("Flags               : {0}", CreateConnectionFlags.ToString());
            // Only reports whether the delegate is set; it is not called here.
            sb.AppendFormatLine("ConnectionPrepare   : {0}", ConnectionPrepare == null ? "<none>" : "delegate defined");

            return sb.ToString();
        }

        #endregion

        #region Helpers


        public bool IsHighPriority => CreateConnectionFlags.HasFlag(CreateConnectionFlags.HighPriorityConnection);


        /// <summary>
        /// Example: ConnLatency 4 with HighPriorityConnection set gives 0x8004 (32772), and without
        /// the flag it stays 4. A latency that already has bit 15 set is unchanged by the OR.
        /// </summary>
        public ushort FinalConnLatency => IsHighPriority ? (ushort)(ConnLatency | HighLatencyBit) : ConnLatency;


        /// <summary>
        /// True only for the UseWhiteList filter policy; any other policy value gives false.
        /// </summary>
        public bool UseWhiteList => InitiatorFilterPolicy == ConnectFilterPolicy.UseWhiteList;


        public bool ThrottleEvents => CreateConnectionFlags.HasFlag(CreateConnectionFlags.ThrottleEvents);

        #endregion
    }
}
