using System;

namespace CyveZo.Algorithm.Dooku1.Calibration
{
    /// <summary>
    /// Raised when directional microphone calibration fails.
    /// </summary>
    public class DirectionalityCalibrationException : Exception
    {
        public DirectionalityCalibrationException(string message) : base(message) { }
    }
}
