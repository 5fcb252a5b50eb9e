/*
 * An exception for directionality calibration failures that can carry a status code along with the
 * message and an optional inner exception.
 */
using System;

namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    public class DirectionalityCalibrationException : Exception
    {
        public DirectionalityCalibrationException() { }
        public DirectionalityCalibrationException(string message) : base(message) { }
        public DirectionalityCalibrationException(string message, DirectionalityCalibrationStatusCode code) : base(message) { this.code = code; }
        public DirectionalityCalibrationException(string message, DirectionalityCalibrationStatusCode code, Exception innerException) : base(message, innerException) { this.code = code; }
        public DirectionalityCalibrationException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Set only by the two constructors that take a code; the other three leave it at the
        /// enum's default value.
        /// </summary>
        private DirectionalityCalibrationStatusCode code;
        /// <summary>
        /// Read-only, so the code is fixed once the exception is constructed.
        /// </summary>
        public DirectionalityCalibrationStatusCode Code { get { return code; } }
    }
}
