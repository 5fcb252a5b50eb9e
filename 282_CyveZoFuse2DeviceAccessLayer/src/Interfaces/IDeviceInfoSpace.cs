using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;

/// <summary>
/// Reads, writes and caches InfoSpace data per ear side. Most members default to both sides.
/// </summary>
public interface IDeviceInfoSpace : IDeviceHandler
{
	/// <summary>
	/// Set infospace back to default
	/// </summary>
	void Reset( EarSide side = XPlatform.Common.EarSide.Both );

	/// <summary>
	/// Returns the infospace data storage reference stored for given ear and generation
	/// </summary>
	IInfoSpaceDataStorage GetInfoSpaceDataStorage( EarSide side );


	/// <summary>
	/// Reads all InfoSpace data for given side
	/// </summary>
	void ReadInfoSpaceData( EarSide side = XPlatform.Common.EarSide.Both );

	/// <summary>
	/// Writes all InfoSpace data to devices
	/// </summary>
	void WriteInfoSpaceData( EarSide side = XPlatform.Common.EarSide.Both );

	/// <summary>
	/// Resets InfoSpace cache to last read InfoSpace data
	/// This is useful when InfoSpace data read from file is equal to default data intially stored into cache and not from device.
	/// </summary>
	void ResetToCachedInfoSpaceData( EarSide side = XPlatform.Common.EarSide.Both );

	/// <summary>
	/// Updates the infospace data stored in cache
	/// </summary>
	void UpdateInfoSpaceDataCache( EarSide side );

	/// <summary>
	/// Reports unsaved pin code changes only, not the rest of InfoSpace.
	/// </summary>
	bool IsPinCodeDataDirty();
}
