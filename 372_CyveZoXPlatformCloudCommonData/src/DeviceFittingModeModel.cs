/*
 * Wraps a single DeviceFittingMode value so it can travel as an object.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
	public class DeviceFittingModeModel
	{
		public DeviceFittingMode DeviceFittingMode { get; set; }
	}
}
