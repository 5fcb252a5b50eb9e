namespace CyveZo.Algorithm.Dooku1.Calibration
{
    /// <summary>
    /// Contains setup parameters used in Directionality Calibration (CMA)
    /// </summary>
    public class DirectionalityCalibrationSetup
    {
        /// <summary>
        /// Form factor used for IAD calibration, e.g 'OasisV1.1MCP'
        /// </summary>
        public string FormFactor;

        /// <summary>
        /// Contains the sample frequency used for calculating the IAD calibration delay, i.e. 20833
        /// </summary>
        public int  SampleFrequency;

        /// <summary>
        /// Contains the path to be included in the CMA header for DataPath, which could indicate the
        /// Generation (e.g. Savannah/Niagara/Meridian), or whatever else is choosen by the supplier 
        /// of the information
        /// </summary>
        public string DataPath;

        /// <summary>
        /// Contains the human readable form of the setup, i.e. 'OasisV1.1MCP'.
        /// This allows a Calibration device to become more generical.
        /// </summary>
        public string Setup;

        /// <summary>
        /// Contains step size in degrees, e.g 10
        /// </summary>
        public int AngleStepsize;

        /// <summary>
        /// DEPRECATED AND NOT IN USE...
        /// Contains used FFT configuration DEPRECATED 64 or 128
        /// </summary>
        public int  FFTSize;
    }
}
