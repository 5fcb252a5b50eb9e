/*
 * Named save and calibration outcomes, sent as their names inside ActionInfoMessage.
 */
namespace CyveZo.XPlatform.OpenTok.Signals;

public enum ActionInfoType
{
    SaveStarted,
    SaveSucceeded,
    SaveFailed,
    CalibrationStarted,
    CalibrationInProgress,
    CalibrationSucceeded,
    CalibrationFailed
}
