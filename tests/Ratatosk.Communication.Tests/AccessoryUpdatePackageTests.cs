using System;
using CyveZo.Ratatosk.Communication.Accessories.Ble;
using CyveZo.XPlatform.BleIdentifier;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class AccessoryUpdatePackageTests
    {
        private static readonly HardwarePlatform Platform = (HardwarePlatform)0;
        private static readonly AlgoPackage Algo = (AlgoPackage)0;

        private static AccessoryUpdatePackage Package(Version version) =>
            new AccessoryUpdatePackage(new byte[] { 1 }, new[] { new byte[] { 2, 3 } }, Platform, Algo, version);

        private static BleIdentifier Device(byte? tdiMajor) =>
            new BleIdentifier { HWPlatform = Platform, AlgoPackage = Algo, VersionTdiMajor = tdiMajor, VersionTdiMinor = 2, VersionCdi = 3, VersionFdi = 4 };

        [Fact]
        public void PackageIsValidOnlyForMatchingPlatformsAndNewerVersion()
        {
            Assert.Equal(AccessoryUpdatePackageValidationResult.ValidUpdate, Package(new Version(1, 2, 3, 5)).CheckIfPackageIsValidUpdateForDevice(Device(1)));
            Assert.Equal(AccessoryUpdatePackageValidationResult.OlderOrEqualVersion, Package(new Version(1, 2, 3, 4)).CheckIfPackageIsValidUpdateForDevice(Device(1)));

            var otherPlatform = Device(1);
            otherPlatform.HWPlatform = (HardwarePlatform)1;
            Assert.Equal(AccessoryUpdatePackageValidationResult.IncompatibleHardwarePlatform, Package(new Version(9, 0, 0, 0)).CheckIfPackageIsValidUpdateForDevice(otherPlatform));

            Assert.Throws<NotSupportedException>(() => Package(new Version(1, 0, 0, 0)).CheckIfPackageIsValidUpdateForDevice(Device(null)));
        }

        [Fact]
        public void PackageParsedFromJsonIsCheckedAgainstTheDevice()
        {
            const string json = "{ \"FirmwareData\": { \"FirmwareChunks\": [ { \"Data\": \"AgM=\" } ], \"FirmwareCertificate\": \"AQ==\", " +
                                "\"HardwareConfiguration\": 0, \"AlgoPlatform\": 0, \"FirmwareVersion\": \"P6C01020305\" } }";

            var package = new AccessoryUpdatePackageFactory().CreateFromJson(json);

            Assert.Equal(AccessoryUpdatePackageValidationResult.ValidUpdate, package.CheckIfPackageIsValidUpdateForDevice(Device(1)));
            Assert.Throws<InvalidOperationException>(() => new AccessoryUpdatePackageFactory().CreateFromJson("{ \"FirmwareData\": { } }"));
        }
    }
}
