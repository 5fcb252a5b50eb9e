/*
 * Pairs an ear side with the DFSStatusCodes status of a calibration result.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common
{
    public class DfsCalibrationResult
    {
        public EarSide Side { get; set; }

        public DFSStatusCodes Status { get; set; }

        public DfsCalibrationResult()
        {

        }
    }
}
