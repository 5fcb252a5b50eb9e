using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    [Collection("CommunicationReflector")]
    public class SpeedLinkEnumeratorTests
    {
        [Fact]
        public void SpeedLinksOfTheDriversInterfaceClassAreFoundThroughTheReflector()
        {
            var speedLinkClass = Guid.NewGuid();
            const string first = @"\\?\usb#vid_0001&pid_0001#1";
            const string second = @"\\?\usb#vid_0001&pid_0001#2";
            Environment.SetEnvironmentVariable("SETUPAPI_DEVICE_INTERFACES",
                $"{{{speedLinkClass}}}={first};{{{Guid.NewGuid()}}}=\\\\?\\usb#other;{{{speedLinkClass}}}={second}");
            RatatoskConfiguration.RegisterSettings("CyveZo.Ratatosk.Communication.SpeedLink", new[] { ("DeviceInterfaceClass", speedLinkClass.ToString()) });
            CommunicationReflector.Instance.AddAdditionalAssemblyForReflectionScan(typeof(SpeedLink).Assembly.GetName().Name);
            CommunicationReflector.Instance.Rescan();

            var enumerator = Assert.IsType<SpeedLinkEnumerator>(CommunicationReflector.Instance.GetEnumerator(typeof(SpeedLink)));
            enumerator.EnumerateDevices();

            Assert.Equal(new[] { first, second }, enumerator.DevicePaths);
            Assert.Equal(new[] { "0", "1" }, enumerator.DeviceIds.Select(id => id.InstanceName));
            Assert.True(enumerator.IsSpeedLinkThere(second));
            Assert.False(enumerator.IsSpeedLinkThere(@"\\?\usb#other"));

            // No SpeedLink driver is behind the device path here, so the programmer does not open.
            var speedLink = (SpeedLink)enumerator.CreateDevice(enumerator.DeviceIds[1]);
            Assert.Throws<CommunicationException>(() => speedLink.Open());
        }
    }
}
