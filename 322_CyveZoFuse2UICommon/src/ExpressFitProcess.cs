/*
 * ExpressFitProcess runs from Cancel = 0 to Exit = 5; ExpressFitStage is numbered from None = -1,
 * so Connect is 0 and Save is 6.
 */
namespace CyveZo.Fuse2.UICommon
{
    public enum ExpressFitProcess
    {
        Cancel,
        Continue,
        Back,
        Retry,
        Legacy,
        Exit
    }

    public enum ExpressFitStage
    {
        /// <summary>
        /// An unset ExpressFitStage holds 0, which is Connect, not None.
        /// </summary>
        None = -1,
        Connect,
        InSitu,
        Reconfigure,
        PhysicalProperties,
        InitialFit,
        CalibrateDFS,
        Save
    }
}
