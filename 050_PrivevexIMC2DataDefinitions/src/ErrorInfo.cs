/*
 * Describes one error or warning as a category code plus free text.
 */
using System;

namespace Privevex.IMC2.DataDefinitions
{
    public enum IMCErrorType : int
    {
        MeasurementWarning = 0,
        CalibrationWarning = 1,
        MeasurementInvalid = 2,
        MaximumLevelExceeded = 3,
        CalibrationInvalid = 4,
        InvalidData = 5,
        ConfigurationError = 6,
        RecoverableConnectionLoss = 7,
        HardwareIssue = 8,
        MeasurementAborted = 9,
        InformationOnly = 10,
        Other = 11
    }

    /// <summary>
    /// A default ErrorInfo has ErrorType MeasurementWarning, the zero member, and a null
    /// StatusText, so an unset value looks like a warning with no text.
    /// </summary>
    [Serializable]
    public struct ErrorInfo
    {
        public IMCErrorType ErrorType;
        public string StatusText;
    }
}
