/*
 * Three user levels, Simple, Advanced and Developer, with values 0 to 2.
 */
namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public enum UserModes
    {
        Simple,

        Advanced,

        Developer
    }
}
