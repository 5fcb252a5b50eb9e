namespace CyveZo.Nibelung.Communication.Base.L2CAP.Response
{
    /// <summary>
    /// Response to an L2CAP signalling disconnection request
    /// </summary>
    public class L2CapSignallingDisconnectResponse : L2CapSignallingResponseBase
    {
        /// <summary>
        /// Signalling Identifier of the Disconnection request as detailed in core specification.
        /// This is populated by the core stack.
        /// </summary>
        public byte RemoteIdentifier { get; }

        /// <summary>
        /// L2CAP Channel Identifier of the local channel endpoint.
        /// </summary>
        /// <remarks>
        /// Value of 0xFFFF indicates rejection.
        /// </remarks>
        public ushort SourceCid { get; }

        /// <summary>
        /// L2CAP Channel Identifier of the remote channel endpoint.
        /// </summary>
        /// <remarks>
        /// Value of 0xFFFF indicates rejection.
        /// </remarks>
        public ushort DestinationCid { get; }

        /// <summary>
        /// Constructs an instance of this class
        /// </summary>
        /// <param name="remoteIdentifier">Signalling Identifier of the original request. This is automatically populated by the <see cref="ILeCommands"/> implementation, and should not be set manually.</param>
        /// <param name="sourceCid">L2CAP Channel Identifier of the local channel endpoint.</param>
        /// <param name="destinationCid">L2CAP Channel Identifier of the remote channel endpoint.</param>
        public L2CapSignallingDisconnectResponse(byte remoteIdentifier, ushort sourceCid, ushort destinationCid)
        {
            // Values are stored as given; no check is made here for the 0xFFFF rejection marker.
            RemoteIdentifier = remoteIdentifier;
            SourceCid = sourceCid;
            DestinationCid = destinationCid;
        }

        public override string ToString()
        {
            // A rejected response shows as 65535 for both channel identifiers.
            return string.Format("RemoteIdentifier: {0}, SourceCid: {1}, DestinationCid: {2}", RemoteIdentifier, SourceCid, DestinationCid);
        }
    }
}
