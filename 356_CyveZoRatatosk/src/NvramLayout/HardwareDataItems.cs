namespace CyveZo.Ratatosk.NvramLayout
{
	/// <summary>
	/// <c>HardwareInitDataItem</c> holds the hardware configuration the operating system starts from (named "HardwareInitData" or "ConfigurationData" in the layout).
	/// </summary>
	public class HardwareInitDataItem : InternalHardwareDataItem
	{
		public HardwareInitDataItem()
			: base(FixedName, Start, FixedSize, HardwareConfigurationAspect.Configuration)
		{
		}
	}

	/// <summary>
	/// <c>HardwareCalibrationDataItem</c> holds the hardware calibration written in production (named "HardwareCalibrationData" in the layout).
	/// </summary>
	public class HardwareCalibrationDataItem : InternalHardwareDataItem
	{
		public HardwareCalibrationDataItem()
			: base(FixedName, Start, FixedSize, HardwareConfigurationAspect.Calibration)
		{
		}

		public override bool IsCalibration => true;
	}
}
