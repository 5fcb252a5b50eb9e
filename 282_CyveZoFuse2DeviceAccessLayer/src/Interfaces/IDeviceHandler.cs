namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;

/// <summary>
/// Base for all device handler contracts. Initialize is meant to run once per session, when the
/// device manager first creates the handler.
/// </summary>
public interface IDeviceHandler
{
	/// <summary>
	/// Used to initialize device handler, it should be called only one at beginning of session. Device Manager will invoke it when first time to create a DeviceHandler instance.
	/// </summary>
	void Initialize();
}
