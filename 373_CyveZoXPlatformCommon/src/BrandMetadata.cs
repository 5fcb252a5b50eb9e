namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// A brand with its code and its registry key path.
    /// </summary>
    public class BrandMetadata
    {
        public Brand Brand { get; set; }

        public BrandConstant BrandConstant { get; set; }

        public string RegistryPath { get; set; }

        public override string ToString()
        {
            return Brand.ToString();
        }
    }
}
