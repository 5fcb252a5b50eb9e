using CyveZo.Fuse3.Theme.Extensions;
using CyveZo.Fuse3.Theme.WPF.Extensions;
using System;
using System.Windows;

namespace CyveZo.Fuse3.Theme.WPF.BrandThemes
{
    /// <summary>
    /// Represents a class containing all of the corner radius values for controls used within the theme.This class cannot be
    /// inherited.
    /// </summary>
    public static class BrandCornerRadii
    {
        #region Properties

        /// <summary>
        /// Gets the corner radius for control.
        /// </summary>
        /// <value>
        /// The corner radius for control.
        /// </value>
        public static CornerRadius ControlCornerRadius { get; internal set; } = BrandCyveZoCornerRadii.ControlCyveZoCornerRadius.ConvertToCornerRadius();

        /// <summary>
        /// Gets the control left corner radius.
        /// </summary>
        /// <value>
        /// The control left corner radius.
        /// </value>
        public static CornerRadius ControlLeftCornerRadius { get; internal set; } = BrandCyveZoCornerRadii.ControlLeftCyveZoCornerRadius.ConvertToCornerRadius();

        /// <summary>
        /// Gets the control top corner radius.
        /// </summary>
        /// <value>
        /// The control top corner radius.
        /// </value>
        public static CornerRadius ControlTopCornerRadius { get; internal set; } = BrandCyveZoCornerRadii.ControlTopCyveZoCornerRadius.ConvertToCornerRadius();

        /// <summary>
        /// Gets the control right corner radius.
        /// </summary>
        /// <value>
        /// The control right corner radius.
        /// </value>
        public static CornerRadius ControlRightCornerRadius { get; internal set; } = BrandCyveZoCornerRadii.ControlRightCyveZoCornerRadius.ConvertToCornerRadius();

        /// <summary>
        /// Gets the control bottom corner radius.
        /// </summary>
        /// <value>
        /// The control bottom corner radius.
        /// </value>
        public static CornerRadius ControlBottomCornerRadius { get; internal set; } = BrandCyveZoCornerRadii.ControlBottomCyveZoCornerRadius.ConvertToCornerRadius();

        #endregion
        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Initialize()
        {
            // Re-reads the brand corner radii before publishing, so that changes made to the
            // source values after type initialization are converted and do not leave the values
            // captured by the property initializers in place.
            Refresh();
            // Must follow Refresh, otherwise the resource dictionary would receive the radii
            // computed when the type was first touched.
            ResourcesDictionaryExtensions.AddValuesToResourceDictionary(typeof(BrandCornerRadii), true);
        }

        /// <summary>
        /// Updates the brand corner radius by name.
        /// </summary>
        /// <param name="name">The name of the brand corner radius.</param>
        /// <param name="cornerRadius">The corner radius.</param>
        public static void UpdateBrandCornerRadiusByName(string name, CornerRadius cornerRadius)
        {
            // Sets a single radius by member name through reflection. An override is lost if
            // Initialize runs afterwards, because Refresh rebuilds every radius from the brand
            // source values.
            CyveZoExtensions.UpdatePublicOrStaticFieldByName(cornerRadius, typeof(BrandCornerRadii), name);
        }

        /// <summary>
        /// Updates the brand corner radii by type.
        /// </summary>
        /// <param name="overrideType">Type of the override.</param>
        public static void UpdateBrandCornerRadiiByType(Type overrideType)
        {
            // Copies matching members from an override type. Like the by-name update, Refresh
            // replaces these values on the next Initialize.
            CyveZoExtensions.UpdatePublicOrStaticFieldsFromOneTypeToAnother(typeof(BrandCornerRadii), overrideType);
        }

        /// <summary>
        /// Refresh this instance.
        /// </summary>
        private static void Refresh()
        {
            // Keeps each property paired with its source value in the same order as the property
            // initializers, so adding a radius means updating both places.
            ControlCornerRadius = BrandCyveZoCornerRadii.ControlCyveZoCornerRadius.ConvertToCornerRadius();
            ControlLeftCornerRadius = BrandCyveZoCornerRadii.ControlLeftCyveZoCornerRadius.ConvertToCornerRadius();
            ControlTopCornerRadius = BrandCyveZoCornerRadii.ControlTopCyveZoCornerRadius.ConvertToCornerRadius();
            ControlRightCornerRadius = BrandCyveZoCornerRadii.ControlRightCyveZoCornerRadius.ConvertToCornerRadius();
            ControlBottomCornerRadius = BrandCyveZoCornerRadii.ControlBottomCyveZoCornerRadius.ConvertToCornerRadius();
        }
        #endregion
    }
}
