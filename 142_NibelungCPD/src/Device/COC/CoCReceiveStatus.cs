namespace Nibelung.CPD.Device.COC
{
    /// <summary>
    /// Enumerates the different possible responses that can be shared with the remote device for a COC virtual 
    /// channel receive request.
    /// </summary>
    public enum CoCReceiveStatus
    {
        /// <summary>
        /// Indicates the CPD level request was successfully completed and that the transmitter may proceed sending 
        /// data via the channel.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Indicates the remote device has sent more data than we are able to reassemble into a single SDU. 
        /// The reason for this is because the PDU we have received either exceeds the SDU size we expected or that 
        /// this new PDU places the reassembled SDU over its limit.
        /// </summary>
        DataTooBig,

        /// <summary>
        /// Indicates that the remote device is out of credits and that no transmission should take place until it 
        /// is granted new credits.
        /// </summary>
        OutOfReceiverCredits,
    }
}
