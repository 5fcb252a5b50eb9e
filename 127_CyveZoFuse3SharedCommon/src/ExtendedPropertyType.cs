/*
 * Property kinds numbered implicitly; NotSet is zero, the default for unassigned values.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum ExtendedPropertyType
    {
        NotSet,
        BandQuantity,
        MaxGain,
        MaxOutput,
        MultiSelection
    }
}
