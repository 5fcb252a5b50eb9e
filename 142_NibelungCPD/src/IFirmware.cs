/*
 * Decides whether an update file or byte content should be applied, and applies it while reporting
 * a percentage and a status code.
 */
namespace Nibelung.CPD
{
	public interface IFirmware
	{
		bool ShouldUpdateTo(string updFilename);

		bool ShouldUpdateTo(byte[] updManifest);

		void DoUpdate(string updFilename, UpdateProgressCallback updateCallback);

		void DoUpdate(byte[] updContent, UpdateProgressCallback updateCallback);
	}

	public delegate void UpdateProgressCallback(int percentage, int statusCode);
}
