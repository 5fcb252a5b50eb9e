/*
 * Byte DFU status codes: request the next data, or all checks passed.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
	public enum DfuStatus : byte
	{
		RequestNextData = 0x01,
		AllCheckPassed = 0x0E
	}
}
