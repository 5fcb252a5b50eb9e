/*
 * Base class for measurement settings: stimulus type, noise sensitivity, a frequency span, and
 * noise and uncomfortable levels, with limits set as constants. Neither constructor calls
 * SetDefaults, so every int property starts at 0 and IsValid stays false until a subclass or
 * caller sets them. SetDefaults writes values that all lie inside the ranges that AreWeValid
 * checks. The copy constructor copies every property from a non-null source and leaves a null
 * source's result at its initial values.
 */
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    public abstract class MeasurementParameters : ISelfValidating
    {
        #region Constants

        private const int DefaultUncomfortableLevel = 1000;

        private const int MinFrequency = 100;
        private const int MaxFrequency = 10000;
        private const int DefaultStartFrequency = 100;
        private const int DefaultStopFrequency = 10000;

        private const int MinNoiseLevel = 400;
        private const int MaxNoiseLevel = 900;
        private const int DefaultNoiseLevel = 400;

        private const int MinUncomfortableLevel = 700;
        private const int MaxUncomfortableLevel = 1500;

        #endregion


        #region Properties

        public StimulusType StimulusType { get; set; }

        public NoiseSensitivity Sensitivity { get; set; }

        public int StartFrequency { get; set; }

        public int StopFrequency { get; set; }

        public int NoiseLevel { get; set; }

        public int UncomfortableLevel { get; set; }

        #endregion

        protected MeasurementParameters() {}

        protected MeasurementParameters(MeasurementParameters target) : this()
        {
            if (target != null)
            {
                Sensitivity = target.Sensitivity;
                StartFrequency = target.StartFrequency;
                StopFrequency = target.StopFrequency;
                NoiseLevel = target.NoiseLevel;
                UncomfortableLevel = target.UncomfortableLevel;
                IsNullObject = target.IsNullObject;
                StimulusType = target.StimulusType;
            }
        }

        #region Methods

        /// <summary>
        /// Gives start 100, stop 10000, noise 400 and uncomfortable 1000, each within its checked
        /// range, so a non-null instance is valid right after this call.
        /// </summary>
        protected virtual void SetDefaults()
        {
            StimulusType = StimulusType.ModulatedSpeechNoise;
            Sensitivity = NoiseSensitivity.Normal;
            StartFrequency = DefaultStartFrequency;
            StopFrequency = DefaultStopFrequency;
            NoiseLevel = DefaultNoiseLevel;
            UncomfortableLevel = DefaultUncomfortableLevel;
        }

        #region ISelfValidating Interface

        public virtual bool IsValid
        {
            get { return AreWeValid(); }
        }

        public bool IsNullObject { get; set; }

        #endregion ISelfValidating Interface

        /// <summary>
        /// Each value is checked on its own against an inclusive range, with both frequencies in
        /// 100 to 10000. The check does not compare StartFrequency with StopFrequency, so start
        /// 5000 and stop 200 passes.
        /// </summary>
        protected virtual bool AreWeValid()
        {
            return !IsNullObject && 
                IsInRange(StartFrequency, MinFrequency, MaxFrequency) && 
                IsInRange(StopFrequency, MinFrequency, MaxFrequency) && 
                IsInRange(UncomfortableLevel, MinUncomfortableLevel, MaxUncomfortableLevel) && 
                IsInRange(NoiseLevel, MinNoiseLevel, MaxNoiseLevel);
        }
        #endregion 
        /// <summary>
        /// Both bounds are inclusive, so 100 and 10000 are accepted as frequencies.
        /// </summary>
        protected static bool IsInRange(int target, int low, int high)
        {
            return (target >= low && target <= high);
        }
    }
}
