namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// The head-to-tail ratio thresholds (dB) a DFS initialization measurement must reach, in the
    /// ramp-up and in the measurement.
    /// </summary>
    public class InitQualityThreshold
    {
        public double PeakHeadToPeakTailRatioRampup;

        public double PeakHeadToPeakTailRatioMeasurement;

        public double NoiseHeadToNoiseTailRatioRampup;

        public double NoiseHeadToNoiseTailRatioMeasurement;
    }
}
