/*
 * Exposes one typed, settable RegionContext property.
 */
namespace CyveZo.Fuse2.UICommon
{
    public interface IRegionContextAware<T>
    {
        T RegionContext { set; get; }
    }
}
