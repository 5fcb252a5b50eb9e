/*
 * Result codes of a credit-based connection request, ushort-backed; zero is success, and
 * RejectConnection takes any of the others.
 */
namespace CyveZo.Nibelung.Communication.Base.L2CAP.Response
{
    public enum LeCreditBasedConnectionResult : ushort
    {
        /// <summary>
        /// The codes are not contiguous: 0x0001 and 0x0003 are absent, and CommandRejected is
        /// 0x00ff.
        /// </summary>
        Success                         = 0x0000,
        LePsmNotSupported               = 0x0002,
        NoResourcesAvailable            = 0x0004,
        InsufficientAuthentication      = 0x0005,
        InsufficientAuthorization       = 0x0006,
        InsufficientEncryptionKeySize   = 0x0007,
        InsufficientEncryption          = 0x0008,
        InvalidSourceCid                = 0x0009,
        SourceCidAlreadyAllocated       = 0x000a,
        UnacceptableParameters          = 0x000b,
        CommandRejected                 = 0x00ff
    }
}
