using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.FrameWorkController;
using Xunit;

namespace Fuse.Tests
{
    /// <summary>
    /// 230's connection checks over a session that answers from a table.
    /// </summary>
    public class ConnectionValidationTests
    {
        [Fact]
        public void ConnectedInstrumentHoldingTheOtherEarsSerialIsSwapped()
        {
            var serials = new Dictionary<EarSide, string> { [EarSide.RIGHT_EAR] = "R100", [EarSide.LEFT_EAR] = "L200" };
            var validation = new ConnectionValidation(TalrelioTests.FakeSession.With(new() { ["GetSerialNumber"] = a => serials[(EarSide)a[0]] }), null);

            Assert.True(validation.DeviceSwapped(new DetectedDeviceInformation { SerialNumber = "L200" }, null));
            Assert.False(validation.DeviceSwapped(new DetectedDeviceInformation { SerialNumber = "R100" },
                new DetectedDeviceInformation { SerialNumber = "L200" }));
        }
    }
}
