/*
 * Blackboard component whose attributes alone name its calibration switch and calibration
 * properties.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    [CalibrationSwitchPropertyName("DeviceCalibrationSetup")]
    [CalibrationPropertyName("Calibrations")]
   public class CalibrationSetup:BlackboardComponent
   {
   }
}
