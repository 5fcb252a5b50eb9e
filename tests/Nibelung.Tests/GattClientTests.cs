using System;
using System.Linq;
using System.Threading;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.HCI.Domain;
using global::Nibelung.Domain;
using NoahLinkDongle;
using Xunit;

namespace Nibelung.Tests
{
    public class GattClientTests
    {
        // The stack started on the dongle and connected to a peer, as an application connects.
        internal static IConnection Connect(INibelungAbstractFactory factory)
        {
            factory.Start();
            Assert.True(factory.Controller.ConnectAndInitialize());
            var peer = new Address(AddressType.RandomDeviceAddress, new byte[] { 0xC6, 0xA5, 0xA4, 0xA3, 0xA2, 0xA1 });
            var connect = factory.HciLayer.LeCreateConnection(0x10, 0x10, ConnectFilterPolicy.DoNotUseWhiteList, peer, OwnAddressType.PublicDeviceAddress, 24, 40, 0, 400, 0, 0);
            Assert.True(connect.IsSuccess, connect.StatusMessage);
            return connect.Connection;
        }

        [Fact]
        public void ConnectedDeviceIsDiscoveredReadWrittenAndNotifies()
        {
            var dongle = new SimulatedDongle(new byte[] { 6, 5, 4, 3, 2, 1 }, new byte[256]);
            dongle.AddService(0x180F);
            var levelHandle = dongle.AddCharacteristic(0x2A19, 0x12, new byte[] { 80 });
            dongle.AddService(0xFFF0);
            var controlHandle = dongle.AddCharacteristic(0xFFF1, 0x0A, new byte[] { 0 });
            using (var factory = NibelungAbstractFactory.Create(dongle, false))
            {
                var gatt = Connect(factory).GetController<IGattController>();
                var services = gatt.DiscoverAllServices().ToList();
                Assert.Equal(new ushort[] { 0x180F, 0xFFF0 }, services.Select(s => ((Uuid16)s.Uuid).Value));
                var level = services[0].Characteristics.Single();
                var control = services[1].Characteristics.Single();
                Assert.Equal(new byte[] { 80 }, level.ReadValue());

                control.WriteValue(new byte[] { 7 });
                Assert.Equal(new byte[] { 7 }, dongle.GetValue(controlHandle));

                byte[] notified = null;
                var received = new ManualResetEventSlim();
                level.OnNotification += (sender, e) => { notified = e.Data; received.Set(); };
                level.EnableNotification();
                Assert.True(dongle.Notify(levelHandle, new byte[] { 79 }));
                Assert.True(received.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal(new byte[] { 79 }, notified);
            }
        }
    }
}
