/*
 * Enumerations that name the trace categories and the media that trace output can be sent over.
 */
namespace DRANOZA.Charger.DeviceInterface.FirmwareEnums
{
	public enum TraceGroup : int
	{
		States,
		Events,
		MISC,
		I2C,
		USB,
		BLE,
		LED,
		FSM,
		CsvMonitor
	}

	public enum TraceMedium : int
	{
		None,
		Uart,
		UsbToSerial,
		UsbGnPoll = 8
	}
}
