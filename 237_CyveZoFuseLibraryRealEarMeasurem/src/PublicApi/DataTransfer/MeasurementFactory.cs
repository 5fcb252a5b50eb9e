/*
 * Maps measurement parameter and data objects to a MeasurementMode by their runtime type, and
 * builds new parameter or data objects for a mode. Insertion mode is served by the Fourier types,
 * and None or an unknown mode yields sweep Null-Objects rather than null. BuildParameters stamps
 * the factory's StimulusType onto each object it creates, so set StimulusType before building.
 */
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    internal class MeasurementFactory
    {
        private StimulusType _StimulusType = StimulusType.ModulatedSpeechNoise;

        internal StimulusType StimulusType
        {
            get => _StimulusType;
            set => _StimulusType = value;
        }

        internal virtual MeasurementMode GetMode(MeasurementParameters parameters)
        {
            // A null argument matches no type pattern and falls through to default, giving None.
            switch (parameters)
            {
                case SweepParameters _:
                    return MeasurementMode.Sweep;
                case FourierParameters _:
                    return MeasurementMode.Fourier;
                default:
                    return MeasurementMode.None;
            }
        }

        internal virtual MeasurementMode GetMode(MeasurementData data)
        {
            switch (data)
            {
                case SweepData _:
                    return MeasurementMode.Sweep;
                case FourierData _:
                    return MeasurementMode.Fourier;
                default:
                    return MeasurementMode.None;
            }
        }

        internal virtual MeasurementData BuildData(MeasurementMode mode)
        {
            switch (mode)
            {
                case MeasurementMode.Sweep    : return new SweepData();
                case MeasurementMode.Fourier :
                case MeasurementMode.Insertion: return new FourierData();
                case MeasurementMode.None:
                // Returns a Null-Object with IsNullObject set, not null, so callers need no null
                // check.
                default                       : return SweepData.Null;
            }
        }

        internal virtual MeasurementParameters BuildParameters(MeasurementMode mode)
        {
            switch (mode)
            {
                case MeasurementMode.Sweep    : return new SweepParameters    (){StimulusType = StimulusType};
                case MeasurementMode.Fourier :
                // The initializer runs after the constructor's SetDefaults, so it overrides the
                // default stimulus type set there.
                case MeasurementMode.Insertion: return new FourierParameters  (){StimulusType = StimulusType};
                case MeasurementMode.None:
                default                       : return SweepParameters.Null;
            }
        }
    }
}
