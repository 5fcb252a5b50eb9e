/*
 * 16-bit codes for MiCalibration stages. Progress uses 0x00 and the single bits from 0x01 to 0x08,
 * errors use 0x0010 and 0x00F0, and CalibrationNotRun is 0xF000.
 */
using CyveZo.Ratatosk.Numeric;
using System;

namespace CyveZo.OperatingSystem.Dooku3.Controls {
    /// <summary>
    /// MiCalibration stage
    /// </summary>
    public enum MiCalibrationStage : ushort {

        CalibratingInit     = 0x00,
        CalibratingGetMinSetup = 0x01,
        CalibratingGetMinRx = 0x02,
        CalibratingPolyfit  = 0x04,
        CalibrationSuccesful = 0x08,

        ErrorNoMiCoilDetected = 0x0010,
        ErrorNoMiChipDetected = 0x00F0,
        CalibrationNotRun   = 0xF000
    }
}
