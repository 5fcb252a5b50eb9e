/*
 * Flash write-protect settings. Each value is a code multiplied by 4, which shifts it up two bits.
 * Top-region codes run from 1 to 4, bottom-region codes from 9 to 0x0C, and zero means no lock.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
	public enum FlashWriteProtectSetting
	{
		NoLock = (0x1 << 2) * 0x00,
		TempTop16ThLocked = (0x1 << 2) * 0x01,
		TempTop8ThLocked = (0x1 << 2) * 0x02,
		TempTop4ThLocked = (0x1 << 2) * 0x03,
		TempTop2ThLocked = (0x1 << 2) * 0x04,
		TempBottom16ThLocked = (0x1 << 2) * 0x09,
		TempBottom8ThLocked = (0x1 << 2) * 0x0A,
		TempBottom4ThLocked = (0x1 << 2) * 0x0B,
		TempBottom2ThLocked = (0x1 << 2) * 0x0C,
		/// <summary>
		/// Permanent variants add 4 × 0x20 = 0x80 to the temporary value, so PermanentTop8ThLocked
		/// = 0x80 + 8 = 0x88.
		/// </summary>
		PermanentTop16ThLocked = ((0x1 << 2) * 0x20) + ((0x1 << 2) * 0x01),
		PermanentTop8ThLocked = ((0x1 << 2) * 0x20) + ((0x1 << 2) * 0x02),
		PermanentTop4ThLocked = ((0x1 << 2) * 0x20) + ((0x1 << 2) * 0x03),
		PermanentTop2ThLocked = ((0x1 << 2) * 0x20) + ((0x1 << 2) * 0x04),
		PermanentBottom16ThLocked = ((0x1 << 2) * 0x20) + ((0x1 << 2) * 0x09),
		PermanentBottom8ThLocked = ((0x1 << 2) * 0x20) + ((0x1 << 2) * 0x0A),
		PermanentBottom4ThLocked = ((0x1 << 2) * 0x20) + ((0x1 << 2) * 0x0B),
		PermanentBottom2ThLocked = ((0x1 << 2) * 0x20) + ((0x1 << 2) * 0x0C),
	}
}
