namespace Nibelung.CPD.Device.COC
{
    /// <summary>
    /// Connection Oriented Channel Connection Acceptor. Forms part of the device that implements a Logical Link 
    /// layer over Connection Oriented Channels, i.e. that this device has received.
    /// </summary>
    public interface ICoCConnectionAcceptor
    {
        /// <summary>
        /// Accepts a Connection Oriented Channel connection with the given parameters.
        /// </summary>
        /// <param name="psm">Which PSM the connection is related to.</param>
        /// <param name="destinationParms">The connection oriented requestor's settings.</param>
        /// <param name="incomingDataCallback"></param>
        /// <param name="creditsCallback"></param>
        /// <returns></returns>
        ICoChannel AcceptConnection( ushort psm, CoCConnectionParms destinationParms,
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback );

        /// <summary>
        /// Rejects a Connection Oriented Channel connection request.
        /// </summary>
        /// <param name="reason">Why is the connection rejected</param>
        void RejectConnection( ConnectionRejectReason reason );
    }
}
