using CyveZo.Fuse3.Theme.Extensions;
using CyveZo.Fuse3.Theme.WPF.Extensions;
using System;

namespace CyveZo.Fuse3.Theme.WPF.BrandThemes
{
    /// <summary>
    /// Represents a class containing all of the size values for controls used within the theme.This class cannot be
    /// inherited.
    /// </summary>
    public static class BrandControlSizes
    {
        #region Properties

        /// <summary>
        /// Gets the switch height.
        /// </summary>
        /// <value>
        /// The switch height.
        /// </value>
        public static double SwitchHeight { get; internal set; } = 25;

        /// <summary>
        /// Gets the radio check height.
        /// </summary>
        /// <value>
        /// The radio check height.
        /// </value>
        public static double RadioCheckHeight { get; internal set; } = 16;

        /// <summary>
        /// Gets the ComboBox height.
        /// </summary>
        /// <value>
        /// The ComboBox height.
        /// </value>
        public static double ComboBoxHeight { get; internal set; } = 22;

        /// <summary>
        /// Gets the ComboBox item height.
        /// </summary>
        /// <value>
        /// The ComboBox item height.
        /// </value>
        public static double ComboBoxItemHeight { get; internal set; } = 22;

        /// <summary>
        /// Gets the navigation height.
        /// </summary>
        /// <value>
        /// The navigation height.
        /// </value>
        public static double NavigationHeight { get; internal set; } = 35;

        /// <summary>
        /// Gets the GridViewColumn hight.
        /// </summary>
        /// <value>
        /// The GridViewColumn hight.
        /// </value>
        public static double GridViewColumnHight { get; internal set; } = 32;

        /// <summary>
        /// Gets the menu height.
        /// </summary>
        /// <value>
        /// The menu height.
        /// </value>
        public static double MenuHeight { get; internal set; } = 25;

        /// <summary>
        /// Gets the large button height.
        /// </summary>
        /// <value>
        /// The large button height.
        /// </value>
        public static double LargeButtonHeight { get; internal set; } = 30;

        /// <summary>
        /// Gets the height of the small button.
        /// </summary>
        /// <value>
        /// The height of the small button.
        /// </value>
        public static double SmallButtonHeight { get; internal set; } = 20;

        /// <summary>
        /// Gets the entry height.
        /// </summary>
        /// <value>
        /// The entry height.
        /// </value>
        public static double EntryHeight { get; internal set; } = 25;
        #endregion
        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Initialize()
        {
            // Publishes every size on this class as an application resource, so the update methods
            // need to run before this call for XAML to pick up their values. The meaning of the
            // true flag lies with the extension method and is not restated here.
            ResourcesDictionaryExtensions.AddValuesToResourceDictionary(typeof(BrandControlSizes), true);
        }

        /// <summary>
        /// Updates the brand control sizes by name.
        /// </summary>
        /// <param name="name">The name of the brand control size.</param>
        /// <param name="controlSize">Size of the control.</param>
        public static void UpdateBrandControlSizeByName(string name, double controlSize)
        {
            // Overwrites one size by member name through reflection. The name must match a
            // property on this class exactly, for example "MenuHeight", and the value applies only
            // to resources added by a later Initialize call.
            CyveZoExtensions.UpdatePublicOrStaticFieldByName(controlSize, typeof(BrandControlSizes), name);
        }

        /// <summary>
        /// Updates the brand control sizes by type.
        /// </summary>
        /// <param name="overrideType">Type of the override.</param>
        public static void UpdateBrandControlSizesByType(Type overrideType)
        {
            // Copies matching members from a brand-specific type onto this class in a single step.
            // Members the override type lacks keep their defaults, such as EntryHeight staying at
            // 25.
            CyveZoExtensions.UpdatePublicOrStaticFieldsFromOneTypeToAnother(typeof(BrandControlSizes), overrideType);
        }
        #endregion
    }
}
