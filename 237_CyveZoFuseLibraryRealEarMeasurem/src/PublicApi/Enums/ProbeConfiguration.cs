namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    /// <summary>
    /// Left &amp; Right; Probe1 Only; Probe2 Only
    /// </summary>
    /// <remarks>
    /// RealEar device only supports Left &amp; Right
    /// </remarks>
    public enum ProbeConfiguration
    {
        /// <summary>
        /// The RealEar device accepts only 0.
        /// </summary>
        LeftAndRightProbesPresent = 0,
        Probe1Only = 1,
        Probe2Only = 2
    }
}
