namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The outcome of one platform detection strategy: the platform it found, or that detection
    /// should go on with the next strategy.
    /// </summary>
    public class DetectPlatformResult
    {
        public DetectPlatformResult(bool continueDetection)
        {
            ContinueDetection = continueDetection;
        }

        public DetectPlatformResult(Platform platform)
        {
            Platform = platform;
        }

        public bool ContinueDetection { get; }

        public Platform Platform { get; }
    }
}
