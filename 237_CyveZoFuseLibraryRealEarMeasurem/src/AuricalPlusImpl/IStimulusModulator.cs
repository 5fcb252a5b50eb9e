/*
 * Declares a stimulus modulator that enumerates itself and builds its modulation parameters.
 */
using System.Collections;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    internal interface IStimulusModulator : IEnumerable, IEnumerator
    {
        void BuildModulationParameters();
    }
}
