namespace CyveZo.Fuse.DeviceAccessLayer.Interfaces
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.DomainSupport.Interfaces;

	/// <summary>
	/// Entry point for device detection, connection, pairing and fitting-dongle control. Detection,
	/// connection and pairing report back through events instead of return values, so handlers must
	/// be attached before the matching operation starts. PairAccessories runs for the given
	/// SearchTime unless StopPairing ends it sooner, and PairingCompleted signals the end. A null
	/// device passed to the update checks, or a null earSide passed to ReadPairingTable, is allowed
	/// by the signatures.
	/// </summary>
	public interface IDeviceManager
	{
		/// <summary>
		/// Checks for platform update.
		/// </summary>
		/// <param name="device">The device information.</param>
		IProduct CheckForPlatformUpdate(DetectedDeviceInformation? device);

        /// <summary>
        /// Checks for data updates.
        /// </summary>
        /// <param name="device">The device information</param>
        /// <returns>The device update required.</returns>
        DeviceUpdateNeeded CheckForDataUpdates(DetectedDeviceInformation? device);

        /// <summary>
        /// Creates a hearing-instrument product from a product identifier.
        /// </summary>
        IRatatoskProduct CreateHI(string ProductID);
        /// <summary>
        /// Creates the hearing-instrument product for one ear side from a Guid identifier.
        /// DestroyHI releases it again by ear side.
        /// </summary>
        IRatatoskProduct CreateHI(EarSide Side, System.Guid cdiID);
        void DestroyHI(EarSide Side);

        /// <summary>
        /// Tells a hearing instrument to beep. Note the CommunicationStatusMessage-field currently isn't in use.
        /// </summary>
        /// <param name="deviceInfo">Device information for the device to beep.</param>
        CommunicationStatusMessage Beep(DetectedDeviceInformation deviceInfo);

        /// <summary>
        /// Associates the devices.
        /// </summary>
        /// <returns>A message indicating wether or not the operation was successful.</returns>
        CommunicationStatusMessage AssociateDevices(EarSide simulatedSide = default(EarSide));

        /// <summary>
        /// Occurs when a progress is made.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Occurs when we have finished the process.
        /// </summary>
        event FuseWorkerCompletedEventHandler DetectProcessCompleted;

        /// <summary>
        /// Occurs when a device has been detected.
        /// </summary>
        event DeviceDetectedHandler DeviceDetected;

        /// <summary>
        /// Occurs when the connect process has completed.
        /// </summary>
        event FuseWorkerCompletedEventHandler ConnectProcessCompleted;

        /// <summary>
        /// Occurs when an accessory has been discovered.
        /// </summary>
        event AccessoryDiscoveredHandler AccessoryDiscovered;

        /// <summary>
        /// Occurs when pairing of the accessories has completed.
        /// </summary>
        event PairingCompletedHandler PairingCompleted;

        /// <summary>
        /// Pairs the accessories with a device.
        /// </summary>
        /// <param name="SearchTime">The search time.</param>
        /// <returns>A message indicating wether or not the pairing was successful.</returns>
        CommunicationStatusMessage PairAccessories(int SearchTime);

        /// <summary>
        /// Stops the pairing.
        /// </summary>
        void StopPairing();

        /// <summary>
        /// Reads the pairing table.
        /// </summary>
        /// <param name="earSide">The ear side.</param>
        /// <returns>A list of accessories</returns>
        IEnumerable<FuseAccessory> ReadPairingTable(EarSide? earSide);

        /// <summary>
        /// Writes the given accessory list as the pairing table for a single ear side, as opposed
        /// to WritePairingTable, which takes no side.
        /// </summary>
        void WritePairingTableForFDICreation(EarSide side, IEnumerable<FuseAccessory> Accessories);

        /// <summary>
        /// Writes the pairing table.
        /// </summary>
        /// <param name="Accessories">A list of accessories.</param>
        void WritePairingTable(IEnumerable<FuseAccessory> Accessories);

		/// <summary>
		/// Verifies the communication device.
		/// </summary>
		bool VerifyCommunicationDevice();

		/// <summary>
		/// Checks if the communication device is available.
		/// </summary>
		/// <returns>Returns a boolean value indicating wether or not the device is available.</returns>
		bool IsCommunicationDeviceAvailable();

        /// <summary>
        /// Fitting-dongle controls. Test mode is entered and left with a matched pair of calls, and
        /// the LED status is set separately for each ear side.
        /// </summary>
        void FittingDongleConnect();

        void FittingDongleDisconnect();

        void FittingDongleEnterTestMode();

        void FittingDongleLeaveTestMode();

        void FittingDongleSetLedStatus(EarSide side, FittingDongleStatus status);

        string FittingDongleGetVersion();
    }
}
