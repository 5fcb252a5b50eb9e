/*
 * Three kinds with implicit values 0 to 2, Wear being 0.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum UsageType
    {
        Wear,
        Program,
        Accessories
    }
}
