using System.Linq;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication.Base.SMP;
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
                var smp = GattClientTests.Connect(factory).GetController<ISmpController>();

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
