/*
 * Reasons a connection oriented channel request may be refused, as passed to
 * ICoCConnectionAcceptor.RejectConnection; None is the first member, so a defaulted value reads as
 * None.
 */
namespace Nibelung.CPD.Device.COC
{
    /// <summary>
    /// Detailed reason for rejecting a connection request.
    /// </summary>
    public enum ConnectionRejectReason
    {
        None,
        LePsmNotSupported,
        NoResourcesAvailable,
        InsufficientAuthentication,
        InsufficientAuthorization,
        InsufficientEncryptionKeySize,
        InsufficientEncryption,
        InvalidSourceCid,
        SourceCidAlreadyAllocated,
        UnacceptableParameters,
        CommandRejected
    }
}
