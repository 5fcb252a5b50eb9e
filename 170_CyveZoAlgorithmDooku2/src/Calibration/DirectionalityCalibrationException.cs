using System;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    /// <summary>
    /// Raised when directional microphone calibration fails; Code tells which failure occurred
    /// (zero when none was given).
    /// </summary>
    public class DirectionalityCalibrationException : Exception
    {
        public DirectionalityCalibrationException(string message) : base(message) { }
        public DirectionalityCalibrationException(string message, DirectionalityCalibrationStatusCode code) : base(message) { Code = code; }
        public DirectionalityCalibrationException(string message, Exception innerException) : base(message, innerException) { }
        public DirectionalityCalibrationException(string message, DirectionalityCalibrationStatusCode code, Exception innerException) : base(message, innerException) { Code = code; }

        public DirectionalityCalibrationStatusCode Code { get; }
    }
}
