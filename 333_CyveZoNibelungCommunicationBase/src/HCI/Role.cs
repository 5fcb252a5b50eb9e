/*
 * Byte code for a connection role: master is 0x00, slave 0x01.
 */
namespace CyveZo.Nibelung.Communication.Base.HCI {	
	public enum Role : byte
	{
		ConnectionMaster = 0x00,
		ConnectionSlave  = 0x01,
	}
}
