/*
 * Turns an input level into a localized description. It picks a string ID for the level and
 * fetches the text from the string service given to the constructor, which rejects null.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using System;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    public class InputLevelToDescriptionMapping
	{
		public InputLevelToDescriptionMapping(IStringServiceManager stringService)
		{
			if (stringService == null)
			{
				throw new ArgumentNullException(nameof(stringService));
			}

			_StringService = stringService;
		}

		/// <summary>
		/// Each of the five known levels has its own ID. Any other value, such as an undefined
		/// level, falls back to the unknown-level string rather than throwing.
		/// </summary>
		public ObjectName GetDescription(InputLevels soundInputLevel)
		{
			if (soundInputLevel == InputLevels.DB65)
			{
				return _StringService.GetString(LocalStringIDs.Level65dB);
			}

			if (soundInputLevel == InputLevels.DB80)
			{
				return _StringService.GetString(LocalStringIDs.Level80dB);
			}

			if (soundInputLevel == InputLevels.DB50)
			{
				return _StringService.GetString(LocalStringIDs.Level50dB);
			}

			if (soundInputLevel == InputLevels.DB70)
			{
				return _StringService.GetString(LocalStringIDs.Level70dB);
			}

			if (soundInputLevel == InputLevels.DB90)
			{
				return _StringService.GetString(LocalStringIDs.Level90dB);
			}

			return _StringService.GetString(LocalStringIDs.LevelUnknown);
		}

		private readonly IStringServiceManager _StringService;
		/// <summary>
		/// These are the keys passed to the string service's GetString; their order here does not
		/// follow the level order.
		/// </summary>
		private static class LocalStringIDs
		{
			public const string Level50dB = "7752";
			public const string Level65dB = "7753";
			public const string Level80dB = "7754";
			public const string Level70dB = "7755";
			public const string Level90dB = "7756";
			public const string LevelUnknown = "7757";
		}
	}
}
