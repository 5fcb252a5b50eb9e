namespace CyveZo.Fuse3.Theme.WPF;

using CyveZo.Fuse3.Theme.WPF.BrandThemes;

/// <summary>
/// Holds keys and styles which are used across namespaces.
/// </summary>
public static class ThemeWPF
{
    /// <summary>
    /// Initializes the theme.
    /// </summary>
    public static bool Initialize()
    {
        // initializes the application
        // Set the value of the BrandBitmapFrames class to pre-cache first frames. This class is used, due to the fact, that the performance of loading bitmaps the very first time is rather bad.
        BrandBitmapFrames.Initialize(true);

        // initializes the control size
        BrandControlSizes.Initialize();

        // initializes the corner radius
        BrandCornerRadii.Initialize();

        // initializes the brand font size
        BrandFontSizes.Initialize();

        // initializes the brand font families
        BrandFontFamilies.Initialize();

        // initializes the brand thickness
        BrandThickness.Initialize();

        // set the last one Colors since they are updated by the UserColors, and dependent on above
        BrandColors.Initialize(true);

        // Always true; callers cannot use the result to detect failure.
        return true;
    }
}
