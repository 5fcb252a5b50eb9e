/*
 * Distinguishes which buffer type, synchronous or ACL, overflowed.
 */
namespace CyveZo.Nibelung.Communication.Base.HCI {
	public enum LinkType
	{
		SynchronousBufferOverflow = 0x00,
		ACLBufferOverflow = 0x01,
	}
}
