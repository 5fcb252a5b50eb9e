using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;

/// <summary>
/// Connection, battery, signal and receiver events per ear side. Start and Stop control the
/// monitoring.
/// </summary>
public interface IDeviceMonitor : IDeviceHandler
{
	event EventHandler<EarSide> LostConnectionEvent;
	event EventHandler<EarSide> LowBatteryEvent;
	event EventHandler<SignalStrengthEventArgs> SignalStrengthChangedEvent;
	event EventHandler<BatteryLevelEventArgs> BatteryLevelChangedEvent;
	event EventHandler<EarSide> ReceiverStatusChangedEvent;

	// need this crazy one, because to get into TA stuff, we need to suspend monitor, but then switch it and resume it,
	// done this way means if we are doing something in TA, it puts it back the way we left it (suspend) 
	event EventHandler<bool> TAWrappedActionEvent;
	event EventHandler<bool> UIStatusChangedEvent;

	event EventHandler<RemoteChannelStatus> RemoteChannelStatusChangedEvent;

	event EventHandler<EarSide> HearingInstrumentInChargerEvent;
	event EventHandler<string> CommunicationDeviceAdded;
	event EventHandler<string> CommunicationDeviceRemoved;

	EarSide ConnectedSide { get; }
	EarSide LowBatterySide { get; }
	EarSide MonitorSide { get; }

	void Start();
	/// <summary>
	/// Stops both sides by default.
	/// </summary>
	void Stop( EarSide side = EarSide.Both );

	int GetSignalStrength( EarSide earSide );
	/// <summary>
	/// Takes a Side rather than an EarSide, unlike the other members here.
	/// </summary>
	BatteryLevelEventArgs GetMonitoredBatteryLevels( Side side );

	bool GetMonitoredBatteryStatus( EarSide earSide );

	Task RaiseConnectionLostEvent( EarSide lostConnectionSide );

	EarSide GetReceiverConnectionLostSide();

	void RaiseReceiverStatusChangedEvent( EarSide lostConnectionSide );
}
