/*
 * Enumerates kinds of REM curves, with Undefined as the zero default value.
 */
namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public enum AutoRemCurveType
    {
        Undefined = 0,
        TubeCalibration = 1,
        PredictedUnaidedGain = 2,
        UnaidedGain = 3,
        InsertionGain = 4,
        AidedGain = 5,
        AidedResponse = 6,
        Target = 7

    }
}
