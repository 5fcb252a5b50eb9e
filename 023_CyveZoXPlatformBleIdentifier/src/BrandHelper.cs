using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.XPlatform.BleIdentifier.Helpers;
using CyveZo.XPlatform.BleIdentifier.Organization;
using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Provides info about brand indication.
    /// </summary>
    public static class BrandHelper
    {
        /// <summary>
        /// A lookup from the <see cref="Brand"/> enum to their abbreviation as <see cref="string"/>.
        /// </summary>
        /// <remarks>
        /// <see cref="ReadOnlyDictionary{TKey,TValue}"/> is used in order to prevent modification.
        /// </remarks>
        public static ReadOnlyDictionary<Brand, string> BrandsLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;

        /// <summary>
        /// A lookup from the <see cref="Brand"/> enum to their display name as <see cref="string"/>.
        /// </summary>
        /// <remarks>
        /// <see cref="ReadOnlyDictionary{TKey,TValue}"/> is used in order to prevent modification.
        /// </remarks>
        public static ReadOnlyDictionary<Brand, string> BrandsDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;

        /// <summary>
        /// Converts: <see cref="Brand"/> to a <see cref="string" /> abbreviation.
        /// </summary>
        /// <param name="brand">The <see cref="Brand"/> enum to convert.</param>
        /// <returns>The <see cref="Brand"/> abbreviation as a <see cref="string" />.</returns>
        public static string BrandEnumToAbbreviation(Brand brand)
        {
            // Returns the abbreviation that ToDeviceNameWithBrandInfo puts in front of the name.
            return _BlePropertyHandler.EnumToAbbreviation(brand);
        }

        /// <summary>
        /// Converts: <see cref="Brand"/> abbreviation to a <see cref="Brand" /> object.
        /// </summary>
        /// <param name="abbreviation">The <see cref="Brand"/> abbreviation to convert.</param>
        /// <returns>The <paramref name="abbreviation"/> as a <see cref="Brand" /> object.</returns>
        public static Brand BrandAbbreviationToEnum(string abbreviation)
        {
            // Used by the device-name parser on the first segment when the name has more than
            // three segments.
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }

        /// <summary>
        /// Determines if a brand can be rebranded to another brand.
        /// </summary>
        /// <param name="source">The source brand.</param>
        /// <param name="target">The target brand.</param>
        /// <returns><c>true</c> if the brand can be rebranded to the target brand; otherwise <c>false</c>.</returns>
        public static bool CanBeRebrandedTo(this Brand source, Brand target)
        {
            // Identity counts as allowed, even for brand types that could not otherwise be
            // rebranded.
            if (source == target)
            {
                return true;
            }

            // Currently rebranding is only allowed from "main" brands to "shop specific" brands
            return AttributeHelper.GetAttribute<BrandTypeAttribute>(source).BrandType == BrandType.MainBrand &&
                   AttributeHelper.GetAttribute<BrandTypeAttribute>(target).BrandType == BrandType.KeyAccount;
        }

        /// <summary>
        /// Holds the brand lookups behind every member of this class; it is static and readonly so
        /// it is built once.
        /// </summary>
        private static readonly BlePropertyHandler<Brand> _BlePropertyHandler = new BlePropertyHandler<Brand>();
    }
}
