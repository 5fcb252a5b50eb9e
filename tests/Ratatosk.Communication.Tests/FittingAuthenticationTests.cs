using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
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
            var instrument = new FakeInstrument();
            using var authenticator = new GeneralAuthenticator(new FakeHsm(), instrument);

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
            var instrument = new FakeInstrument { ReplyStatus = (byte)AuthGnErrorCodes.TokenNeeded };
            using var authenticator = new GeneralAuthenticator(new FakeHsm(), instrument);

            var result = await authenticator.Authenticate(FittingService, false, true, false, false);

            Assert.Equal(AuthGnErrorCodes.TokenNeeded, result.StatusCode);
            Assert.True(result.RetryBootOrUseToken);
            Assert.Throws<InvalidOperationException>(() => result.MessageTransformer);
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
        private sealed class FakeInstrument : IBleDevice, IBleService
        {
            private readonly Characteristic _securityCap;
            private readonly Characteristic _security;

            public byte ReplyStatus { get; set; }
            public byte[] ReceivedCertificate { get; private set; }
            public byte[] ReceivedGreeting { get; private set; }
            public IMessageTransformer Transformer { get; }

            public FakeInstrument()
            {
                Transformer = new MessageTransformer(new AuthEncryptionFactory().CreateEncryptionInstance(Bytes(50), Bytes(70), Bytes(10), Bytes(30), true, null), true, null);
                _securityCap = new Characteristic(Uuid.Parse("DEB1C8C1-EC5E-42D3-9D0F-4D108A3C612C"), this, _ => new byte[] { 3, 0, 4, 0, 1 }, null);
                _security = new Characteristic(Uuid.Parse("6EAE2D11-57A1-43BF-BE4A-6326D0D94E88"), this, _ => Bytes(0, 42), OnCertificate);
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

            public Task<IEnumerable<IBleService>> DiscoverServices(params Uuid[] uuids) => Task.FromResult<IEnumerable<IBleService>>(new IBleService[] { this });

            public Task<IEnumerable<IBleCharacteristic>> DiscoverCharacteristics(params Uuid[] uuids) =>
                Task.FromResult(new[] { _securityCap, _security }.Where(c => uuids.Contains(c.Uuid)).Cast<IBleCharacteristic>());

            public Uuid Uuid => FittingService;
            public IBleDevice Device => this;
            public IReadOnlyList<IBleService> IncludedServices => Array.Empty<IBleService>();
            public IReadOnlyList<IBleCharacteristic> Characteristics => new IBleCharacteristic[] { _securityCap, _security };
            public Task<IEnumerable<IBleService>> DiscoverIncludedServices() => Task.FromResult(Enumerable.Empty<IBleService>());
            public Guid DeviceId => Guid.Empty;
            public int MtuSize => 247;
            public int Rssi => 0;
            public SignalStrength SignalStrength => default;
            public string Name => "instrument";
            public DeviceState State => DeviceState.Connected;
            public IBleManager BleManager => null;
            public IReadOnlyList<IBleService> Services => new IBleService[] { this };
            public bool IsBonded => true;
#pragma warning disable CS0067
            public event EventHandler<DisconnectedEventArgs> Disconnected;
            public event EventHandler<MtuSizeChangedEventArgs> MtuSizeChanged;
            public event EventHandler<SignalStrengthChangedEventArgs> SignalStrengthChanged;
            public event EventHandler<NameChangedEventArgs> NameChanged;
            public event EventHandler<StateChangeEventArgs> StateChanged;
            public event EventHandler<ConnectionParametersUpdateEventArgs> ConnectionParameterUpdate;
            public event EventHandler<PacketLengthUpdateEventArgs> PacketLengthUpdate;
#pragma warning restore CS0067
            public Task Connect(CancellationToken token) => Task.CompletedTask;
            public Task Disconnect() => Task.CompletedTask;
            public Task<int> NegotiateMtu() => Task.FromResult(MtuSize);
            public Task ForgetServices() => Task.CompletedTask;
            public Task UpdatePacketLength(int requestedLength) => Task.CompletedTask;
            public Task<IDeviceIdentity> PerformBonding(string passcode) => throw new NotSupportedException();
            public Task<ICoChannel> CreateCoChannel(int psm) => throw new NotSupportedException();
        }

        /// <summary>
        /// Reads give what the read function makes; a write handed to the notify function is
        /// answered with a notification.
        /// </summary>
        private sealed class Characteristic : IBleCharacteristic
        {
            private readonly Func<byte[], byte[]> _read;
            private readonly Func<byte[], byte[]> _notify;
            private byte[] _lastWrite = Array.Empty<byte>();

            public Characteristic(Uuid uuid, IBleService service, Func<byte[], byte[]> read, Func<byte[], byte[]> notify)
            {
                Uuid = uuid;
                Service = service;
                _read = read;
                _notify = notify;
            }

            public Uuid Uuid { get; }
            public IBleService Service { get; }
            public IReadOnlyCollection<byte> Value => _lastWrite;
            public IReadOnlyList<IBleDescriptor> Descriptors => Array.Empty<IBleDescriptor>();
            public CharProperties Properties => default;
            public bool CanRead => true;
            public bool CanWrite => true;
            public bool CanWriteWithoutResponse => true;
            public bool CanNotify => _notify != null;
            public bool CanIndicate => false;
            public bool NotificationsEnabled { get; private set; }
            public bool IndicationsEnabled => false;
            public event EventHandler<NotificationReceivedEventArgs> NotificationReceived;
#pragma warning disable CS0067
            public event EventHandler<IndicationReceivedEventArgs> IndicationReceived;
#pragma warning restore CS0067

            public Task<byte[]> Read() => Task.FromResult(_read(_lastWrite));

            public Task Write(byte[] value, bool writeWithoutResponse)
            {
                _lastWrite = value;
                if (_notify != null)
                {
                    var reply = _notify(value);
                    Task.Run(() => NotificationReceived?.Invoke(this, new NotificationReceivedEventArgs(this, reply)));
                }

                return Task.CompletedTask;
            }

            public Task EnableNotifications() { NotificationsEnabled = true; return Task.CompletedTask; }
            public Task DisableNotifications() { NotificationsEnabled = false; return Task.CompletedTask; }
            public Task EnableIndications() => Task.CompletedTask;
            public Task DisableIndications() => Task.CompletedTask;
            public Task<IEnumerable<IBleDescriptor>> DiscoverDescriptors(params Uuid[] uuids) => Task.FromResult(Enumerable.Empty<IBleDescriptor>());
        }
    }
}
