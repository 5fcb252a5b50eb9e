using System.Linq;
using System.Text.Json;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using DRANOZA.Markets.Products;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// Capability and binaural compatibility checks of the product catalogue model, and its offset curves read from their JSON.
    /// </summary>
    public class ProductCompatibilityTests
    {
        private static Product NewProduct(params string[] properties)
        {
            var product = new Product { ProductId = new BleIdentifier().ToDeviceName(), ModelName = "Model" };
            foreach (var property in properties)
                product.Properties.Add(new DomainProperty { PropertyName = property });
            return product;
        }

        [Fact]
        public void CapabilitiesAndBinauralPairsFollowTheProperties()
        {
            var wireless = NewProduct("Wireless", "MFI");
            Assert.True(wireless.IsWireless());
            Assert.False(wireless.SupportsE2E());

            Assert.True(wireless.IsBinaurallyCompatibleWith(NewProduct("Wireless", "MFI")));
            Assert.Equal(BinauralCompatibility.IncompatibleWireless, wireless.GetBinauralCompatibilityWith(NewProduct()));
            Assert.Equal(BinauralCompatibility.IncompatibleMFI, wireless.GetBinauralCompatibilityWith(NewProduct("Wireless")));
            Assert.Equal(BinauralCompatibility.IncompatibleDedicatedBimodal, wireless.GetBinauralCompatibilityWith(NewProduct("DedicatedBimodal")));
        }

        [Fact]
        public void ACrosPairOnDifferentHardwarePlatformsIsIncompatible()
        {
            var receiver = NewProduct("CrosBiCros");
            receiver.ProductId = new BleIdentifier { HWPlatform = HardwarePlatform.Dooku }.ToDeviceName();
            var transmitter = NewProduct("CrosBiCros", "CrosTransmitter");
            transmitter.ProductId = new BleIdentifier { HWPlatform = HardwarePlatform.Trumpet }.ToDeviceName();
            var sameTransmitter = NewProduct("CrosBiCros", "CrosTransmitter");
            sameTransmitter.ProductId = receiver.ProductId;

            Assert.Equal(BinauralCompatibility.IncompatibleFamilyGroup, receiver.GetBinauralCompatibilityWith(transmitter));
            Assert.Equal(BinauralCompatibility.Compatible, receiver.GetBinauralCompatibilityWith(sameTransmitter));
        }
    

        [Fact]
        public void AFeatureValuesGainOffsetsReadBackFromTheirJson()
        {
            var value = new FeatureValue { OffsetsJson = JsonSerializer.Serialize(new[] { new DomainCurve(CurveType.Gain, new short[] { 500, 2000 }, InputLevel.Soft, -3) }) };

            var offsets = Assert.Single(value.GainOffsets);
            Assert.Equal((CurveType.Gain, InputLevel.Soft), (offsets.CurveType, offsets.SoundInputLevel));
            Assert.Equal(new[] { (typeof(DomainPoint), 500, -3.0), (typeof(DomainPoint), 2000, -3.0) }, offsets.CurvePoints.Select(p => (p.GetType(), (int)p.Frequency, p.Intensity)));
        }
    }
}
