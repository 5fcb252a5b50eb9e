using CyveZo.Fuse3.Theme.Extensions;
using CyveZo.Fuse3.Theme.WPF.Extensions;
using System.Windows;

namespace CyveZo.Fuse3.Theme.WPF.BrandThemes
{
    /// <summary>
    /// Represents a class containing all of the thickness values for controls used within the theme.This class cannot be
    /// inherited.
    /// </summary>
    public static class BrandThickness
    {
        #region Properties

        /// <summary>
        /// Gets the small border thickness.
        /// </summary>
        /// <value>
        /// The small border thickness.
        /// </value>
        public static Thickness SmallBorderThickness { get; internal set; } = BrandCyveZoThicknesses.SmallBorderCyveZoThickness.ConvertToThickness();

        /// <summary>
        /// Gets the large border thickness.
        /// </summary>
        /// <value>
        /// The large border thickness.
        /// </value>
        public static Thickness LargeBorderThickness { get; internal set; } = BrandCyveZoThicknesses.LargeBorderCyveZoThickness.ConvertToThickness();
        #endregion

        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Initialize()
        {
            // Re-reads the brand thickness values before they are published, so those values must
            // be in place before Initialize is called.
            Refresh();
            ResourcesDictionaryExtensions.AddValuesToResourceDictionary(typeof(BrandThickness), true);
        }

        /// <summary>
        /// Refresh this instance.
        /// </summary>
        private static void Refresh()
        {
            // Keep this list matched with the property initializers above.
            SmallBorderThickness = BrandCyveZoThicknesses.SmallBorderCyveZoThickness.ConvertToThickness();
            LargeBorderThickness = BrandCyveZoThicknesses.LargeBorderCyveZoThickness.ConvertToThickness();
        }
        #endregion
    }
}
