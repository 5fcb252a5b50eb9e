using CyveZo.XPlatform.BleIdentifier;
using DRANOZA.Markets.Products;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// Capability and binaural compatibility checks of the product catalogue model.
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
    }
}
