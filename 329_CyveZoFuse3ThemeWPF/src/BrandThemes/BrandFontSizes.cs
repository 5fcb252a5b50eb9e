using CyveZo.Fuse3.Theme.Extensions;
using CyveZo.Fuse3.Theme.WPF.Extensions;
using System;
using System.Windows;
using Drawing = System.Drawing;
using Media = System.Windows.Media;

namespace CyveZo.Fuse3.Theme.WPF.BrandThemes
{
    /// <summary>
    /// Represents a class containing all of the font size values for fonts used within the theme. This class cannot be
    /// inherited.
    /// </summary>
    public static class BrandFontSizes
    {
        #region Properties

        /// <summary>
        /// Gets the size of the H1 font.
        /// </summary>
        /// <value>
        /// The size of the H1 font.
        /// </value>
        public static double H1FontSize { get; internal set; } = 16;

        /// <summary>
        /// Gets the size of the H2 font.
        /// </summary>
        /// <value>
        /// The size of the H2 font.
        /// </value>
        public static double H2FontSize { get; internal set; } = 16;

        /// <summary>
        /// Gets the size of the h3 font.
        /// </summary>
        /// <value>
        /// The size of the h3 font.
        /// </value>
        public static double H3FontSize { get; internal set; } = 12;

        /// <summary>
        /// Gets the size of the element font.
        /// </summary>
        /// <value>
        /// The size of the element font.
        /// </value>
        public static double ElementFontSize { get; internal set; } = 10;

        /// <summary>
        /// Gets the size of the body font.
        /// </summary>
        /// <value>
        /// The size of the body font.
        /// </value>
        public static double BodyFontSize { get; internal set; } = 8;

        /// <summary>
        /// Gets the size of the label font.
        /// </summary>
        /// <value>
        /// The size of the label font.
        /// </value>
        public static double LabelFontSize { get; internal set; } = 6;

        /// <summary>
        /// Gets the size of the H1 large font.
        /// </summary>
        /// <value>
        /// The size of the H1 large font.
        /// </value>
        public static double H1LargeFontSize { get; internal set; } = 32;

        /// <summary>
        /// Gets the size of the H2 large font.
        /// </summary>
        /// <value>
        /// The size of the H2 large font.
        /// </value>
        public static double H2LargeFontSize { get; internal set; } = 30;

        /// <summary>
        /// Gets the size of the H3 large font.
        /// </summary>
        /// <value>
        /// The size of the H3 large font.
        /// </value>
        public static double H3LargeFontSize { get; internal set; } = 20;

        /// <summary>
        /// Gets the size of the element large font.
        /// </summary>
        /// <value>
        /// The size of the element large font.
        /// </value>
        public static double ElementLargeFontSize { get; internal set; } = 18;

        /// <summary>
        /// Gets the size of the body large font.
        /// </summary>
        /// <value>
        /// The size of the body large font.
        /// </value>
        public static double BodyLargeFontSize { get; internal set; } = 14;

        /// <summary>
        /// Gets the size of the label large font.
        /// </summary>
        /// <value>
        /// The size of the label large font.
        /// </value>
        public static double LabelLargeFontSize { get; internal set; } = 12;

        #endregion
        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Initialize()
        {
            // Publishes all font sizes as resources. Updates made after this call do not reach
            // resources already added.
            ResourcesDictionaryExtensions.AddValuesToResourceDictionary(typeof(BrandFontSizes), true);
        }

        /// <summary>
        /// Updates the brand font size by name.
        /// </summary>
        /// <param name="name">The name of the brand font size.</param>
        /// <param name="controlSize">Size of the control.</param>
        public static void UpdateBrandFontSizeByName(string name, double controlSize)
        {
            // Sets one font size by member name through reflection. The controlSize parameter
            // holds a font size here, for example ("H1FontSize", 18).
            CyveZoExtensions.UpdatePublicOrStaticFieldByName(controlSize, typeof(BrandFontSizes), name);
        }

        /// <summary>
        /// Updates the brand font sizes by type.
        /// </summary>
        /// <param name="overrideType">Type of the override.</param>
        public static void UpdateBrandFontSizesByType(Type overrideType)
        {
            // Copies matching members from a brand override type. Any size the override does not
            // declare keeps its default, for example BodyFontSize at 8.
            CyveZoExtensions.UpdatePublicOrStaticFieldsFromOneTypeToAnother(typeof(BrandFontSizes), overrideType);
        }
        #endregion
    }
}
