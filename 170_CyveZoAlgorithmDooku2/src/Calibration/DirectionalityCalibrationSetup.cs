/*
 * Plain data holder whose public calibration setup fields start as null or zero.
 */
using System;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    public class DirectionalityCalibrationSetup
    {
        public String FormFactor;
        public int SampleFrequency;
        public String DataPath;
        public String Setup;
        public int AngleStepsize;
        public int FFTSize;
    }
}
