namespace Nibelung.CPD.Factory
{
	/// <summary>
	/// The result of checking an enumerated device.
	/// </summary>
	public enum ValidateDeviceResult
	{
		//     The device is valid
		IsValid,
		//     Device is not a BLE device (i.e. a non-BLE HI device)
		NonBleDevice,
		//     The firmware version is too old
		FirmwareTooOld,
		//     The firmware version expected by the CPD is not the same as the device.
		FirmwareMismatch
	}

}
