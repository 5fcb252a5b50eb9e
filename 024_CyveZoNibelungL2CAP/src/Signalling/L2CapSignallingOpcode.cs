namespace CyveZo.Nibelung.L2CAP.Signalling
{
    /// <summary>
    /// From Bluetooth 4.2 Core, Vol 3, Part A, Section 4: 
    /// "L2CAP is channel-based; the channel endpoints in L2CAP are called L2CAP channels and are identified by channel identifiers (CIDs). 
    /// The ranges of CID values are defined in Section 2.1. 
    /// The signaling channel CIDs, 0x0001 and 0x0005 (LE), are created when the ACL-U or AMP-U (BR/EDR) or LE-U(LE) logical link is created, but other signaling channels may be created.
    /// When an L2CAP channel is created with the actual ID of the channel endpoint, CID will refer to a destination (DCID) or source (SCID) channel endpoint.
    /// CIDs with the same value may be used in different logical link instances.To avoid collisions of channel identifiers on bi-directional links, 
    /// the application protocols and profiles need to specify a certain range of dynamic values only, "
    /// 
    /// and ...
    /// 
    /// "The signalling channels, connectionless reception channel, and the LE bearers shall support all the commands associated with signalling packets. 
    /// Any channel using the BR/EDR or high speed bearers and which supports connection oriented traffic only, shall support at least the connection request, 
    /// connection response, configure request and configuration response commands. Any channel which supports AMP traffic only shall support at least
    /// the connection request, connection response, configure request, configuration response and move channel commands. 
    /// Any channel which supports AMP traffic and BR/EDR or high speed bearers shall support all the commands associated with both traffic types. 
    /// Any channel using the enhanced retransmission, streaming, or enhanced credit based flow control modes shall support move channel commands. 
    /// Any channel using the LE bearer shall support the disconnection request, disconnection response, connection parameter update request, connection 
    /// parameter update response, LE connection request, LE connection response, LE credit-based connection request, LE credit-based connection response, 
    /// and the flow control credit commands."
    /// 
    /// </summary>
    public enum L2CapSignallingOpcode : byte
    {
        /// <summary>
        /// The values are the signalling command codes sent on the wire, so they must not be
        /// renumbered. Only the LE codes are listed.
        /// </summary>
        None                              = 0x00,
        CommandReject                     = 0x01,
        DisconnectionRequest              = 0x06,
        DisconnectionResponse             = 0x07,
        ConnectionParameterUpdateRequest  = 0x12,
        ConnectionParameterUpdateResponse = 0x13,
        /// <summary>
        /// The request, the response and the flow control credit use the consecutive codes 0x14 to
        /// 0x16. A CommandReject naming one of these opcodes is routed through
        /// HandleCommandRejected.
        /// </summary>
        LeCreditBasedConnectionRequest    = 0x14,
        LeCreditBasedConnectionResponse   = 0x15,
        LeFlowControlCredit               = 0x16,
    }
}
