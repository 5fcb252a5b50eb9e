using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FrameWorkController.Interfaces
{
    /// <summary>
    /// The result of one side's DFS calibration, which the controller hands with its
    /// DfsCalibrationCompleted event.
    /// </summary>
    public class DfsCalibrationResult
    {
        public EarSide Side { get; set; }
        public DFSStatusCodes Status { get; set; }
    }
}
