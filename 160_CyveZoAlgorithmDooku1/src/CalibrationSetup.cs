/*
 * Empty BlackboardComponent, declared only by attributes naming DeviceCalibrationSetup and
 * Calibrations.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
	[CalibrationSwitchPropertyName("DeviceCalibrationSetup")]
	[CalibrationPropertyName("Calibrations")]
	public class CalibrationSetup : BlackboardComponent
	{
	}
}
