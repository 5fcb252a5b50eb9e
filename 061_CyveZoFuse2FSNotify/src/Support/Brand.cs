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
}
