/*
 * Holds one calibration outcome: a status code plus free-text message.
 */
namespace CyveZo.Algorithm.Dooku3.Calibration
{
    public class DirectionalityCalibrationStatus
    {
        public string Message;

        public DirectionalityCalibrationStatusCode Code;
    }
}
