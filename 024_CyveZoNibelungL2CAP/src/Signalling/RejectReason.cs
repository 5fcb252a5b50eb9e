namespace CyveZo.Nibelung.L2CAP.Signalling
{
    /// <summary>
    /// Reason codes sent in a Command Reject as a 16-bit value on the wire.
    /// </summary>
    internal enum RejectReason : ushort
    {

        CommandNotUnderstood	  = 0x0000, // Command not understood
        SignallingMTUExceeded	  = 0x0001, // Signaling MTU exceeded
        InvalidCIDInRequest	      = 0x0002, // Invalid CID inrequest
    }
}
