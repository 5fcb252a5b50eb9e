using System;
using System.Diagnostics;
using System.IO;
using CyveZo.Fuse2.MessageService.Models;

namespace CyveZo.Fuse2.FSNotify.Support;

/// <summary>
/// A fitting program installed on this machine that messages are shown for: where its program
/// lies (its market preferences lie beside it, under Data\Market) and its folder under the
/// application data folders (its User.pref and Machine2.pref).
/// </summary>
public class Brand
{
	public string BrandPath { get; set; }

	public string CommonAppDataPath { get; set; }

	public int BrandId { get; set; }

	/// <summary>
	/// The brand's code as messages carry it ("SP", "RL", "HA", "NH", "AP").
	/// </summary>
	public string Label { get; set; }

	public string BrandName { get; set; }

	public bool IsInstalled => File.Exists(BrandPath);

	/// <summary>
	/// Web updates are looked for in the program's folder.
	/// </summary>
	public WebUpdateInfo WebUpdateInfo => new WebUpdateInfo { BrandPath = Path.GetDirectoryName(BrandPath) };

	/// <summary>
	/// As the fitting program decides it: an unset or empty AllowWebUpdates allows them, else
	/// only "1" (here its machine preference).
	/// </summary>
	public bool AreWebUpdatesAllowed
	{
		get
		{
			string allow = PreferenceReader.GetBrandPreferenceValue(this, "AllowWebUpdates", false, null)?.ToString();
			return string.IsNullOrEmpty(allow) || allow.Equals("1", StringComparison.InvariantCultureIgnoreCase);
		}
	}

	/// <summary>
	/// The installed program can open a remote fine-tuning session: its market turns remote fine
	/// tuning on.
	/// </summary>
	public bool CanLaunchSession() => IsInstalled && MarketPreference("RemoteFineTune");

	public bool IsWebUpdateEnabled() => MarketPreference("EnableWebUpdates");

	/// <summary>
	/// A message made with a version of the program no newer than the installed one.
	/// </summary>
	public bool IsValidVersion(string brandVersion)
	{
		if (!IsInstalled || !Version.TryParse(brandVersion, out var messageVersion))
			return false;
		return Version.TryParse(FileVersionInfo.GetVersionInfo(BrandPath).FileVersion, out var installed) && installed >= messageVersion;
	}

	/// <summary>
	/// The brand's name read again from its market preferences (BrandName), if it holds one.
	/// </summary>
	internal void UpdateLabel()
	{
		if (PreferenceReader.GetBrandMarketPreferenceValue(this, "BrandName", null) is string name && name.Length > 0)
			BrandName = name;
	}

	private bool MarketPreference(string preference) =>
		PreferenceReader.GetBrandMarketPreferenceValue(this, preference, null) is bool b && b;
}
