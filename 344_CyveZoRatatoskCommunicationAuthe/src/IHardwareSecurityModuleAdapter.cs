using System.Collections.Generic;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    /// <summary>
    /// The hardware security module (the dongle) that holds the fitting credentials and derives the
    /// session keys from an instrument's challenge.
    /// </summary>
    public interface IHardwareSecurityModuleAdapter
    {
        IFittingAuthKeysResponse GetFittingAuthKeys(ushort keyVersion, ushort keyIndex, ushort fittingType, byte[] hiChallenge);

        IFittingAuthFromSessionTokenResponse GetFittingAuthKeysFromSessionToken(ushort keyVersion, ushort keyIndex, ushort fittingType, byte[] hiChallenge, byte[] tokenBaseKey);

        IFittingAuthCertificateResponse GetFittingAuthCertificate(ushort keyVersion, ushort keyIndex, ushort fittingType, byte[] hiChallenge);

        SecurityCredentials GetSupportedCredentials();
    }

    public interface IFittingAuthKeysResponse
    {
        byte Status { get; }

        string PacketInfoString { get; }

        bool IsSuccess { get; }

        IReadOnlyCollection<byte> EncryptionKey { get; }

        IReadOnlyCollection<byte> EncryptionCounter { get; }

        IReadOnlyCollection<byte> DecryptionKey { get; }

        IReadOnlyCollection<byte> DecryptionCounter { get; }

        IReadOnlyCollection<byte> TokenBaseKey { get; }
    }

    public interface IFittingAuthFromSessionTokenResponse
    {
        bool IsSuccess { get; }

        IReadOnlyCollection<byte> SessionTokenKey { get; }

        IReadOnlyCollection<byte> SessionTokenCounter { get; }

        IReadOnlyCollection<byte> HiSessionTokenKey { get; }

        IReadOnlyCollection<byte> HiSessionTokenCounter { get; }

        IReadOnlyCollection<byte> SessionToken { get; }
    }

    public interface IFittingAuthCertificateResponse
    {
        bool IsSuccess { get; }

        IReadOnlyCollection<byte> EncryptedCertificate { get; }
    }
}
