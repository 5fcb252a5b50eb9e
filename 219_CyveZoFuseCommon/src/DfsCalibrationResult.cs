namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// The outcome of one side's DFS calibration, as the controller's calibration hands it to its
    /// completion handler.
    /// </summary>
    public class DfsCalibrationResult
    {
        public EarSide Side { get; set; }

        public DFSStatusCodes Status { get; set; }
    }
}
