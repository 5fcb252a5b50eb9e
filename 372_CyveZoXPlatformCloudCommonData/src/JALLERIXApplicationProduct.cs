using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class JALLERIXApplicationProduct
    {
        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public string ApplicationGUID { get; set; }

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the short name of the brand.
        /// </summary>
        /// <value>The short name of the brand.</value>
        public string BrandShortName { get; set; }

        /// <summary>
        /// Gets the brand information.
        /// </summary>
        /// <value>The brand information.</value>
        public Brand BrandInfo { get; set; }

        /// <summary>
        /// Gets or sets the GTIN number.
        /// </summary>
        /// <value>The GTIN number.</value>
        public string GTINNumber { get; set; }

        /// <summary>
        /// Gets or sets the assist application version.
        /// </summary>
        /// <value>The assist application version.</value>
        public string AssistAppVersion { get; set; }

        /// <summary>
        /// The original exe command line argument name.
        /// </summary>
        public string ExeName { get; set; }

        /// <summary>
        /// Gets or sets the max version.
        /// </summary>
        /// <value>The max version.</value>
        public short MaxVersion { get; set; }

        /// <summary>
        /// Gets or sets the min version.
        /// </summary>
        /// <value>The min version.</value>
        public short MinVersion { get; set; }

        /// <summary>
        /// Defaults of MinVersion 0 and MaxVersion 1 apply until a deserializer overwrites them.
        /// </summary>
        public JALLERIXApplicationProduct()
        {
            MaxVersion = 1;
            MinVersion = 0;
        }
    }
}
