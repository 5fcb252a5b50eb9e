using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Security;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class FittingAuthenticationTests
    {
        private static readonly Uuid FittingService = Uuid.Parse("11111111-2222-3333-4444-555555555555");
        private static byte[] Bytes(int seed, int count = 16) => Enumerable.Range(seed, count).Select(i => (byte)i).ToArray();

        [Fact]
        public async Task AuthenticatorRunsTheChallengeWithAPeerAndReturnsItsToken()
        {
            var instrument = new Instrument();
            using var authenticator = new GeneralAuthenticator(new FakeHsm(), instrument.Peripheral);

            var result = await authenticator.Authenticate(FittingService, true, true, false, false);

            Assert.True(result.IsSuccess, result.ToString());
            Assert.Equal(7, result.SharedIndex);
            Assert.Equal(Bytes(200, 32), result.TokenBaseKey);
            Assert.Equal(Bytes(0, 20), result.HIID);
            Assert.Equal(Bytes(90, 8), instrument.ReceivedCertificate);
            Assert.Equal(1, instrument.ReceivedGreeting[0]);
            Assert.Equal(new byte[] { 1, 2, 3 }, instrument.Transformer.TransformIncomingMessage(result.MessageTransformer.TransformOutgoingMessage(new byte[] { 1, 2, 3 })));
        }

        [Fact]
        public async Task AStatusFromTheInstrumentFailsTheAuthenticationWithThatCode()
        {
            var instrument = new Instrument { ReplyStatus = (byte)AuthGnErrorCodes.TokenNeeded };
            using var authenticator = new GeneralAuthenticator(new FakeHsm(), instrument.Peripheral);

            var result = await authenticator.Authenticate(FittingService, false, true, false, false);

            Assert.Equal(AuthGnErrorCodes.TokenNeeded, result.StatusCode);
            Assert.True(result.RetryBootOrUseToken);
            Assert.Throws<InvalidOperationException>(() => result.MessageTransformer);
        }

        [Fact]
        public void ATwoByteKeysReplyFromTheDongleCarriesItsErrorInTheSecondByte()
        {
            var reply = CyveZo.Ratatosk.Communication.Cpd.Response.FittingAuthKeysResponse.CreateFromData(new byte[] { 0x01, 0x05 }, 0, null);

            Assert.False(reply.IsSuccess);
            Assert.Equal(CyveZo.Ratatosk.Communication.Cpd.Response.FittingAuthErrorCode.IndexNotAccepted, reply.ErrorCode);
        }

        private sealed class FakeHsm : IHardwareSecurityModuleAdapter
        {
            public IFittingAuthKeysResponse GetFittingAuthKeys(ushort keyVersion, ushort keyIndex, ushort fittingType, byte[] hiChallenge) => new Keys();

            public IFittingAuthFromSessionTokenResponse GetFittingAuthKeysFromSessionToken(ushort keyVersion, ushort keyIndex, ushort fittingType, byte[] hiChallenge, byte[] tokenBaseKey) => throw new NotSupportedException();

            public IFittingAuthCertificateResponse GetFittingAuthCertificate(ushort keyVersion, ushort keyIndex, ushort fittingType, byte[] hiChallenge) => new Certificate();

            public SecurityCredentials GetSupportedCredentials() =>
                new SecurityCredentials(new[] { new CredentialMetadata(3, 4, (ushort)FittingType.Left) }, 0, true);

            private sealed class Keys : IFittingAuthKeysResponse
            {
                public byte Status => 0;
                public string PacketInfoString => string.Empty;
                public bool IsSuccess => true;
                public IReadOnlyCollection<byte> EncryptionKey => Bytes(10);
                public IReadOnlyCollection<byte> EncryptionCounter => Bytes(30);
                public IReadOnlyCollection<byte> DecryptionKey => Bytes(50);
                public IReadOnlyCollection<byte> DecryptionCounter => Bytes(70);
                public IReadOnlyCollection<byte> TokenBaseKey => Bytes(200, 32);
            }

            private sealed class Certificate : IFittingAuthCertificateResponse
            {
                public bool IsSuccess => true;
                public IReadOnlyCollection<byte> EncryptedCertificate => Bytes(90, 8);
            }
        }

        /// <summary>
        /// The instrument side of the exchange: capabilities for key version 3 index 4, a challenge,
        /// and the reply to the certificate write, encrypted with the keys the HSM derives.
        /// </summary>
        private sealed class Instrument
        {
            public FakePeripheral Peripheral { get; } = new FakePeripheral(FittingService);
            public byte ReplyStatus { get; set; }
            public byte[] ReceivedCertificate { get; private set; }
            public byte[] ReceivedGreeting { get; private set; }
            public IMessageTransformer Transformer { get; }

            public Instrument()
            {
                Transformer = new MessageTransformer(new AuthEncryptionFactory().CreateEncryptionInstance(Bytes(50), Bytes(70), Bytes(10), Bytes(30), true, null), true, null);
                Peripheral.Add(Uuid.Parse("DEB1C8C1-EC5E-42D3-9D0F-4D108A3C612C"), () => new byte[] { 3, 0, 4, 0, 1 }, (_, _) => { });
                Peripheral.Add(Uuid.Parse("6EAE2D11-57A1-43BF-BE4A-6326D0D94E88"), () => Bytes(0, 42),
                    (security, written) => { var reply = OnCertificate(written); Task.Run(() => security.Notify(reply)); });
            }

            private byte[] OnCertificate(byte[] written)
            {
                var certificateLength = BitConverter.ToUInt16(written, 4);
                ReceivedCertificate = written.Skip(6).Take(certificateLength).ToArray();
                ReceivedGreeting = Transformer.TransformIncomingMessage(written.Skip(6 + certificateLength + 1).ToArray());
                if (ReplyStatus != 0)
                {
                    return new[] { ReplyStatus };
                }

                var reply = Transformer.TransformOutgoingMessage(new byte[] { 7 }.Concat(Encoding.ASCII.GetBytes("HI says hi")).ToArray());
                return new byte[] { 0 }.Concat(reply).ToArray();
            }
        }
    }
}
