/*
 * Models a sellable product: model name, family, battery, form factor, algorithm package and price
 * point, plus gain handle options. It also holds lists of receivers, marketing resources, firmware
 * images, environments, features and accessories. CustomerCode and CurrentReceiver sit in the
 * runtime region. Equality and the hash use ProductId together with CustomerCode, so one ProductId
 * under two customer codes gives two distinct products.
 */
using System.Diagnostics;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{ModelName,nq} - {FormFactor,nq} - {AlgoPackage,nq}")]
    public class Product : BaseEntity, ICloneable, IEquatable<Product?>
    {
        public string ProductId { get; set; } = string.Empty;
        /// <summary>
        /// Has no default, so ModelName is null until set.
        /// </summary>
        public string ModelName { get; set; }
        public Family? Family { get; set; }
        public int MaxProgramCount { get; set; }
        public ProductSelectionDisplayMode DisplayMode { get; set; }
        public string? FormFactorNameId { get; set; }
        public string? CableNameId { get; set; }
        public AlgoPackage AlgoPackage { get; set; }
        public Battery? Battery { get; set; }
        public int AvailableOptions { get; set; }
        public FormFactor FormFactor { get; set; }
        public PricePoint PricePoint { get; set; }

        public List<DomainProperty> Properties { get; set; } = new();

        public FrequencySet FrequencySet { get; set; }
        public List<Receiver> Receivers { get; set; } = new();
        public List<MarketingResource> MarketingResources { get; set; } = new();
        public List<DeviceFirmwareImage> FirmwareImages { get; set; } = new();
        public List<ProgramEnvironment> Environments { get; set; } = new();
        public List<Feature> Features { get; set; } = new();
        public List<Accessory> Accessories { get; set; } = new();
        public GainHandleOptions MinGainHandle { get; set; }
        public GainHandleOptions MidGainHandle { get; set; }
        public GainHandleOptions MaxGainHandle { get; set; }
        public int Classifier { get; set; }

        #region Used for storing calculated Feature Availability Information at runtime.
        
        /// <summary>
        /// Part of equality and the hash; changing it on a product already stored in a HashSet or
        /// used as a dictionary key makes that entry unreachable by lookup.
        /// </summary>
        public int CustomerCode { get; set; }
        public Receiver? CurrentReceiver { get; set; } = null;
        #endregion

        /// <summary>
        /// A copy with its own Family (which, as Family.Clone does, starts without its group); the
        /// lists are shared with this product.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies every field as is, including CustomerCode, CurrentReceiver
            // and Properties, so only Family is replaced below.
            var product = (Product)MemberwiseClone();
            // A null Family stays null; otherwise the copy receives the result of Family.Clone.
            product.Family = Family?.Clone() as Family;
            return product;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as Product);
        }

        public bool Equals(Product? other)
        {
            // The type pattern rejects null, so a null other returns false.
            return other is Product p &&
                   this.ProductId == p.ProductId && 
                   this.CustomerCode == p.CustomerCode;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ProductId, CustomerCode);
        }

        public static bool operator ==(Product? left, Product? right)
        {
            return EqualityComparer<Product>.Default.Equals(left, right);
        }

        public static bool operator !=(Product? left, Product? right)
        {
            return !(left == right);
        }
    }
}
