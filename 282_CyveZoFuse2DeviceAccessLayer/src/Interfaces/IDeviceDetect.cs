/*
 * Contract for detecting devices per ear side and holding their IDeviceInformation:
 * DetectDevicesAsync starts detection, DeviceDetected carries an IDeviceInformation, and further
 * methods get, set, clear or remove the stored information per side, beep a device or stop
 * detection.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
public interface IDeviceDetect : IDeviceHandler
{
	event EventHandler<IDeviceInformation> DeviceDetected;
	event Action<object, DataReceivedEventArgs> DeviceDataReceived;

	IDeviceInformation RightDeviceInformation { get; }
	IDeviceInformation LeftDeviceInformation { get; }
	/// <summary>
	/// Every parameter is optional: both devices, the timeout and the retry count default to null,
	/// and both flags to false.
	/// </summary>
	Task<CommunicationStatusMessage> DetectDevicesAsync( IDeviceInformation rightDevice = null,
		IDeviceInformation leftDevice = null,
		int? detectTimeout = null,
		bool detectAllProducts = false,
		bool isExactDetect = false,
		int? multiDetectMaxRetryCount = null );
	Task StopDetectionAsync();
	Task BeepAsync( IDeviceInformation deviceInfo );
	bool SetDeviceInformation( EarSide side,
		IDeviceInformation deviceInformation );

	IDeviceInformation GetDeviceInformation( EarSide side );
	Task ClearDeviceInformation( EarSide side,
		bool clearDetectedDevices = false );
	EarSide GetDetectedSide();
	Task<bool> VerifyConnectingDevices();

	EarSide GetDetectedDeviceMajorVersionNotSupportedSide();
	DetectableReceiverData? GetDetectedReceiver( EarSide earSide );
	void RemoveDeviceInformation( EarSide side );

	void UpdatePricePointForFlexDevice(EarSide side, string deviceName);
	void AssicalroVoInfomation( EarSide side, IDeviceInformation deviceInfo );
}
