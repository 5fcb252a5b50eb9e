using CyveZo.Algorithm.Core.DspConverters;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// The head-to-tail ratios the instrument reports for one DFS measurement: peak ratio first,
    /// noise ratio second, each a DSP dB word.
    /// </summary>
    public class InitQualityAchieved
    {
        public double PeakHeadToPeakTail;
        public double NoiseHeadToNoiseTail;

        public InitQualityAchieved(short[] values)
        {
            PeakHeadToPeakTail = values[0].FromDSPdB();
            NoiseHeadToNoiseTail = values[1].FromDSPdB();
        }
    }
}
