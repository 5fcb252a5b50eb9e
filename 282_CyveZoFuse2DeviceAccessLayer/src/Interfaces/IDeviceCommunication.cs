/*
 * Contract for choosing, checking and driving the communication device. Events report incoming
 * device data, a change of device type and the initializing and initialized stages, while methods
 * check availability and updates, give the type name and version, enter or leave test mode, send
 * data, and terminate the device or stop its activity.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
public interface IDeviceCommunication : IDeviceHandler
{
	event EventHandler<DataReceivedEventArgs> DeviceDataReceived;

	event EventHandler<CommunicationDeviceTypes> CommunicationDeviceChanged;

	event EventHandler CommunicationDeviceInitializing;

	event EventHandler CommunicationDeviceInitialized;

	bool HasAirlink2Initialized { get; }
	bool IsWebLink { get; }
	bool IsWireless { get; }
	string PeerId { get; set; }
	bool IsLaunchedFromEcc { get; set; }

	bool IsCommunicationDeviceOpen { get; }

	Task<CommunicationStatusMessage> VerifyDesiredCommunicationDeviceAsync();

	Task<bool> IsCommunicationDeviceAvailableAsync( CommunicationDeviceTypes communicationDevice );
	void Set( CommunicationDeviceTypes communicationDeviceType );

	string GetCommunicationDeviceTypeName( CommunicationDeviceTypes deviceType );

	/// <summary>
	/// Accepts a null id, yet returns a non-nullable enum, so it yields some type or throws even
	/// when no id is given.
	/// </summary>
	CommunicationDeviceTypes GetDeviceType( string? communicationDeviceId );

	Task<bool> EnterTestMode();

	void LeaveTestMode();

	string GetCommunicationDeviceVersion();

	FittingDongleType FittingDongleGetType();

	Task TerminateCommunicationDevice();

	Task SendDeviceData( string data );

	void SetDesiredCommunicationDevice( CommunicationDeviceTypes newDeviceType );

	Task<bool> IsCommunicationDeviceUpdateAvailable();

	Task StopCommunicationDeviceActivity();

	void UpdateCommunicationDeviceMonitor();
}
