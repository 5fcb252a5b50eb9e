/*
 * Contract for connecting and disconnecting ear sides, tracking the connected and lost-connection
 * sides, getting or setting authentication and fitting session tokens, booting, and saving and
 * restoring current items around DFU mode.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
public interface IDeviceConnect : IDeviceHandler
{
	EarSide ConnectedSide { get; }
	EarSide LostConnectionSide { get; }
	/// <summary>
	/// All three side arguments default to EarSide.None and options to null, so a call with no
	/// arguments names no side.
	/// </summary>
	Task<CommunicationStatusMessage> ConnectAsync( EarSide readSide = EarSide.None,
		EarSide reconnectingSide = EarSide.None,
		EarSide sameProductAsSessionSide = EarSide.None,
		FittingSessionOptions options = null );
	/// <summary>
	/// By default the devices are cleared and rebooted, but the reboot is not awaited.
	/// </summary>
	Task DisconnectAsync( EarSide side,
		bool clearDevices = true,
		bool rebootDevices = true,
		bool awaitReboot = false );

	Task LoseConnection( EarSide side = EarSide.Both, bool isUpdateLostConnectionside = true );

	string GetAuthenticationTokenXML( EarSide side, string? fileName = null );

	Task<FittingSessionToken> GetFittingSessionTokenAsync( EarSide side );

	Task<string> GetAuthenticationTokenAsync( EarSide side );
	void SetAuthenticationToken( EarSide side, string token );

	void ClearLostConnectionSide();

	EarSide GetConnectedDeviceInDFUModeSide();

	EarSide GetDevicesInDFUModeSide();

	Task Boot( EarSide side );

	bool IsConnected();

	bool IsConnected( EarSide side );

	void SaveCurrentItems( EarSide inDFUModeSide );

	void ClearDFUModeSide( EarSide inDFUModeSide );

	void RestoreCurrentItems();
}
