/*
 * Internal record of one input mode's settings, visible only inside this assembly: DFS input kind,
 * directionality algorithm, bass version, maximum stable gain curve and a set of feature flags.
 * All of them are public mutable fields, and the constructor copies them in parameter order.
 */
namespace CyveZo.Algorithm.Dooku3
{
    internal class InputModeSetup
    {
        public DfsInputType InputType;

        public DirectionalityAlgorithmType DirectionalityAlgorithm;

        public BassVersionType BassVersion;

        public bool BilateralCompressionEnable;

        public MaximumStableGainCurve MaximumStableGainCurve;

        public bool OneMic;

        public bool WindNoiseReduction;

        public bool MarieEnable;

        public bool DfsInitFreeEnable;

        public bool AdlEnable;

        public bool CrosBiCrosSupported;

        public bool AfgcSteeringSupported;

        /// <summary>
        /// The constructor takes twelve positional arguments, eight of them bool. Two flags swapped
        /// at a call site still compile and give a wrong setup, so every call must keep the
        /// argument order in step with this parameter list.
        /// </summary>
        public InputModeSetup(
            DfsInputType inputType,
            DirectionalityAlgorithmType directionalityAlgorithm,
            BassVersionType bassVersion,
            bool bilateralCompressionEnable,
            MaximumStableGainCurve maximumStableGainCurve,
            bool oneMic,
            bool windNoiseReduction,
            bool marieEnable,
            bool dfsInitFreeEnable,
            bool adlEnable,
            bool crosBiCrosSupported,
            bool afgcSteeringSupported)
        {
            this.InputType = inputType;
            this.DirectionalityAlgorithm = directionalityAlgorithm;
            this.BassVersion = bassVersion;
            this.BilateralCompressionEnable = bilateralCompressionEnable;
            this.MaximumStableGainCurve = maximumStableGainCurve;
            this.OneMic = oneMic;
            this.WindNoiseReduction = windNoiseReduction;
            this.MarieEnable = marieEnable;
            this.DfsInitFreeEnable = dfsInitFreeEnable;
            this.AdlEnable = adlEnable;
            this.CrosBiCrosSupported = crosBiCrosSupported;
            this.AfgcSteeringSupported = afgcSteeringSupported;
        }
    }
}
