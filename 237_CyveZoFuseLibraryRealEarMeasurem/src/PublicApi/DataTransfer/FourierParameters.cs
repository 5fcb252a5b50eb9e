using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// This class encapsulates the parameters for a REM Fourier measurement
    /// </summary>
    public class FourierParameters : MeasurementParameters
    {
        /// <summary>
        /// A properly initialized REM FourierParameters Null-Object
        /// </summary>
        public static FourierParameters Null { get { return new FourierParameters{IsNullObject = true}; }}

        /// <summary>
        /// The frequency of the sinusoidal stimulus
        /// </summary>
        public int StimulusFrequency { get; set; }

        /// <summary>
        /// The amount of time we want to measure the ambient room noise before
        /// we turn on the stimulus
        /// </summary>
        public int NoiseDelay { get; set; }

        /// <summary>
        /// The amount of time after the stimulus has been turned on that we do not
        /// gather data
        /// </summary>
        public int InputDelay { get; set; }

        /// <summary>
        /// A measure of accuracy (as opposed to StimulusAccuracy for Sweep)
        /// </summary>
        public int RmsPrecision { get; set; }

        /// <summary>
        /// Measurement averaging time in milliseconds
        /// </summary>
        public int AverageTime { get; set; }

        /// <summary>
        /// The upper bound for measurement frequency
        /// </summary>
        public int HighRms { get; set; }

        /// <summary>
        /// The lower bound for measurement frequency
        /// </summary>
        public int LowRms { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public FourierParameters() : this(null)
        {
            
        }
        /// <summary>
        /// Used only by CopyTarget to reject a null source.
        /// </summary>
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="target">An instance of this class</param>
        public FourierParameters(FourierParameters target) :  base(target)
        {
            // A null target gets defaults instead of a copy; the parameterless constructor relies
            // on this path.
            if (target==null)
            {
                // SetDefaults is virtual, so a subclass override runs here before that subclass's
                // own constructor body.
                SetDefaults();
                return;
            }
            // Only the Fourier fields are copied here; StimulusType is not copied in this method.
            CopyTarget(target);
        }
        /// <summary>
        /// A method for setting the default values for the members of this class
        /// </summary>
        protected override void SetDefaults()
        {
            // Base defaults come first so that the Fourier values below override any shared member
            // they also set.
            base.SetDefaults();
            NoiseDelay      = 200;
            StimulusFrequency = 1000;
            InputDelay       = 500;
            Sensitivity      = NoiseSensitivity.Normal;
            AverageTime      = 1000;
            RmsPrecision     = 15;
            LowRms           = 200;
            HighRms          = 5000;
            StimulusType     = StimulusType.ModulatedSpeechNoise;
        }
        /// <summary>
        /// A method for determining the validity of the members of this class
        /// </summary>
        /// <returns>True if the parameters are valid. False otherwise</returns>
        protected override bool AreWeValid()
        {
            // Each check below must hold; the ranges come from IsInRange in the base class.
            return base.AreWeValid()
                && IsInRange(StimulusFrequency, 100, 10000)
                && AreDelaysValid()
                && IsInRange(AverageTime, 70, 2000)
                && IsRmsValid();
        }

        /// <summary>
        /// Copies every Fourier-specific field and also Sensitivity from the source.
        /// </summary>
        private void CopyTarget(FourierParameters target)
        {
            _Validator.VerifyNonNull(target);
            NoiseDelay = target.NoiseDelay;
            StimulusFrequency = target.StimulusFrequency;
            InputDelay = target.InputDelay;
            Sensitivity = target.Sensitivity;
            AverageTime = target.AverageTime;
            RmsPrecision = target.RmsPrecision;
            LowRms = target.LowRms;
            HighRms = target.HighRms;
        }

        /// <summary>
        /// Range checks for precision and both frequency bounds, each on its own; LowRms and
        /// HighRms are not compared with each other.
        /// </summary>
        private bool IsRmsValid()
        {
            return IsInRange(RmsPrecision, 3, 100) && IsInRange(LowRms, 100, 10000) && IsInRange(HighRms, 100, 10000);
        }

        /// <summary>
        /// Delays start at zero; noise delay reaches 3000 and input delay 10000.
        /// </summary>
        private bool AreDelaysValid()
        {
            return IsInRange(NoiseDelay, 0, 3000) && IsInRange(InputDelay, 0, 10000);
        }
    }
}
