using System.Linq;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.HCI.Domain;
using global::Nibelung.Domain;
using NoahLinkDongle;
using Xunit;

namespace Nibelung.Tests
{
    public class SmpPairingTests
    {
        private static readonly byte[] DongleAddress = { 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

        [Fact]
        public void PairingEncryptsWithTheShortTermKeyAndKeepsThePeersLongTermKey()
        {
            var dongle = new SimulatedDongle(DongleAddress, new byte[256]);
            using (var factory = NibelungAbstractFactory.Create(dongle, false))
            {
                factory.Start();
                Assert.True(factory.Controller.ConnectAndInitialize());
                var peer = new Address(AddressType.RandomDeviceAddress, new byte[] { 0xC6, 0xA5, 0xA4, 0xA3, 0xA2, 0xA1 });
                var connect = factory.HciLayer.LeCreateConnection(0x10, 0x10, ConnectFilterPolicy.DoNotUseWhiteList, peer, OwnAddressType.PublicDeviceAddress, 24, 40, 0, 400, 0, 0);
                Assert.True(connect.IsSuccess, connect.StatusMessage);
                var smp = connect.Connection.GetController<ISmpController>();

                var local = new Address(AddressType.PublicDeviceAddress, DongleAddress.Reverse());
                var identity = smp.PerformBonding(new PerformBondingParms { LocalAddress = local, FakeAddress = local });

                Assert.True(smp.IsEncrypted);
                Assert.Equal(dongle.DistributedLtk, identity.Ltk.ToArray());
                Assert.Equal(dongle.DistributedEdiv, identity.Ediv);
                Assert.Equal(dongle.DistributedRand, identity.Rand.ToArray());
            }
        }
    }
}
