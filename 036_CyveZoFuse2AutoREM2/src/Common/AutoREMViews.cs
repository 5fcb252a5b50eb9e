/*
 * Lists the AutoREM step views; Undefined is -1, so Preparation is zero.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public enum AutoREMViews
    {
        Undefined = -1,
        Preparation,
        TubeCalibration,
        UnaidedGain,
        InsertionGain,
        AdjustGain
    }
}
