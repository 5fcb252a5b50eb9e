using System.Linq;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;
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

        [Fact]
        public void BondingSettingsTextLeavesOutThePasscodeAndTheIrk()
        {
            var irk = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xF0, 0x0F };
            var text = new PerformBondingParms { Passcode = "482916", Irk = irk }.ToString();

            Assert.DoesNotContain("482916", text);
            Assert.DoesNotContain(LoggingHelpers.BufferToString(irk), text);
        }
    }
}
