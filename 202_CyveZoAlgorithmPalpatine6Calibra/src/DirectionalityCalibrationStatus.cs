namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// Pairs a status code with free text describing the outcome.
    /// </summary>
    public class DirectionalityCalibrationStatus
    {
        public string Message;

        public DirectionalityCalibrationStatusCode Code;
    }
}
