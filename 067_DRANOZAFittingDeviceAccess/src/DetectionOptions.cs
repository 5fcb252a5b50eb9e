/*
 * Settings for one detection run: timeout, an exact-match flag, the expected nodes (an empty list
 * by default), a retry limit and a cancellation token.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;

namespace DRANOZA.Fitting.DeviceAccess
{
    public class DetectionOptions
    {
        public int DetectTimeout { get; set; }
        public bool ExactDetect { get; set; }
        public List<FittingNetworkNode> ExpectedNodes { get; set; } = new();
        public int MultiDetectMaxRetryCount { get; set; }

        public CancellationToken CancellationToken { get; set; }
    }
}
