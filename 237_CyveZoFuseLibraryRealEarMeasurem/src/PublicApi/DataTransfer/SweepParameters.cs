using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// This class encapsulates the parameters for a REM Sweep
    /// </summary>
    public class SweepParameters : MeasurementParameters
    {
        /// <summary>
        /// A properly initialized REM SweepParameters Null-Object
        /// </summary>
        public static SweepParameters Null { get { return new SweepParameters { IsNullObject = true }; }}

        /// <summary>
        /// Defines how densely data is displayed over the measurement range
        /// </summary>
        public FrequencyResolution Resolution { get; set; }

        /// <summary>
        /// The duration of the measurement
        /// </summary>
        public int Accuracy { get; set; }

        /// <summary>
        /// The frequency modulation of the stimulus signal
        /// </summary>
        public Enums.WarbleControl Warble { get; set; }

        /// <summary>
        /// Defines whether or not the input signal picked up from the microphone
        /// should be filtered before the FFT part of the measurement
        /// </summary>
        public IntegerBool IsInputFiltered { get; set; }

        /// <summary>
        /// Designates the method by which the stimulus signal is adjusted dynamically throughout the measurement
        /// </summary>
        public StimulusAdjustMethod StimulusAdjust { get; set; }


        /// <summary>
        /// A measure of stimulus accuracy
        /// </summary>
        public int StimulusAccuracy { get; set; }

        /// <summary>
        /// Whether or not THD calculation is enabled for the measurement
        /// </summary>
        public IntegerBool IsThdEnabled { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public SweepParameters()
            : this(null)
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
        public SweepParameters(SweepParameters target)
            : base(target)
        {
            // A null target gets defaults; the parameterless constructor relies on this path.
            if (target==null)
            {
                SetDefaults();
                return;
            }
            CopyTarget(target);
        }
        /// <summary>
        /// A convenience method for setting the resolution from an integer value
        /// </summary>
        /// <param name="frequency">An integer to set the Resolution from</param>
        public void SetResolutionFromInt(int frequency)
        {
            // Unchecked cast: any integer is stored, even one with no named member.
            Resolution = (FrequencyResolution)frequency;
        }
        /// <summary>
        /// A convenience method for retrieving the resolution as an integer
        /// </summary>
        /// <returns>The Resolution member of this as an integer</returns>
        public int GetResolutionAsInt()
        {
            return (int)Resolution;
        }

        /// <summary>
        /// A method for setting the default values for the members of this class
        /// </summary>
        protected override void SetDefaults()
        {
            // Base defaults first so that the sweep values below override the shared members.
            base.SetDefaults();
            Sensitivity = NoiseSensitivity.Normal;
            IsInputFiltered = IntegerBool.True;
            StimulusAccuracy = 20;
            Warble = WarbleControl.Normal;
            // The sweep default sets NoiseLevel, which CopyTarget does not copy.
            NoiseLevel = 650;
            Resolution = FrequencyResolution.R80;
        }

        /// <summary>
        /// Copies the sweep-only fields and Sensitivity; StimulusType and NoiseLevel are not copied
        /// here.
        /// </summary>
        private void CopyTarget(SweepParameters target)
        {
            _Validator.VerifyNonNull(target);

            Resolution = target.Resolution;
            Sensitivity = target.Sensitivity;
            Accuracy = target.Accuracy;
            Warble = target.Warble;
            IsInputFiltered = target.IsInputFiltered;
            StimulusAdjust = target.StimulusAdjust;
            StimulusAccuracy = target.StimulusAccuracy;
            IsThdEnabled = target.IsThdEnabled;
        }

        /// <summary>
        /// A method for determining the validity of the members of this class
        /// </summary>
        /// <returns>True if the parameters are valid. False otherwise</returns>
        protected override bool AreWeValid()
        {
            // Stimulus accuracy must lie in 3 to 60, and a zero or negative resolution is
            // rejected.
            return base.AreWeValid() && IsInRange(StimulusAccuracy, 3, 60) && GetResolutionAsInt() > 0;
        }
    }
}
