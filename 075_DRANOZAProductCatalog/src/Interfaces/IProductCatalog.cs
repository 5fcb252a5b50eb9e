using DRANOZA.Markets.Products;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using Environment = DRANOZA.Markets.Products.Environment;

namespace DRANOZA.ProductCatalog.Interfaces
{
    /// <summary>
    /// The product catalogue of the markets: families, products and their resources.
    /// </summary>
    public interface IProductCatalog
    {
        Task<IEnumerable<Accessory>> GetAccessories(Product product);

        Task<IEnumerable<Counseling>> GetCounselingResources(Product product);

        Task<IEnumerable<Family>> GetFamilies(string brand, string market, object familyGroupId, bool includeProducts = false);

        Task<IEnumerable<FamilyGroup>> GetMarketFamilyGroups(string brand, string market, bool includeFamilies = false);

        Task<IEnumerable<Environment>> GetProductEnvironments(Product product, bool includeFeatures = false);

        Task<IEnumerable<string>> GetProductFirmwareImages(Product product);

        Task<DeviceFirmwareImage?> GetLatestDeviceFirmwareImage(string cdiName);

        Task<IEnumerable<Product>> GetProducts(string brand, string market, object familyId);

        Task<IEnumerable<SpeechOffset>> GetSpeechOffsets(string algoPackage, bool isOutput = false);

        Task PopulateReceiverProperties(Product product, DeviceConfiguration currentDeviceConfiguration, EarSide side);

        Task<IEnumerable<MarketingFeature>> GetMarketingFeatures(Product product);

        Dictionary<string, List<string>> GetMarketingFeatureGroups();

        Task PopulateSpecifications(Product product);

        Product GetProduct(object productId, int customCode = 0);

        Product GetFlexProduct(object productId, int customCode = 0);
    }
}
