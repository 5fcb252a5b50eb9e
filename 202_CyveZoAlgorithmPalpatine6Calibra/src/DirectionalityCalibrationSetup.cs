namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// Setup parameters of a directionality calibration, as the MATLAB data file names them.
    /// </summary>
    public class DirectionalityCalibrationSetup
    {
        /// <summary>
        /// Form factor calibrated, part of the data file's name.
        /// </summary>
        public string FormFactor;

        /// <summary>
        /// Sample frequency of the measurement, e.g. 20833.
        /// </summary>
        public int SampleFrequency;

        /// <summary>
        /// Human readable form of the setup, the test subject of the data file.
        /// </summary>
        public string Setup;

        /// <summary>
        /// Step between measured angles, in degrees, e.g. 10.
        /// </summary>
        public int AngleStepsize;
    }
}
