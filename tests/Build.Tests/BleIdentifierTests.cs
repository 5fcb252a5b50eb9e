using CyveZo.XPlatform.BleIdentifier;
using Xunit;

namespace Build.Tests
{
    public class BleIdentifierTests
    {
        [Fact]
        public void DeviceNameAndPackedValueRoundTrip()
        {
            var original = new BleIdentifier { FormFactor = FormFactor.InTheEar, IsWireless = true };

            var parsed = new BleIdentifier(original.ToDeviceNameWithBrandInfo());

            Assert.Equal(original.ToBleIdentifier(), parsed.ToBleIdentifier());
            Assert.Equal(original.ToDeviceName(), new BleIdentifier(original.ToBleIdentifier()).ToDeviceName());
        }
    }
}
