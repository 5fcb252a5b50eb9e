/*
 * Lists calibration protocol kinds, numbered implicitly 0, 1, 2; internal to assembly.
 */
namespace CyveZo.Algorithm.Dooku3.Calibration
{
    enum ProtocolType
    {
        IadCalibration = 0,
        FmmCalibration,
        Import
    }
    }
