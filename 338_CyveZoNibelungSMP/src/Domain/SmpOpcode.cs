/*
 * Lists the one-byte Security Manager Protocol command codes from 0x01 to 0x0E, with None at 0x00.
 * ISecurityManager uses them to name both the command sent and the response expected.
 */
namespace CyveZo.Nibelung.SMP.Domain
{
    public enum SmpOpcode : byte
    {
        None = 0x00,

        PairingRequest = 0x01,
        PairingResponse = 0x02,
        PairingConfirm = 0x03,
        PairingRandom = 0x04,
        PairingFailed = 0x05,
        EncryptionInformation = 0x06,
        MasterIdentification = 0x07,
        IdentityInformation = 0x08,
        IdentityAddressInformation = 0x09,
        SigningInformation = 0x0A,
        SecurityRequest = 0x0B,
        PairingPublicKey = 0x0C,
        PairingDhKeyCheck = 0x0D,
        PairingKeypressNotification = 0x0E,
    }
}
