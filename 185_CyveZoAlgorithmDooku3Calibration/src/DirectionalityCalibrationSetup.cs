using System;

namespace CyveZo.Algorithm.Dooku3.Calibration
{
    /// <summary>
    /// Parameters for a calibration run. All fields are plain public fields with no validation, so
    /// callers must fill every one before use.
    /// </summary>
    public class DirectionalityCalibrationSetup
    {
        #region Public interface

        /// <summary>
        /// String representation of the formfactor ("CIC", "RIE", "ITE", ...)
        /// </summary>
        public string FormFactor;

        /// <summary>
        /// Sample frequency (16000)
        /// </summary>
        public int SampleFrequency;

        /// <summary>
        /// Full (rooted) path for FDC files to be written to
        /// </summary>
        public string DataPath;

        /// <summary>
        /// see attributes Dooku3CalibrationSetupFilePath.Setup and RatatoskDevice.Connect()
        /// </summary>
        public string Setup;

        /// <summary>
        /// Angle step size (9)
        /// </summary>
        public int AngleStepsize;

        /// <summary>
        /// FFT size (128)
        /// </summary>
        public int FFTSize;

        #endregion
    }
}
