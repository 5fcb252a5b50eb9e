using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Fitting
{
	/// <summary>
	/// The identity values a reconfiguration writes to the instruments; a value left null is kept
	/// as the instrument has it.
	/// </summary>
	public class ReconfigurationValues
	{
		public int? BleIdentifier { get; set; }

		public PricePoint? PricePointInfo { get; set; }

		public DeviceConfiguration? DeviceConfiguration { get; set; }
	}
}
