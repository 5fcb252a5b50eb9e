/*
 * Holds the result of a fitting dongle version query; SetVersion and SetError each overwrite all
 * three properties together, so a stored version comes with the accessible flag on and an empty
 * message, while an error clears the version.
 */
namespace CyveZo.Fuse2.DeviceAccessLayer.Common
{
	public class FittingDongleVersionInfo
	{
		public void SetVersion(Version version)
		{
			Version = version;
			IsFittingDongleAccessible = true;
			ErrorMessage = string.Empty;
		}

		public void SetError(string errorMessage)
		{
			Version = null;
			IsFittingDongleAccessible = false;
			ErrorMessage = errorMessage;
		}

		public Version? Version
		{
			get;
			set;
		}

		public bool IsFittingDongleAccessible
		{
			get;
			set;
		}

		public string? ErrorMessage
		{
			get;
			set;
		}
	}
}
