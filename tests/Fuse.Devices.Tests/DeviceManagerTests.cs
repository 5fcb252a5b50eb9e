using System.Collections.Generic;
using System.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// 223's device manager on Ratatosk's simulated programmer: it selects the programmer by name, detects
    /// the instruments on it and keeps what detection read of each.
    /// </summary>
    public class DeviceManagerTests
    {
        [Fact]
        public void TheDeviceManagerDetectsTheInstrumentOnTheProgrammerItSelects()
        {
            new SimulatedCommunicationDevice();
            var programmer = (SimulatedCommunicationDevice)CommunicationDevice.CreateDevice(new CommunicationDeviceId("SimulatedCommunicationDevice"));
            programmer.Nodes.Clear();
            programmer.Nodes.Add(new FittingNetworkNode
            {
                SerialNumber = "1600800001", Side = Side.Left, DeviceName = "RS.P6.HP.RIC", Protocol = Protocols.Legacy,
                OwnProximityAddress = new NetworkAddress(0x1234), OtherAddress = new NetworkAddress(0)
            });

            var manager = new DeviceManager(false);
            manager.SetCommunicationDevice("SimulatedCommunicationDevice");
            var detected = new List<DetectedDeviceInformation>();
            var completed = new ManualResetEventSlim();
            manager.DeviceDetected += device => detected.Add(device);
            manager.DetectProcessCompleted += (sender, e) => completed.Set();

            Assert.Equal(CommunicationStatusMessage.Success, manager.DetectAsync(null, 1));
            Assert.True(completed.Wait(10000));

            var instrument = Assert.Single(detected);
            Assert.Equal("1600800001", instrument.SerialNumber);
            Assert.Equal("RS.P6.HP.RIC", instrument.DeviceName.ToString());
            Assert.Equal(0x1234, instrument.NetworkAddress);
            Assert.Equal(PairedState.Unassigned, instrument.NetworkPairedState);
            Assert.Equal("1600800001", Assert.Single(manager.DetectedDevices).SerialNumber);
        }

        [Fact]
        public void ResettingThePairingTableForBothEarsIsRefusedAndWritesNoTable()
        {
            var manager = new DeviceManager(false);
            var table = new Accessory[0];
            HearingInstrument.commonAccessories = table;

            Assert.Throws<DFuseException>(() => manager.ResetPairingTable(EarSide.BOTH_EARS));
            Assert.Same(table, HearingInstrument.ReadPairingTable());
        }
    }
}
