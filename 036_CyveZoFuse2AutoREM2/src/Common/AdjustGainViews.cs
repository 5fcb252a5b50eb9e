/*
 * Lists the adjust-gain screen views: gain and accuracy.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public enum AdjustGainViews
    {
        Gain,
        Accuracy
    }
}
