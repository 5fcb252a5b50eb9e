/*
 * Contract for accessory handling: pairing new or BLE accessories within a search time or timeout,
 * stopping pairing, reading pairing tables per ear side, resetting, setting or disabling
 * accessories, and logging tables. Because it extends IDeviceHandler, IDeviceManager.Get can hand
 * out an implementation of it.
 */
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;

using System.Runtime.CompilerServices;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
public interface IDeviceAccessories : IDeviceHandler
{
	event AccessoryDiscoveredHandler AccessoryDiscovered;

	Task<IEnumerable<FuseAccessory>> PairAccessoriesAsync( IEnumerable<FuseAccessory> domainAccessories,
		int searchTime );

	void StopPairing();

	IEnumerable<FuseAccessory> GetAccessories();

	Task<IEnumerable<FuseAccessory>> ResetAccessories( IEnumerable<FuseAccessory> defaultAccessory );

	Task SetAccessories( IEnumerable<FuseAccessory> accessories );

	IEnumerable<FuseAccessory> ReadPairingTable( EarSide earSide );
	IEnumerable<FuseAccessory> GetAccessoryFromPairingTable();

	void SyncTempToPairingTableAfterFinalProgramming( EarSide side );
	Task<IEnumerable<FuseAccessory>> GetAccessoryFromFittingBlock( bool save = true );
	List<string> GetClearedAccessoriesList();
	List<FuseAccessoryType> GetClearedAccessories();
	List<FuseAccessory> FillOutBleAccessoriesSlot( IEnumerable<FuseAccessory> accessories );

	Task DisableAccessories( List<FuseAccessoryType> accessoriesToDisable, EarSide side );
	/// <summary>
	/// When caller is omitted, CallerMemberName fills it with the calling member's name; side
	/// defaults to both ears.
	/// </summary>
	void LogPairingTable( EarSide side = EarSide.Both, [ CallerMemberName ] string caller = "" );

	/// <summary>
	/// Unlike ReadPairingTable, this returns the library's Accessory type instead of FuseAccessory.
	/// </summary>
	IEnumerable<Accessory> ReadAccessoriesPairingTable( EarSide earSide );

	Task<IEnumerable<FuseAccessory>> PairNewBLEAccessories( IEnumerable<FuseAccessory> accessoryList,
		int timeOut );
	void LogRatatoskAccessoriesPairingTable( EarSide side = EarSide.Both, [ CallerMemberName ] string caller = "" );
}
