namespace CyveZo.Nibelung.Communication.Base.HCI
{
	/// <summary>
	/// The high six bits of an HCI opcode; the opcode is (OGF &lt;&lt; 10) | OCF, so LeController
	/// 0x08 gives opcodes 0x2000 to 0x23FF.
	/// </summary>
	public enum OpcodeGroupField : byte
	{
		None                    = 0x00,
		LinkControl             = 0x01,
		LinkPolicy              = 0x02,
		HCIControlAndBaseband   = 0x03,
        InfoParameters			= 0x04, // Get information about the Bluetooth® device.
        StatusParameters		= 0x05, // Get information about the Bluetooth® device.
        TestCommands			= 0x06, // Configures the device into a test mode where it can be put into loop mode or other test.
        LeController			= 0x08, // Low Energy Commands
        /// <summary>
        /// The vendor groups sit at the top of the range. In the opcode only six bits are kept, so
        /// 0xFC and above need masking before the shift.
        /// </summary>
        Proprietary				= 0xFC,
        ProprietaryPic			= 0xFD,
        ProprietaryNrf			= 0xFE,
	}
}
