/*
 * Declares an empty blackboard component tagged with the calibration property name "Calibrations"
 * and the switch name "DeviceCalibrationSetup".
 */
using System.CodeDom.Compiler;

using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
	[CalibrationPropertyName("Calibrations")]
	[CalibrationSwitchPropertyName("DeviceCalibrationSetup")]
	public class CalibrationSetup: BlackboardComponent
	{
	}
}
