/*
 * The three image groups: brand, icon and install images.
 */
namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public enum ImageConfigurationTypes
    {
        Brand,

        Icon,

        Install
    }
}
