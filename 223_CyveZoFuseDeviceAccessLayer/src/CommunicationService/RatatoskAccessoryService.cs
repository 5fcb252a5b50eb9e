/*
 * Keeps a case-insensitive table of connected devices, filled by channel rescans and trimmed by
 * device-removal notifications, and drives firmware writes through FirmwareUpdateHelper. Update
 * picks one package to write. When several normal updates exist it queues the rest, and each
 * completion event writes the next queued package; once the queue is empty it resets state and
 * raises UpdateComplete. Arrival and removal notifications are ignored while a write is in
 * progress. Package lookups sort by descending version, and Repair packages satisfy any requested
 * type. Update, GetAvailableUpdateVersion, GetAllFirmwarePackages and GetDeviceVersion report
 * failures to ExceptionHandler and rethrow, while scans and serial-number reads report them and
 * carry on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Fuse.DeviceAccessLayer.CommunicationService
{
    public class RatatoskAccessoryService : IRatatoskAccessoryService
    {
        private const int CyveZoVendorId = 5872;
        /// <summary>
        /// Product ids that IsAccessory excludes, so removing these devices is not handled as an
        /// accessory removal.
        /// </summary>
        private const int SpeedLinkId = 1;
        private const int AirLinkId = 3;
        /// <summary>
        /// Only removal notifications with this device type count as accessory removals.
        /// </summary>
        private const string UsbType = "USB";
        private readonly ILogger _Logger;
        private readonly DeviceChangeNotificationHandler _Handler = new DeviceChangeNotificationHandler(CyveZoVendorId, -1);
        /// <summary>
        /// Keyed by the upper-cased device path, so one path written in different case maps to a
        /// single entry.
        /// </summary>
        private readonly Dictionary<string, CommunicationDeviceId> _ConnectedDevicesDictionary = new Dictionary<string, CommunicationDeviceId>();
        /// <summary>
        /// True from the start of a write until the final completion; device notifications are
        /// ignored meanwhile.
        /// </summary>
        private bool _IsUpdating;
        /// <summary>
        /// Normal update packages still to write after the current one, stored with the device and
        /// calibration flag to use for them. Null when nothing is queued.
        /// </summary>
        private List<FirmwareUpdatePackage> _UpgradePackages;
        private CommunicationDeviceId _CommunicationDeviceId;
        private bool _skipCalibration;

        public event EventHandler DeviceArrived;

        public event EventHandler<EventArgs<string>> DeviceRemoved;

        public event EventHandler<EventArgs<Exception>> UpdateComplete;

        public event EventHandler<EventArgs<int>> UpdateProgress;


        public RatatoskAccessoryService(ILogger logger)
        {
            if ( logger == null )
            {
                throw new ArgumentNullException("logger");
            }

            _Logger = logger;
            // Handlers are attached before the first scan, so ConnectedDevices is already filled
            // when the constructor returns. The FirmwareUpdateHelper handlers are attached through
            // the type rather than an instance, so they stay attached until Dispose.
            RegisterEvents();

            ScanForDevices();
        }

        void FirmwareUpdateHelper_UpdateCompletedHandler(object sender, UpdateCompletedEventArgs e)
        {
            // e is null when Update finds nothing to write and calls this handler directly.
            Exception error = e?.Error;

            if (error != null)
            {
                ExceptionHandler.HandleException(e.Error);
            }

            // An error does not stop the chain: the next queued package is still written, and only
            // the last step's error reaches UpdateComplete. Example: with 2.0 and 1.0 queued, the
            // first completion writes 2.0, the second writes 1.0, and the third raises
            // UpdateComplete.
            if ( _UpgradePackages != null && _UpgradePackages.Count > 0 )
            {
                var packageToWrite = _UpgradePackages.First();
                _UpgradePackages.Remove( packageToWrite );

                // Queued writes always pass false for the full-update flag.
                DoUpgrade( packageToWrite, _CommunicationDeviceId, false, _skipCalibration );
            }
            else
            {
                ResetUpdateState();
                EventLauncher.RaiseEvent(this, UpdateComplete, new EventArgs<Exception>(error));
            }
        }

        private void ResetUpdateState()
        {
            _IsUpdating = false;
            _UpgradePackages = null;
            _CommunicationDeviceId = null;
            // True is the resting value of the calibration flag.
            _skipCalibration = true;
        }

        void FirmwareUpdateHelper_UpdateOperationHandler(object sender, UpdateOperationEventArgs e)
        {
            if ( e == null )
            {
                return;
            }
            _Logger.LogData( $"FirmwareUpdateOperation: {e.WhatAmIDoing}" );
        }
        void FirmwareUpdateHelper_UpdateProgressHandler(object sender, UpdateProgressEventArgs e)
        {
            if ( e == null )
            {
                return;
            }
            EventLauncher.RaiseEvent(this, UpdateProgress, new EventArgs<int>(e.Percentage));
        }


        private void OnDeviceArrived( object sender, DeviceChangedEventArgs e )
        {
            // Arrivals are not filtered by IsAccessory. Every arrival outside a write triggers a
            // rescan, and a rescan only adds entries.
            if ( _IsUpdating )
            {
                return;
            }
            
            ScanForDevices();
            EventLauncher.RaiseEvent( this, DeviceArrived );
        }

        private void OnDeviceRemoved( object sender, DeviceChangedEventArgs e )
        {
            // Only USB removals outside the two excluded product ids are handled, and none of them
            // during a write.
            if ( !IsAccessory( e ) || _IsUpdating )
            {
                return;
            }

            try
            {
                // A failure here is reported but does not stop the table from being updated.
                FirmwareUpdateHelper.ClearAccessoryInfo();
            }
            catch( Exception exception )
            {
                ExceptionHandler.HandleException( exception );
            }

            // The matching entry is removed first, and the rescan that follows adds back any
            // device still present.
            RemoveDeviceFromConnectedDevices( e.Instance );
            ScanForDevices();
            EventLauncher.RaiseEvent( this, DeviceRemoved, new EventArgs<string>( e.Instance ) );
        }

        public ICollection<CommunicationDeviceId> ConnectedDevices
        {
            get
            {
                // Returns the dictionary's live value view, so later scans and removals show
                // through to callers holding it.
                return _ConnectedDevicesDictionary.Values;
            }
        }

        public void ActivateSingleDevice()
        {
            // Clearing first drops entries for devices that are gone, which a rescan alone would
            // keep.
            _ConnectedDevicesDictionary.Clear();
            ScanForDevices();
        }

        public void Update( CommunicationDeviceId device, bool fullUpdate,bool skipCalibration )
        {

            try
            {
                FirmwareUpdatePackage packageToWrite = null;
                // A normal update uses only FirmwareUpdate-type packages, ordered by descending
                // version, and writes the first one now.
                if ( !fullUpdate )
                {
                    var packages = GetAllUpgradePackages(device);
                    if ( packages != null && packages.Count > 0 )
                    {
                        if ( packages.Count > 1 && !fullUpdate ) //don't store them in case of repair so AccessoryUpdateController.GetUpdateState shows a repair is required if user stops a repair in progress 
                        {
                            // The list stored here is the same one the first package is removed
                            // from below, so it ends up holding only the remaining packages.
                            // Example: packages 3.0, 2.0 and 1.0 write 3.0 now and queue 2.0 and
                            // 1.0.
                            _UpgradePackages = packages;
                            _CommunicationDeviceId = device;
                            _skipCalibration = skipCalibration;
                        }
                        else
                        {
                            // With one package nothing is queued, so the completion after that
                            // write ends the update.
                            _UpgradePackages = null;
                            _CommunicationDeviceId = null;
                            _skipCalibration = true;
                        }

                        packageToWrite = packages.First();
                        packages.Remove(packageToWrite);
                    }
                }
                else
                {
                    // A full update writes only the newest Repair package and queues nothing.
                    packageToWrite = GetUpgradePackage( device, FirmwareUpdateType.Repair );
                }

                if ( packageToWrite != null)
                {
                    // Set before writing so device notifications during the write are ignored. A
                    // write that throws resets the state and passes the exception on.
                    _IsUpdating = true;
                    try
                    {
                        DoUpgrade( packageToWrite, device, fullUpdate, skipCalibration );
                    }
                    catch
                    {
                        ResetUpdateState();
                        throw;
                    }
               }
                else
                {
                    // With nothing to write, completion runs at once and raises UpdateComplete
                    // with a null error, unless queued packages remain.
                    FirmwareUpdateHelper_UpdateCompletedHandler(null, null);
                }
            }
            catch (Exception ex)
            {
                // Each failure is reported here and then rethrown to the caller.
                ExceptionHandler.HandleException( ex );
                throw;
            }
        }

        /// <summary>
        /// Returns the version of the first FirmwareUpdate or Repair package in descending version
        /// order, or null when there is none.
        /// </summary>
        public Version GetAvailableUpdateVersion( CommunicationDeviceId device )
        {
            FirmwareUpdatePackage packageToWrite = null;
            try
            {
                packageToWrite = GetAvailableUpdate(device);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }

            if (packageToWrite != null)
            {
                return packageToWrite.Version;
            }
            return null;
        }

        public IEnumerable<FirmwareUpdatePackage> GetAllFirmwarePackages( CommunicationDeviceId device )
        {
            IEnumerable<FirmwareUpdatePackage> firmwarePackages = null;
            try
            {
                // Null when the device has no packages, rather than an empty sequence.
                firmwarePackages = GetAllPackages(device);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
            return firmwarePackages;
        }

        public void AddUpdateLocation( string path )
        {
            FirmwareUpdateHelper.AddUpdateLocation( path );
        }

        public Version GetDeviceVersion( CommunicationDeviceId deviceID )
        {
            Version version = null;
            try
            {
                AccessoryDeviceVersion AccDeviceVersion = FirmwareUpdateHelper.GetAccessoryDeviceVersion(deviceID);

                // A missing result or one flagged as corrupted leaves the version null, which the
                // controller reads as a corrupted device.
                if (AccDeviceVersion != null && AccDeviceVersion.IsDeviceCorrupted == false)
                {
                    if (AccDeviceVersion.Version != null)
                    {
                        version = AccDeviceVersion.Version;
                    }
                    else
                    {
                        // When the first result has no version, the accessory info's version is
                        // used instead.
                        AccessoryInfo accessoryInfo = FirmwareUpdateHelper.GetAccessoryInfo(deviceID);
                        if (accessoryInfo != null)
                        {
                            version = accessoryInfo.Version;
                        }
                        else
                        {
                            // 0.0 marks a device with no version information; the controller's
                            // IsDeviceTooNew treats it as too new.
                            version = new Version(0, 0);
                        }
                    }
                }
                return version;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        public string GetDeviceSerialNumber( CommunicationDeviceId deviceID )
        {
            try
            {
                // A null info object throws here and, like any other failure, yields an empty
                // string.
                return FirmwareUpdateHelper.GetAccessoryInfo( deviceID ).SerialNumber;
            }
            catch( Exception exception )
            {
                ExceptionHandler.HandleException( exception );
                return string.Empty;
            }
        }

        public void Dispose()
        {
            // Also detaches from the helper's type-level events, so completion and progress
            // callbacks stop reaching this instance.
            UnRegisterEvents();
            _Handler.Dispose();
        }

        private void DoUpgrade( FirmwareUpdatePackage packageToWrite, CommunicationDeviceId communicationDeviceId, bool doFullUpdate, bool skipCalibration )
        {
            FirmwareUpdateHelper.Update(packageToWrite, communicationDeviceId, doFullUpdate, skipCalibration);
        }

        private void ScanForDevices()
        {
            try
            {
                // Rescans before reading AvailableDevices. A failure is reported and leaves the
                // table as it stood, which may be partly updated.
                Ratatosk.Channel.Rescan();

                if ( Ratatosk.Channel.AvailableDevices == null )
                {
                    return;
                }

                // Add connected devices
                foreach (var device in Ratatosk.Channel.AvailableDevices.Values)
                {
                    AddDeviceToConnectedDevices(device);
                }
            }
            catch ( Exception ex )
            {
                ExceptionHandler.HandleException( ex );
            }
        }

        private void AddDeviceToConnectedDevices( CommunicationDeviceId device )
        {
            // A device without a path has no key and is skipped.
            if ( device == null || device.DevicePath == null )
            {
                return;
            }

            string key = device.DevicePath.ToUpperInvariant();
            // An existing key keeps its first device, and later devices with the same path in any
            // case are ignored. Example: paths "a1" and "A1" both map to key "A1".
            if ( !_ConnectedDevicesDictionary.Keys.Contains( key ) )
            {
                _ConnectedDevicesDictionary.Add( key, device );
            }
        }

        private void RemoveDeviceFromConnectedDevices( string id )
        {
            if ( string.IsNullOrEmpty( id ) )
            {
                return;
            }

            // Matches keys that contain the upper-cased id rather than equal it, and removes only
            // the first match.
            var key = _ConnectedDevicesDictionary.Keys.Where( k => k.Contains( id.ToUpperInvariant() ) );
            if ( key.FirstOrDefault() != null )
            {
                _ConnectedDevicesDictionary.Remove( key.FirstOrDefault() );
            }
        }

        private FirmwareUpdatePackage GetAvailableUpdate( CommunicationDeviceId deviceID )
        {
            var package = GetUpgradePackage( deviceID, FirmwareUpdateType.FirmwareUpdate );
            if ( package != null )
            {
                return package;
            }
            return null;
        }

        private static IEnumerable<FirmwareUpdatePackage> GetAllPackages( CommunicationDeviceId deviceID )
        {
            IEnumerable<FirmwareUpdatePackage> packages =
                    FirmwareUpdateHelper.GetUpdateInformation(deviceID);

            // An empty result comes back as null, so callers check only for null.
            if (packages != null && packages.Count() > 0)
            {
                // Sorting is deferred, so each enumeration of the result sorts again.
                return packages.OrderByDescending(p => p.Version);
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list rather than null, and a new list on each call, which Update then
        /// shortens.
        /// </summary>
        public List<FirmwareUpdatePackage> GetAllUpgradePackages(CommunicationDeviceId DeviceId)
        {
            var packagesToReturn = new List<FirmwareUpdatePackage>();
            var allPackages = GetAllPackages(DeviceId);
            if (allPackages != null)
            {
                packagesToReturn = allPackages.Where(ap => ap.FirmwareUpdateType == FirmwareUpdateType.FirmwareUpdate).ToList();
            }
            return packagesToReturn;
        }

        public FirmwareUpdatePackage GetUpgradePackage(CommunicationDeviceId DeviceId, FirmwareUpdateType updateType)
        {
            FirmwareUpdatePackage upgradePackage = null;
            var allPackages = GetAllPackages(DeviceId);
            if (allPackages != null)
            {
                // Repair packages match any requested type, so the result is the highest-version
                // package that is either the requested type or Repair. Example: FirmwareUpdate 3.0
                // and Repair 2.0 give 3.0 for FirmwareUpdate and 2.0 for Repair. With Repair 2.0
                // alone, both requests give 2.0.
                upgradePackage = allPackages.FirstOrDefault(ap => ap.FirmwareUpdateType == updateType || ap.FirmwareUpdateType == FirmwareUpdateType.Repair);
            }
            return upgradePackage;
        }

        private void RegisterEvents()
        {
            _Handler.OnDeviceArrived += OnDeviceArrived;
            _Handler.OnDeviceRemoved += OnDeviceRemoved;
            FirmwareUpdateHelper.UpdateOperationHandler += FirmwareUpdateHelper_UpdateOperationHandler;
            FirmwareUpdateHelper.UpdateCompletedHandler += FirmwareUpdateHelper_UpdateCompletedHandler;
            FirmwareUpdateHelper.UpdateProgressHandler += FirmwareUpdateHelper_UpdateProgressHandler;
        }

        private void UnRegisterEvents()
        {
            _Handler.OnDeviceArrived -= OnDeviceArrived;
            _Handler.OnDeviceRemoved -= OnDeviceRemoved;
            FirmwareUpdateHelper.UpdateOperationHandler -= FirmwareUpdateHelper_UpdateOperationHandler;
            FirmwareUpdateHelper.UpdateCompletedHandler -= FirmwareUpdateHelper_UpdateCompletedHandler;
            FirmwareUpdateHelper.UpdateProgressHandler -= FirmwareUpdateHelper_UpdateProgressHandler;
        }

        /// <summary>
        /// Returns false for null args, for non-USB devices and for the two excluded product ids.
        /// </summary>
        private static bool IsAccessory( DeviceChangedEventArgs args )
        {
            if ( args == null )
            {
                return false;
            }
            if ( args.DeviceType != UsbType )
            {
                return false;
            }

            if ( args.Pid == SpeedLinkId || args.Pid == AirLinkId )
            {
                return false;
            }

            return true;

        }
    }
}
