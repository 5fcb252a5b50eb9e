/*
 * Extends the feature contract with one image resource string.
 */
namespace CyveZo.XPlatform.FittingDataSerializable.Feature.Interfaces
{
    public interface IMultiButtonFeatureSerializable : IFeatureSerializable
    {
        string ImageResource { get; set; }
    }
}
