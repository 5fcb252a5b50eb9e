/*
 * The kinds of themed value a configuration entry can hold, from colors and images to font-size
 * levels.
 */
namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public enum ConfigurationTypes
    {
        None,

        Color,

        SolidColorBrush,

        CornerRadius,

        Uri,

        Image,

        FontFamily,

        H1,

        H2,

        H3,

        Element,

        Label,

        Body
    }
}
