/*
 * Declares the read-only parts of a certificate request, including a message and its length, each
 * as raw bytes.
 */
namespace CyveZo.Hybrid.Dooku3.Controls.Shared
{
    public interface ICertificateRequestInfo
    {
        byte[] CloudAesBaseKeyVersion { get; }
        byte[] CloudKeyIndex { get; }
        byte[] HiId { get; }
        byte[] UnencryptedMsgByteLength { get; }
        byte[] UnencryptedMsg { get; }
    }
}
