using CyveZo.Nibelung.HCI;
using CyveZo.Ratatosk.Communication.Cpd.Response;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack
{
    /// <summary>
    /// HCI layer with the vendor fitting-authentication commands.
    /// </summary>
    public interface IJalvivikHciLayer : IHciLayer
    {
        FittingAuthKeysResponse JalvivikGetFittingAuthKeys(ushort keyVersion, ushort keyIndex, ushort type, byte[] hiChallenge);

        FittingAuthCertificateResponse JalvivikGetFittingAuthCertificate(ushort keyVersion, ushort keyIndex, ushort type, byte[] hiChallenge);

        FittingAuthFromSessionTokenResponse JalvivikGetFittingAuthKeysFromSessionToken(ushort keyVersion, ushort keyIndex, ushort type, byte[] hiChallenge, byte[] tokenBaseKey);
    }
}
