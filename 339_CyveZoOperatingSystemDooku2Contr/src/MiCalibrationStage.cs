/*
 * Ushort codes for calibration progress and errors.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public enum MiCalibrationStage : ushort
    {
        CalibratingInit = 0x0000,
        CalibratingGetMinSetup = 0x0001,
        CalibratingGetMinRx = 0x0002,
        CalibratingPolyfit = 0x0004,
        CalibrationSuccesful = 0x0008,

        ErrorNoMiCoilDetected = 0x0010,
        /// <summary>
        /// 0x00F0 includes bit 0x0010, so a bitwise check for a missing coil also matches this
        /// value.
        /// </summary>
        ErrorNoMiChipDetected = 0x00F0,

        CalibrationNotRun = 0xF000,
    }
}
