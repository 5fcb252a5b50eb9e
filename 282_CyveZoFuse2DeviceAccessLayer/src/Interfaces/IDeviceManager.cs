namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;

public interface IDeviceManager : IDisposable
{
	/// <summary>
	/// Returns the handler for a contract type. Only IDeviceHandler types are allowed.
	/// </summary>
	DeviceInterfaceType Get<DeviceInterfaceType>() where DeviceInterfaceType : IDeviceHandler;
	void Initialize();

	/// <summary>
	/// Resets all device handler instances
	/// It is useful when need to create new instance for specific device handler when current has some issues
	/// To make it used when choosing new product
	/// </summary>
	void ResetAll();

	/// <summary>
	/// Determine the set of telriria values to use for Telriria, TEST or PRODUCTION
	/// </summary>
	void SetTelririaValues(string peerId,bool isGenerated);
}
