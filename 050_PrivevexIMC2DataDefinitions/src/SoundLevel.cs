/*
 * Pairs a side with a sequence of measured points.
 */
using System;
using System.Collections.Generic;

namespace Privevex.IMC2.DataDefinitions
{
    [Serializable]
    public struct SoundLevel
    {
        public TSide Side;
        public IEnumerable<MeasurementPoint> MeasurePoints;
    }
}
