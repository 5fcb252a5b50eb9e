/*
 * Follows one connected accessory for firmware updating. It takes the accessory the finder
 * reports, reads that accessory's name, serial number and version, and turns package lookups into
 * an AccessoryUpdateState. Device arrival and removal events from the service refresh the active
 * accessory and are raised again from here, but both are ignored while IsUpdating is set. Update
 * hands the accessory's device to the service and sets IsUpdating, and the service's completion
 * event clears it. A completion without an error also sets BlockAllAction and detaches the
 * controller from completion and device events, while progress events are forwarded unchanged.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse.Support;
using System;

namespace CyveZo.Fuse.DeviceAccessLayer.CommunicationService
{
    public class AccessoryUpdateController : IAccessoryUpdateController
    {
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// The accessory currently worked on, or null when none is connected. While it is null the
        /// getters return empty or null values and Update does nothing.
        /// </summary>
        private UpdaterAccessory _ActiveAccessory = null;
        private readonly IRatatoskAccessoryService _RatatoskService = null;
        private readonly AccessoryFinder _AccessoryFinder = null;


        public event EventHandler DeviceArrived;
        public event EventHandler DeviceRemoved;
        public event EventHandler SuccessfulConnect;



        public event EventHandler<EventArgs<int>> UpdateProgress;
        public event EventHandler<EventArgs<Exception>> UpdateComplete;

        // Constructors

        public AccessoryUpdateController(ILogger logger) : this(new RatatoskAccessoryService(logger), null, null) { }

        public AccessoryUpdateController(IRatatoskAccessoryService ratatoskService, AccessoryFinder finder = null, UpdaterAccessory accessory = null)
        {
            _Validator.VerifyParamsNonNull( ratatoskService );

            _RatatoskService = ratatoskService;
            
            // After this line a finder is always present; when none is passed, one is built on the
            // same service.
            _AccessoryFinder = finder ?? new AccessoryFinder( ratatoskService );

            // Handlers are attached before the first scan, so device changes after construction
            // refresh the active accessory. SetActiveAccessory raises SuccessfulConnect here,
            // while no handler can yet be attached to that event.
            RegisterEvents();
            SetActiveAccessory();

            // An accessory passed in replaces whatever the scan found, including a null result.
            if ( accessory != null )
            {
                _ActiveAccessory = accessory;
            }
        }
        public bool IsUpdating { get; private set; }

        /// <summary>
        /// Set once an update completes without an error. From then on, device arrivals and
        /// removals are no longer followed.
        /// </summary>
        public bool BlockAllAction { get; private set; }

        public string AccessoryName
        {
            get
            {
                if ( _ActiveAccessory == null )
                {
                    return string.Empty;
                }
                return _ActiveAccessory.Name;
            }
        }

        public Version AccessoryVersion
        {
            get
            {
                if ( _ActiveAccessory == null )
                {
                    return null;
                }
                return _ActiveAccessory.Version;
            }
        }

        public string AccessorySerialNumber
        {
            get
            {
                if ( _ActiveAccessory == null )
                {
                    return string.Empty;
                }
                return _ActiveAccessory.SerialNumber;
            }
        }

        public Version AvailableVersion
        {
            get
            {
                if ( _ActiveAccessory == null )
                {
                    return null;
                }
                // Package lookup runs on every read. Because Repair packages also match this
                // lookup, the value can be a repair package's version.
                return _RatatoskService.GetAvailableUpdateVersion( _ActiveAccessory.CommunicationDevice );
            }
        }

        // Event Handling

        private void RatatoskService_UpdateComplete( object sender, EventArgs<Exception> e )
        {
            // Cleared first so device events are followed again, unless the success branch below
            // detaches them.
            IsUpdating = false;
            if ( e.Value == null )
            {
                // A null error means success. Detaching here leaves the active accessory and its
                // name fixed, whatever devices arrive or leave later.
                BlockAllAction = true;
                UnRegisterEvents();
            }
            EventLauncher.RaiseEvent( this, UpdateComplete, e );
        }
        private void RatatoskService_DeviceRemoved( object sender, EventArgs<string> e )
        {
            // Ignored during an update so the accessory being written is not cleared or swapped
            // mid-write.
            if ( IsUpdating )
            {
                return;
            }
            
            SetActiveAccessory();
            EventLauncher.RaiseEvent( this, DeviceRemoved );
        }

        private void RatatoskService_DeviceArrived( object sender, System.EventArgs e )
        {
            if ( IsUpdating )
            {
                return;
            }

            SetActiveAccessory();
            EventLauncher.RaiseEvent( this, DeviceArrived );
        }

        //-- Public Methods --

        /// <summary>
        /// Gets the number of device connected
        /// </summary>
        public int GetConnectedDeviceCount()
        {
            if ( _AccessoryFinder == null )
            {
                return 0;
            }
            return _AccessoryFinder.GetConnectedAccessoryCount();
        }


        public void Update( bool fullUpdate, bool skipCalibration = true )
        {
            // Returns without raising any event when nothing is connected.
            if ( _ActiveAccessory == null ||
                 _RatatoskService == null )
            {
                return;
            }
            
            // Set before the call so device events raised while the service writes are ignored.
            // RatatoskService_UpdateComplete clears it.
            IsUpdating = true;
            _RatatoskService.Update( _ActiveAccessory.CommunicationDevice, fullUpdate, skipCalibration );
        }

        public void AddUpdateFileLocation( string filePath )
        {
            if ( _RatatoskService == null )
            {
                return;
            }
            _RatatoskService.AddUpdateLocation( filePath );
        }

        public void Dispose()
        {
            if ( _RatatoskService == null )
            {
                return;
            }

            // Disposes the service even when it was passed into the constructor.
            _RatatoskService.Dispose();
        }

        public AccessoryUpdateState GetUpdateState()
        {
            // The checks run in priority order: a missing version counts as Corrupted, then
            // TooNew, then UpdateAvailable if any package exists. Otherwise the state stays UpToDate.
            var state = AccessoryUpdateState.UpToDate;
            if ( _ActiveAccessory != null && _RatatoskService != null )
            {
                if ( IsDeviceCorrupted() )
                {
                    state = AccessoryUpdateState.Corrupted;
                }
                else if ( IsDeviceTooNew() )
                {
                    state = AccessoryUpdateState.TooNew; 
                }
                else if ( _RatatoskService.GetUpgradePackage( _ActiveAccessory.CommunicationDevice, Ratatosk.Helpers.FirmwareUpdateType.FirmwareUpdate ) != null )
                {
                    state = AccessoryUpdateState.UpdateAvailable;
                }
            }
            else
            {
                state = AccessoryUpdateState.NothingConnected;
            }
            return state;
        }

        public bool DoesRepairpackageExist()
        {
            if ( _RatatoskService == null || _ActiveAccessory == null )
            {
                return false;
            }
            // Only Repair packages can match, since the lookup's filter accepts the requested type
            // or Repair.
            return _RatatoskService.GetUpgradePackage( _ActiveAccessory.CommunicationDevice, Ratatosk.Helpers.FirmwareUpdateType.Repair ) != null;
        }

        public bool IsDeviceCorrupted()
        {
            if ( _ActiveAccessory == null )
            {
                return false;
            }
            // A null version comes from BuildAccessory when reading the version threw, or when the
            // service reported the device as corrupted.
            return _ActiveAccessory.Version == null;
        }

        public bool IsDeviceTooNew()
        {
            if ( _ActiveAccessory == null || AvailableVersion == null )
            {
                return false;
            }

            // Version 0.0 is what the service returns when it finds no version information, and it
            // counts as too new. Example: a device at 2.1 against available 2.0 gives true, and
            // 2.0 against 2.0 gives false. The method returns false when no package is available.
            return _ActiveAccessory.Version == Version.Parse( "0.0" ) || _ActiveAccessory.Version > AvailableVersion;
        }

        private void SetActiveAccessory()
        {
            if ( _AccessoryFinder == null )
            {
                return;
            }
            
            // Takes the single accessory the finder reports; when there is none, the active
            // accessory is cleared.
            var device = _AccessoryFinder.GetConnectedAccessory();
            if ( device != null )
            {
                _ActiveAccessory = BuildAccessory( device );
                EventLauncher.RaiseEvent( this, SuccessfulConnect );
            }
            else
            {
                _ActiveAccessory = null;
            }
        }

        private UpdaterAccessory BuildAccessory( Ratatosk.CommunicationDeviceId device )
        {
            var accessory = new UpdaterAccessory
            {
                CommunicationDevice = device,
                Path = device.DevicePath, 
                Name = device.DeviceName
            };

            // Read failures are absorbed so an unreadable field never stops the accessory from
            // being built.
            try
            {
                accessory.SerialNumber = _RatatoskService.GetDeviceSerialNumber( device );
            }
            catch
            {
                accessory.SerialNumber = string.Empty;
            }

            try
            {
                accessory.Version = _RatatoskService.GetDeviceVersion( device );
            }
            catch
            {
                accessory.Version = null; // Device is corrupt.
            }

            return accessory;
        }

        private void RegisterEvents()
        {
            // Progress is passed on unchanged, with this controller as the sender.
            _RatatoskService.UpdateProgress += ( s, e ) => EventLauncher.RaiseEvent(this, UpdateProgress, e);
            _RatatoskService.UpdateComplete += RatatoskService_UpdateComplete;
            _RatatoskService.DeviceArrived += RatatoskService_DeviceArrived;
            _RatatoskService.DeviceRemoved += RatatoskService_DeviceRemoved;
        }

        private void UnRegisterEvents()
        {
            _RatatoskService.UpdateComplete -= RatatoskService_UpdateComplete;
            _RatatoskService.DeviceArrived -= RatatoskService_DeviceArrived;
            _RatatoskService.DeviceRemoved -= RatatoskService_DeviceRemoved;
        }
    }
}
