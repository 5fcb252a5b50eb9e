/*
 * Decides which ears need a data, device or platform update from detected device versions,
 * do-not-boot flags and replacing product ids, and runs the backup and restore halves of a device
 * update. BackUpDevice reads the instrument on one side, copies its settings into a new instrument
 * built from the update driver, and saves that as an FDI file. RestoreDevice then writes that file
 * to the device, so it must follow a successful backup. Converted DFS data is kept per side in
 * static fields that GetUpdatedRawDFSData reads and ResetUpdatedRawDFSData clears. Removal of the
 * USB programming interface only sets a refresh flag or refreshes the communication devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    public partial class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// 
        /// Remove device change event handlers.
        /// </summary>
        public void RemoveDeviceChangeEventHanlders()
        {
            // Unsubscribes before disposing, so the disposed handler no longer calls back into
            // this manager. Setting the field to null makes repeated calls do nothing, and
            // RegisterDeviceChangeEvents does nothing until a new handler is assigned.
            if (_Handler != null)
            {
                _Handler.OnDeviceRemoved -= this.OnDeviceRemoved;
                _Handler.Dispose();
                _Handler = null;
            }
        }
        /// <summary>
        /// Register device change add and remove event handlers.
        /// </summary>
        private void RegisterDeviceChangeEvents()
        {
            // Despite the summary, only removal is subscribed here. If _Handler has not been
            // assigned yet, nothing is registered, so the handler must exist before this call.
            // Calling it twice would subscribe OnDeviceRemoved twice.
            if (_Handler != null)
            {
                _Handler.OnDeviceRemoved += this.OnDeviceRemoved;
            }
        }

        /// <summary>
        /// This method is the event handler for device removed event .
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceRemoved(object sender, DeviceChangedEventArgs e)
        {
            // Events without an instance, and events of another device type, are ignored. Only USB
            // removals with PID 1 or 3 are acted on.
            if (e != null && e.Instance != null)
            {
                if (e.DeviceType == DeviceManager.UsbType)
                {
                    // Check PID is for SpeedLink (1) or FittingDongle (3)
                    if (e.Pid == 1 || e.Pid == 3)
                    {
                        // When a communication device is in use and no refresh is pending yet,
                        // only the flag is set, so the refresh can happen later. An unrelated
                        // interface being unplugged (PID 3 while SpeedLink:0 is in use) leaves the
                        // flag untouched.
                        if ((_CommunicationDevice != null) && !_IsCommunicationRefreshNeeded)
                        {
                            // Check that the device that gets detached is the same same SL/FD that are being used for tuning at present
                            if ((_CommunicationDevice.CommunicationDeviceId.Name == "SpeedLink:0" && e.Pid == 1) ||
                                (_CommunicationDevice.CommunicationDeviceId.Name == "FittingDongle:0" && e.Pid == 3))
                            {
                                _IsCommunicationRefreshNeeded = true;
                            }
                        }
                        else if ((_RightHearingInstrument == null) && (_LeftHearingInstrument == null))
                        {
                            // This branch runs when no communication device is selected or a
                            // refresh is already pending. If neither side has an instrument, the
                            // device list is refreshed at once.
                            RefreshCommunicationDevices(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This Method Clients progress changed handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HearingInstrument_FinalProgrammingProgressHandler(object sender,
     BinauralHearingInstrumentFinalProgrammingProgressEventArgs e)
        {
            // Turns binaural final-programming progress into a percentage for ProgressChanged
            // subscribers. Nothing is computed when there are none.
            var progChange = ProgressChanged;
            if (progChange != null)
            {
                // The event args are cast to the single-instrument type to read the operation
                // counts, and the divisor is TotalNumberOfOperations - 1. With 5 operations,
                // operation number 2 gives 100 * 2 / 4 = 50 and number 4 gives 100. The double is
                // truncated by the int cast.
                ProgressChangedEventArgs args
                    = new ProgressChangedEventArgs((int)(
                        100.0 * ((double)(((HearingInstrumentFinalProgrammingProgressEventArgs)e).CurrentOperationNumber)
                        / (double)(((HearingInstrumentFinalProgrammingProgressEventArgs)e).TotalNumberOfOperations - 1))), null);

                ProgressChanged(this, args);
            }

        }

        #region Override IDeviceManager

        /// <summary>
        /// Get Updated RawDFSData from Old RAW Data
        /// </summary>
        /// <param name="side">Ear side</param>
        /// <returns></returns>
        internal static string GetUpdatedRawDFSData(EarSide side)
        {
            // Returns the DFS raw data that BackUpDevice stored for one ear. NO_EARS and BOTH_EARS
            // give an empty string, because the value is kept per side.
            string _rawData = string.Empty;

            switch (side)
            {
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    //Do nothing
                    break;
                default:
                    // Any side reaching this branch other than RIGHT_EAR reads the left value.
                    _rawData = (side == EarSide.RIGHT_EAR) ? _RAWDfsDataRightUpdated : _RAWDfsDataLeftUpdated;
                    break;
            }
            return _rawData;
        }

        /// <summary>
        /// Reset UpdatedRawDFSData to String Empty
        /// </summary>
        internal static void ResetUpdatedRawDFSData(EarSide side)
        {
            // BOTH_EARS clears both stored values, a single side clears only its own, and NO_EARS
            // clears nothing.
            if(side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
                _RAWDfsDataRightUpdated = string.Empty;
            if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
                _RAWDfsDataLeftUpdated = string.Empty;
        }

        /// <summary>
        /// Compares the detected device version with the driver version of the product found for
        /// it. Returns None for a null or unnamed device, for equal versions, or when major and
        /// minor match. Returns DeviceDowngrade when the device is newer in major (or equal major,
        /// newer minor) and when no product is found. Lower major gives NotSupported; equal major
        /// with lower minor gives DeviceUpgrade. Against driver 3.4: device 3.2 gives
        /// DeviceUpgrade, 4.0 gives DeviceDowngrade, 2.9 gives NotSupported.
        /// </summary>
        public DeviceUpdateNeeded CheckForDataUpdates(DetectedDeviceInformation? device)
        {
            // this logic checks for DATA updates only. Dat updated version will always be equal to data version.
            DeviceUpdateNeeded retVal = DeviceUpdateNeeded.None;
            if (device != null)
            {
                if (!device.Value.DeviceName.IsEmpty())
                {
                    // Check if device is supported by Data or not.
                    Product productDataSupported = Product.GetProductByDeviceName(device.Value, true);
                    if (productDataSupported != null)
                    {
                        // check if version of device is different from the version supported by fitting software.
                        if (device.Value.DeviceName.Version != productDataSupported.Driver.Version)
                        {
                            // If Major and Minor versions are equal it means only dat changed and doesn't require device update.
                            if (device.Value.DeviceName.Version.Major == productDataSupported.Driver.Version.Major &&
                                device.Value.DeviceName.Version.Minor == productDataSupported.Driver.Version.Minor)
                            {
                                retVal = DeviceUpdateNeeded.None;
                            }
                            // Downgrade the product version Accepting major version to be higher or equal.
                            else if (device.Value.DeviceName.Version.Major > productDataSupported.Driver.Version.Major ||
                                (device.Value.DeviceName.Version.Major == productDataSupported.Driver.Version.Major &&
                                device.Value.DeviceName.Version.Minor > productDataSupported.Driver.Version.Minor))
                            {
                                retVal = DeviceUpdateNeeded.DeviceDowngrade;
                            }
                            // Do Not Support Instrument
                            else if (device.Value.DeviceName.Version.Major < productDataSupported.Driver.Version.Major)
                            {
                                retVal = DeviceUpdateNeeded.NotSupported;
                            }
                            //Upgrade Device
                            else if (device.Value.DeviceName.Version.Minor < productDataSupported.Driver.Version.Minor)
                            {
                                retVal = DeviceUpdateNeeded.DeviceUpgrade;
                            }
                        }
                    }
                    // product Not Supported for device update.
                    else
                    {
                        // A device with no matching product is reported as a downgrade, not as
                        // NotSupported.
                        retVal = DeviceUpdateNeeded.DeviceDowngrade;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// First adds each side whose detected device has the DeviceUpdate do-not-boot bit, and
        /// only these bits set the ref flag to true. Then each side for which CheckForDeviceUpdate
        /// returns a product is merged in with GetCombinedSide. So a side can be reported while
        /// deviceUpdateRequired stays false, when only a replacing product was found for it.
        /// </summary>
        public EarSide DevicesNeedsDeviceUpdate(ref bool deviceUpdateRequired)
        {
            deviceUpdateRequired = false;
            EarSide sidedevice = EarSide.NO_EARS;

            if (RightFullDetectedDevice != null)
            {
                // The test needs every bit of DeviceUpdate present in DoNotBootFlag; other flags
                // set alongside it do not matter.
                if ((RightFullDetectedDevice.Value.DoNotBootFlag & FuseDoNotBootFlag.DeviceUpdate) == FuseDoNotBootFlag.DeviceUpdate)
                {
                    deviceUpdateRequired = true;
                    sidedevice = sidedevice.GetCombinedSide(EarSide.RIGHT_EAR);
                }
            }
            if (LeftFullDetectedDevice != null)
            {
                if ((LeftFullDetectedDevice.Value.DoNotBootFlag & FuseDoNotBootFlag.DeviceUpdate) == FuseDoNotBootFlag.DeviceUpdate)
                {
                    deviceUpdateRequired = true;
                    sidedevice = sidedevice.GetCombinedSide(EarSide.LEFT_EAR);
                }
            }
            // CheckForDeviceUpdate returns null for a null device, so a missing right device adds
            // nothing here.
            if (sidedevice != EarSide.BOTH_EARS || sidedevice != EarSide.RIGHT_EAR)
            {
                if (CheckForDeviceUpdate(RightFullDetectedDevice) is Product)
                {
                    sidedevice = sidedevice.GetCombinedSide(EarSide.RIGHT_EAR);
                }
            }
            if (sidedevice != EarSide.BOTH_EARS || sidedevice != EarSide.LEFT_EAR)
            {
                if (CheckForDeviceUpdate(LeftFullDetectedDevice) is Product)
                {
                    sidedevice = sidedevice.GetCombinedSide(EarSide.LEFT_EAR);
                }
            }
            return sidedevice;
        }

        /// <summary>
        /// Starts from the sides whose detected device has the DeviceUpdate do-not-boot bit. For
        /// each side where CheckForPlatformUpdate returns a product, that side is passed to
        /// GetFilteredSide rather than merged with GetCombinedSide. Unlike
        /// DevicesNeedsDeviceUpdate, it reports no separate flag.
        /// </summary>
        public EarSide DevicesNeedsFactoryUpdate()
        {
            EarSide deviceside = EarSide.NO_EARS;
            if (RightFullDetectedDevice != null)
            {
                if ((RightFullDetectedDevice.Value.DoNotBootFlag & FuseDoNotBootFlag.DeviceUpdate) == FuseDoNotBootFlag.DeviceUpdate)
                {
                    deviceside = deviceside.GetCombinedSide(EarSide.RIGHT_EAR);

                }
            }
            if (LeftFullDetectedDevice != null)
            {
                if ((LeftFullDetectedDevice.Value.DoNotBootFlag & FuseDoNotBootFlag.DeviceUpdate) == FuseDoNotBootFlag.DeviceUpdate)
                {
                    deviceside = deviceside.GetCombinedSide(EarSide.LEFT_EAR);
                }
            }
            if (deviceside != EarSide.BOTH_EARS || deviceside != EarSide.RIGHT_EAR)
            {
                if (CheckForPlatformUpdate(RightFullDetectedDevice) is Product)
                {
                    deviceside = deviceside.GetFilteredSide(EarSide.RIGHT_EAR);
                }
            }
            if (deviceside != EarSide.BOTH_EARS || deviceside != EarSide.LEFT_EAR)
            {
                if (CheckForPlatformUpdate(LeftFullDetectedDevice) is Product)
                {
                    deviceside = deviceside.GetFilteredSide(EarSide.LEFT_EAR);
                }
            }

            return deviceside;
        }

        /// <summary>
        /// Uses the same product lookup as CheckForDataUpdates and returns that product's platform
        /// upgrade. Returns null for a null or unnamed device or when no product is found, which is
        /// why the shown callers test the result with "is Product".
        /// </summary>
        public IProduct CheckForPlatformUpdate(DetectedDeviceInformation? device)
        {
            if (device != null)
            {
                if (!device.Value.DeviceName.IsEmpty())
                {
                    //Get Device to be used to create CreateRatatoskProduct
                    Product productPlatformSupported = Product.GetProductByDeviceName(device.Value, true);
                    if (productPlatformSupported != null)
                    {
                        return productPlatformSupported.GetPlatformUpgrade();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only a device whose name Product.GetReplacingProductId maps to a different id is
        /// considered. The upgrade product found for the device then supplies the returned platform
        /// upgrade. A null or unnamed device, an unchanged id, or no upgrade product all give null.
        /// </summary>
        public IProduct CheckForDeviceUpdate(DetectedDeviceInformation? device)
        {
            // If give device name is in upgrade Device Xml then Device needs update.
            if (device != null)
            {
                if (!device.Value.DeviceName.IsEmpty())
                {
                    string productName = device.Value.DeviceName.Name;
                    string newProductName = Product.GetReplacingProductId(productName);
                    if (productName != newProductName)
                    {
                        //Get Device to be used to create CreateRatatoskProduct
                        Product productDeviceUpgrade = Product.GetUpgradeProductByDeviceName(device.Value);
                        if (productDeviceUpgrade != null)
                        {
                            return productDeviceUpgrade.GetPlatformUpgrade();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the instrument on one side, builds a new instrument from the update driver
        /// carrying its settings, and saves it as the FDI file that RestoreDevice writes later.
        /// Missing channel, failed connection, low battery and a bad boot state end it early with
        /// their own status. Any exception becomes NoDeviceAttached. Both instrument references are
        /// cleared in finally, so the rebuilt instrument survives only in the FDI file.
        /// </summary>
        public CommunicationStatusMessage BackUpDevice(EarSide side, DeviceUpdateDataBySide deviceUpdateData)
        {
            // Any side other than LEFT_EAR uses the right-ear progress text. The text stays in a
            // field so that every UpdateProgress call during this backup shows it.
            _CurrentDeviceUpdateMessage = side == EarSide.LEFT_EAR ? GetString("5947").StringValue : GetString("5930").StringValue;
            CommunicationStatusMessage msg = CommunicationStatusMessage.Success;
            // Step 1: Call Associate(HI, null) on the HI object in memory to associate it with the right ear. 
            //Step 2: Call Connect(Communication device Object) on the HI object to instantiate the connection objects 

            HearingInstrument _HearingInstrument = null;
            // taskCount is raised before each progress call against a fixed denominator of 15
            // steps.
            double taskCount = 0;
            double totalTasks = 15;
            bool isFreshInstrument = true;
            bool isProductIdentificationItemRead = false;
            Dictionary<string, Curve[]> cachedAudiogramItems = new Dictionary<string, Curve[]>();
            try
            {
                // An existing FDI file means the image was already built. The full program read
                // and rebuild below is then skipped, and only connection, checks, fresh-instrument
                // detection and accessory backup run.
                if (File.Exists(deviceUpdateData.FDIFileName))
                    isProductIdentificationItemRead = true;

                UpdateProgress(taskCount += 1, totalTasks);
                UpdateProgress(taskCount += 1, totalTasks);

                // The channel is created for the requested side on the current communication
                // device, and every later read goes through it.
                Channel channel = RatatoskProduct.CreateChannel(_CommunicationDevice, side);
                if (channel == null)
                {
                    msg = CommunicationStatusMessage.ChannelNotCreated;
                    return msg;
                }

                if (msg == CommunicationStatusMessage.Success)
                {
                    IProductIdentifier rightPeerNode = null;
                    IProductIdentifier leftPeerNode = null;
                    IEnumerable<CyveZo.Ratatosk.Product.Accessory> accessoryCollection = null;

                    // A peer node is passed to ConnectChannels only when discovery found a node
                    // with the detected device's serial number. It fills the slot for the
                    // requested side and the other slot stays null.
                    if (_NodesDiscovered != null && _NodesDiscovered.Count() > 0 &&
                        _NodesDiscovered.FirstOrDefault(i => i.SerialNumber == deviceUpdateData.DeviceDetected.Value.SerialNumber) != null)
                    {
                        if (side == EarSide.RIGHT_EAR)
                        {
                            rightPeerNode = _NodesDiscovered.FirstOrDefault(i => i.SerialNumber == deviceUpdateData.DeviceDetected.Value.SerialNumber);
                        }
                        else
                        {
                            leftPeerNode = _NodesDiscovered.FirstOrDefault(i => i.SerialNumber == deviceUpdateData.DeviceDetected.Value.SerialNumber);
                        }
                    }
                    UpdateProgress(taskCount += 1, totalTasks);
                    //Create a new HI Instance
                    _HearingInstrument = HearingInstrument.CreateHearingInstrument(deviceUpdateData.SrcInstrumentDriver);
                    UpdateProgress(taskCount += 1, totalTasks);
                    // connect channels and  Call Associate(HI, null) on the HI object in memory to associate it with the right ear.
                    ConnectChannels(_CommunicationDevice, rightPeerNode, leftPeerNode);
                    UpdateProgress(taskCount += 1, totalTasks);

                    if (side == EarSide.RIGHT_EAR)
                    {
                        HearingInstrument.Associate(_CommunicationDevice, _HearingInstrument, null);
                    }
                    else
                    {
                        HearingInstrument.Associate(_CommunicationDevice, null, _HearingInstrument);
                    }
                    //Connect Channels.
                    UpdateProgress(taskCount += 1, totalTasks);
                    _HearingInstrument.Connect(channel);

                    // A failed connection returns before anything is read from the device.
                    if (!_HearingInstrument.IsConnected)
                    {
                        return CommunicationStatusMessage.DeviceNotConnected;
                    }
                    //Check For the LowBat Condition.
                    msg = CheckLowBat(channel, _HearingInstrument);
                    // Any status from CheckLowBat other than Success is returned unchanged, before
                    // any read.
                    if (msg != CommunicationStatusMessage.Success)
                        return msg;

                    // The side must report BootOk. Otherwise the device is not read and the backup
                    // ends with DeviceInBadStateCantRead.
                    if (DetectDoNotBootFlag(side) != FuseDoNotBootFlag.BootOk)
                    {
                        return CommunicationStatusMessage.DeviceInBadStateCantRead; ;
                    }

                    // ProductIdentificationItem.DateModified is DateTimeOffset.MinValue for fresh instrument this is used to distinguish fresh instrument.
                    _HearingInstrument.StorageLayout.ProductIdentificationItem.Read(channel);
                    if (_HearingInstrument.StorageLayout.ProductIdentificationItem.DateModified == DateTimeOffset.MinValue)
                        isFreshInstrument = true;
                    else
                        isFreshInstrument = false;
                    // Kept on deviceUpdateData because RestoreDevice uses it to decide whether
                    // PersistentDataSpace is excluded from the write.
                    deviceUpdateData.IsFreshInstrument = isFreshInstrument;                    

                    UpdateProgress(taskCount += 1, totalTasks);
                    // The full instrument read follows the identification item and supplies the
                    // values that the program reads and property copies below work from.
                    _HearingInstrument.Read(channel);

                    // Pairing is backed up only for a used instrument and only when asked for. The
                    // converted list is written to the new instrument further down.
                    if (!isFreshInstrument && deviceUpdateData.NeedsAccessoryBackUp)
                    {
                        accessoryCollection = _HearingInstrument.ReadPairingTable(channel, true);
                        // A null pairing table leaves any existing Accessories value on
                        // deviceUpdateData unchanged.
                        if(accessoryCollection != null)
                            deviceUpdateData.Accessories = ConvertToDomainAccessoryList(accessoryCollection);
                    }

                    if (!isProductIdentificationItemRead)
                    {
                        //Read the full instrument.
                        //Read all the properties in all programs in given instrument from the device.
                        foreach (var item in _HearingInstrument.Programs)
                        {
                            item.ReadProgram(channel);
                            //Read this Data as Needed when Reading Program
                            try
                            {
                                // A BlackboardException from the data-logging reload is ignored,
                                // so one program failing it does not stop the backup.
                                _HearingInstrument.Commands["DataLogging.ReloadData"].Execute(channel);
                            }
                            catch (BlackboardException)
                            {

                            }

                        }

                        UpdateProgress(taskCount += 1, totalTasks);

                        // Without a FittingSoftwareInfoSpace layout item, the audiograms live in
                        // FittingSoftwareData properties. The four curve sets are cached by
                        // property name to be packed into the new info space, and the
                        // identification item's modification date becomes the first fitting date.
                        if (!_HearingInstrument.StorageLayout.LayoutItems.ContainsKey("FittingSoftwareInfoSpace"))
                        {
                            if (cachedAudiogramItems != null)
                            {
                                //In case the HI has persistent audiogram data in an old format we take this into account and save the data
                                cachedAudiogramItems.Add("FittingSoftwareData.AudiogramThr", (Curve[])_HearingInstrument.HearingInstrumentProperties["FittingSoftwareData.AudiogramThr"].Value);
                                cachedAudiogramItems.Add("FittingSoftwareData.AudiogramBCL", (Curve[])_HearingInstrument.HearingInstrumentProperties["FittingSoftwareData.AudiogramBCL"].Value);
                                cachedAudiogramItems.Add("FittingSoftwareData.AudiogramLDL", (Curve[])_HearingInstrument.HearingInstrumentProperties["FittingSoftwareData.AudiogramLDL"].Value);
                                cachedAudiogramItems.Add("FittingSoftwareData.AudiogramMCL", (Curve[])_HearingInstrument.HearingInstrumentProperties["FittingSoftwareData.AudiogramMCL"].Value);

                                deviceUpdateData.FirstFittingDate = _HearingInstrument.StorageLayout.ProductIdentificationItem.DateModified.Date;
                            }
                        }

                        //Read from the "DfsInitialization.GetInitializationData" value from a temporary program since the returned 
                        //values from the tuning software don't fit the original PersistentDataSpace
                        string rawData = string.Empty;
                        UpdateProgress(taskCount += 1, totalTasks);
                        // For a used instrument, DFS data is fetched through a temporary
                        // sound-processing program that is removed straight away. Otherwise the
                        // copy loop over _HearingInstrument.Programs below would also recreate
                        // that temporary program. A fresh instrument leaves rawData empty.
                        if (!isFreshInstrument)
                        {
                            HearingInstrumentProgram _HearingInstrumentProgramTemp =
                                _HearingInstrument.Programs.CreateProgram(ProgramType.SoundProcessing);
                            if (_HearingInstrumentProgramTemp != null)
                            {
                                // get dfs from tempoary prog
                                rawData = _HearingInstrumentProgramTemp.Commands["DfsInitialization.GetInitializationData"].Execute(channel, null).ToString();

                                // remove temp
                                _HearingInstrument.Programs.RemoveProgram(_HearingInstrumentProgramTemp);
                            }
                        }

                        // Build the full storage image with all information and write it to the device.
                        UpdateProgress(taskCount += 1, totalTasks);

                        // The target instrument is held in a field, which is why the catch and
                        // finally blocks below clear it.
                        _DeviceUpdateHICurrent = HearingInstrument.CreateHearingInstrument(deviceUpdateData.UpdateInstrumentDriver);
                        UpdateProgress(taskCount += 1, totalTasks);

                        // restore device calibration to new instrument - 5880 - the new device needs the calibration data to boot
                        _DeviceUpdateHICurrent.HearingInstrumentProperties[_DeviceCalibrationSetupString].Value = _HearingInstrument.HearingInstrumentProperties[_DeviceCalibrationSetupString].Value;

                        // restoring eq , loudness - 5880
                        if (!isFreshInstrument)
                        {
                            // Only non-empty DFS data from the old instrument is applied, again
                            // through a temporary program that is removed afterwards.
                            if (!string.IsNullOrEmpty(rawData))
                            {
                                HearingInstrumentProgram _HearingInstrumentProgramTemp =
                                _DeviceUpdateHICurrent.Programs.CreateProgram(ProgramType.SoundProcessing);
                                // Data shorter than 1266 characters is first passed through
                                // RatatoskUtilities.ConvertToCurrentDFSRawData. The resulting
                                // string is both set on the new instrument and stored per side for
                                // GetUpdatedRawDFSData, with any side other than RIGHT_EAR going
                                // to the left field.
                                if (_HearingInstrumentProgramTemp != null)
                                {
                                    // If you have ols raw data convert it
                                    if (rawData.Length < 1266) //Length of the currentVersion MAJOR-TO-MAJOR VERSION MISMATCH - 20667
                                        rawData = RatatoskUtilities.ConvertToCurrentDFSRawData(rawData);

                                    // update DFS on new product with old values
                                    _HearingInstrumentProgramTemp.Commands["DfsInitialization.SetInitializationData"].Execute(rawData);

                                    //Replacing the currentRawData from Old RAW Data for Restore Device
                                    if (side == EarSide.RIGHT_EAR)
                                        _RAWDfsDataRightUpdated = rawData;
                                    else
                                        _RAWDfsDataLeftUpdated = rawData;

                                    // _DeviceUpdateHICurrent remove the temporary prog
                                    _DeviceUpdateHICurrent.Programs.RemoveProgram(_HearingInstrumentProgramTemp);
                                }
                            }
                        }

                        // Read-only properties and names containing the calibration setup string
                        // or "Calibrations" are skipped, since calibration was already copied
                        // above. Names the new instrument lacks are only logged.
                        UpdateProgress(taskCount += 1, totalTasks);
                        // Update the new instrument with properties read from the old device together with the _DeviceCalibrationsetup that has already been updated.
                        foreach (HearingInstrumentProperty hiprop in _HearingInstrument.HearingInstrumentProperties)
                        {
                            if (!hiprop.IsReadOnly && !hiprop.Name.Contains(_DeviceCalibrationSetupString) && !hiprop.Name.Contains("Calibrations"))
                            {
                                if (_DeviceUpdateHICurrent.HearingInstrumentProperties.ContainsKey(hiprop.Name))
                                {
                                    // These two configuration properties are matched by text
                                    // instead of copied. The new property gets its first allowed
                                    // value that contains the old value, ignoring case. If none
                                    // contains it, the property keeps its current value and a log
                                    // line is written.
                                    if (hiprop.Name == _CorfigConfig || hiprop.Name == _VentConfig)
                                    {
                                        HearingInstrumentProperty _propDUHI = _DeviceUpdateHICurrent.HearingInstrumentProperties[hiprop.Name];
                                        string hiText = (from v in _propDUHI.AllowedValues
                                                         where v.ToUpper().Contains(hiprop.Value.ToString().ToUpper())
                                                         select v).FirstOrDefault();
                                        if (!string.IsNullOrEmpty(hiText))
                                        {
                                            _propDUHI.Value = hiText; // with converted value
                                        }
                                        else
                                        {
                                            Logger.LogData(string.Format("New Instrument does not have the property value {0} for the property {1}", hiprop.Value.ToString(), hiprop.Name));
                                        }

                                    }
                                    else
                                    {
                                        // Every other property present on both instruments is
                                        // copied as is.
                                        _DeviceUpdateHICurrent.HearingInstrumentProperties[hiprop.Name].Value = _HearingInstrument.HearingInstrumentProperties[hiprop.Name].Value;
                                    }
                                }
                                else
                                {
                                    Logger.LogData("New Instrument does not have the property named " + hiprop.Name);
                                }
                            }
                        }
                        UpdateProgress(taskCount += 1, totalTasks);
                        //Copy the Programs from the old instrument to the new one.
                        foreach (HearingInstrumentProgram _hearingInstrumentProgram in _HearingInstrument.Programs)
                        {

                            // Each old program is recreated by type on the new instrument, and a
                            // null result skips that program. InputMode is set before the loop and
                            // excluded from it, so it is applied once and ahead of the other
                            // properties.
                            HearingInstrumentProgram _NewHearingInstrumentProgram =
                                _DeviceUpdateHICurrent.Programs.CreateProgram(_hearingInstrumentProgram.ProgramType);
                            if (_NewHearingInstrumentProgram != null)
                            {
                                _NewHearingInstrumentProgram.Properties["InputMode"].Value = _hearingInstrumentProgram.Properties["InputMode"].Value;
                                foreach (HearingInstrumentProperty hipprop in _hearingInstrumentProgram.Properties)
                                {
                                    // A property is copied only if it is writable and enabled on
                                    // the old program, and present and enabled on the new one.
                                    // Otherwise it is only logged when it was eligible.
                                    if (!hipprop.IsReadOnly && !hipprop.Name.Contains("InputMode") && hipprop.IsEnabled)
                                    {
                                        if (_NewHearingInstrumentProgram.Properties.ContainsKey(hipprop.Name) && (_NewHearingInstrumentProgram.Properties[hipprop.Name]).IsEnabled)
                                        {
                                            _NewHearingInstrumentProgram.Properties[hipprop.Name].Value = hipprop.Value;
                                        }
                                        else
                                        {
                                            Logger.LogData("New Instrument does not have the Program property named " + hipprop.Name);
                                        }
                                    }
                                }
                                // PresetType is carried over after the properties.
                                _NewHearingInstrumentProgram.PresetType = _hearingInstrumentProgram.PresetType;
                            }
                        }
                        UpdateProgress(taskCount += 1, totalTasks);

                        // Accessories are written only if at least one entry is both valid and
                        // paired. Then the whole list, unpaired or invalid entries included, is
                        // converted and sent through the accessory update command of the new
                        // instrument's current program.
                        if(deviceUpdateData.Accessories != null && deviceUpdateData.Accessories.Count() > 0)
                        {
                            bool hasValidPairedAccessory = false;
                            foreach(FuseAccessory accessory in deviceUpdateData.Accessories)
                            {
                                if(accessory.IsValid && accessory.IsPaired)
                                {
                                    hasValidPairedAccessory = true;
                                    break;
                                }
                            }
                            if (hasValidPairedAccessory)
                            {
                                HearingInstrumentProgram _NewHearingInstrumentProgram = _DeviceUpdateHICurrent.Program;
                                IEnumerable<CyveZo.Ratatosk.Product.Accessory> updateAccessoryCollection = null;
                                updateAccessoryCollection = this.ConvertDomainAccessoriesToRatoatoskList(deviceUpdateData.Accessories);
                                if (_NewHearingInstrumentProgram != null &&
                                    _NewHearingInstrumentProgram.Commands[_CmdWirelessConfigurationAccessoryUpdate] != null)
                                {
                                    _NewHearingInstrumentProgram.Commands[_CmdWirelessConfigurationAccessoryUpdate].Execute(updateAccessoryCollection);
                                }
                            }                        
                        }

                        // Packs the cached audiograms, the first fitting date and the modification
                        // date into info-space bytes. The audiogram cache is empty when the old
                        // instrument already had an info space. A null result means nothing is set
                        // on the new layout.
                        byte[] dataToBeLoaded = InfoSpaceHelper.ConvertToInfoSpaceStorage(side, cachedAudiogramItems, deviceUpdateData.FirstFittingDate, _HearingInstrument.StorageLayout.ProductIdentificationItem.DateModified);

                        if (dataToBeLoaded != null)
                        {
                            //Save InfoSpace to File System
                            FittingSoftwareInfoSpaceHandler.SetData(_DeviceUpdateHICurrent.StorageLayout, dataToBeLoaded);
                        }
                        UpdateProgress(taskCount += 1, totalTasks);

                        // The new image takes the update product's device name. Serial number,
                        // network addresses, options, side, private label and modification date
                        // come from the old device.
                        _DeviceUpdateHICurrent.StorageLayout.ProductIdentificationItem.DeviceName = deviceUpdateData.DeviceUpdate.Value.DeviceName.ToString();
                        _DeviceUpdateHICurrent.StorageLayout.ProductIdentificationItem.SerialNumber = _HearingInstrument.StorageLayout.ProductIdentificationItem.SerialNumber;
                        _DeviceUpdateHICurrent.StorageLayout.ProductIdentificationItem.NetworkAddress = _HearingInstrument.StorageLayout.ProductIdentificationItem.NetworkAddress;
                        _DeviceUpdateHICurrent.StorageLayout.ProductIdentificationItem.OptionsForDevice = _HearingInstrument.StorageLayout.ProductIdentificationItem.OptionsForDevice;
                        _DeviceUpdateHICurrent.StorageLayout.ProductIdentificationItem.OtherNetworkAddress = _HearingInstrument.StorageLayout.ProductIdentificationItem.OtherNetworkAddress;
                        _DeviceUpdateHICurrent.StorageLayout.ProductIdentificationItem.Side = _HearingInstrument.StorageLayout.ProductIdentificationItem.Side;
                        _DeviceUpdateHICurrent.StorageLayout.ProductIdentificationItem.PrivateLabel = _HearingInstrument.StorageLayout.ProductIdentificationItem.PrivateLabel;
                        _DeviceUpdateHICurrent.StorageLayout.ProductIdentificationItem.DateModified = _HearingInstrument.StorageLayout.ProductIdentificationItem.DateModified;
                        deviceUpdateData.DateModified = _HearingInstrument.StorageLayout.ProductIdentificationItem.DateModified;

                        // The FDI file is written last. Failure changes msg to WriteFailed without
                        // throwing, and the final progress call below still runs.
                        UpdateProgress(taskCount += 1, totalTasks);
                        //Write FDI File for creating Product Instance.
                        if (!WriteFDIFile(deviceUpdateData.FDIFileName, deviceUpdateData.UpdateInstrumentDriver, _DeviceUpdateHICurrent))
                            msg = CommunicationStatusMessage.WriteFailed;
                    }
                }

                UpdateProgress(taskCount = totalTasks, totalTasks);
            }
            catch (Exception exception)
            {
                // Every exception is reported as NoDeviceAttached, whatever its cause, after
                // ExceptionHandler has handled it.
                _DeviceUpdateHICurrent = null;
                ExceptionHandler.HandleException(exception);
                msg = CommunicationStatusMessage.NoDeviceAttached;
            }
            finally
            {
                _HearingInstrument = null;
                _DeviceUpdateHICurrent = null;
            }
            return msg;
        }

        /// <summary>
        /// Writes the FDI image from BackUpDevice to the side's device through WriteFDI.
        /// DeviceUpdate must have a value with a non-empty serial number, and the FDI file must
        /// exist. Each missing precondition throws a DFuseException, which the catch turns into
        /// NoDeviceAttached like any other exception.
        /// </summary>
        public CommunicationStatusMessage RestoreDevice(EarSide side, DeviceUpdateDataBySide deviceUpdateData)
        {
            _CurrentDeviceUpdateMessage = side == EarSide.LEFT_EAR ? GetString("5948").StringValue : GetString("5942").StringValue;
            CommunicationStatusMessage msg = CommunicationStatusMessage.Success;

            try
            {
                if (deviceUpdateData.DeviceUpdate != null && deviceUpdateData.DeviceUpdate.HasValue)
                {
                    if (!string.IsNullOrEmpty(deviceUpdateData.DeviceUpdate.Value.SerialNumber))
                    {
                        // If the new instrument was freshly created there is no backup instrument to restore
                        if (!File.Exists(deviceUpdateData.FDIFileName))
                            throw new DFuseException("Restore Device should be called after backed up the device. File Not Found" + deviceUpdateData.FDIFileName);
                        // When IsFreshInstrument from the backup is false, PersistentDataSpace is
                        // excluded from the write. When it is true, the list stays null and
                        // nothing is excluded.
                        List<string> deviceLayOutItemsToBeExcluded = null;
                        // If it's fresh instrument then we do not need to restore data which is unique for each instrument   
                        if (!deviceUpdateData.IsFreshInstrument)
                        {
                            deviceLayOutItemsToBeExcluded = new List<string>();
                            deviceLayOutItemsToBeExcluded.Add("PersistentDataSpace");
                        }

                        //Write the storageImage to the new instrument using FDI File created in Backup.
                        msg = WriteFDI(side, deviceUpdateData.FDIFileName, null, deviceLayOutItemsToBeExcluded, true);
                    }
                    else
                    {
                        throw new DFuseException("Restore Device has been called with Invalid data. Serial Number is missing");
                    }
                }
                else
                {
                    throw new DFuseException("Restore Device has been called with Invalid data. Either Null or No Value");
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
                msg = CommunicationStatusMessage.NoDeviceAttached;
            }
            finally
            {
                // The target instrument field is cleared only after a successful restore.
                if (msg == CommunicationStatusMessage.Success)
                {
                    _DeviceUpdateHICurrent = null;
                }
            }
            return msg;
        }
        /// <summary>
        /// Builds the FDI XML in two passes and saves it to FileName. The first pass is a Restore
        /// image from a new configuration instance of the driver, using the driver's CDI XML when
        /// that file exists. The second layers an UpdateDevice image of the given instrument on top
        /// of it. An empty file name or driver, or any exception, returns false.
        /// </summary>
        private bool WriteFDIFile(string FileName, string Driver, HearingInstrument _HearingInstrument)
        {
            try
            {
                if (string.IsNullOrEmpty(FileName) || string.IsNullOrEmpty(Driver))
                    return false;
                // The CDI path is the CDIPath preference folder plus the driver name with .xml. If
                // no file is there, cdixElm stays null and the builder receives null.
                string cdiFile = string.Format(@"{0}\{1}.xml", ConfigMan.Instance.GetAppPreference("CDIPath"), Driver);
                XElement cdixElm = null;
                if (!string.IsNullOrEmpty(cdiFile) && new System.IO.FileInfo(cdiFile).Exists)
                {
                    cdixElm = XElement.Load(cdiFile);
                }

                // Build the storage xml
                XElement storagexElement = CyveZo.Ratatosk.Production.StorageLayoutDeviceImageBuilder.BuildDeviceImage(
                                Configuration.CreateInstance<HearingInstrument>(Driver), Scenario.Restore,
                                cdixElm);


                CyveZo.Ratatosk.Production.StorageLayoutDeviceImageBuilder.BuildDeviceImage(_HearingInstrument, Scenario.UpdateDevice, storagexElement).Save(FileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //Used for BackUp or Restore Progress Update
        private void UpdateProgress(double taskCount, double totalTasks)
        {
            // No progress is sent once a cancel is pending.
            if (!AsyncManager.IsCancelPending)
            {
                // The count is raised once more here before dividing. So taskCount 3 of 15 passes
                // 100 * 4 / 15, about 26.7, to ConvertToInt.
                AsyncManager.UpdateProgress((int)ConvertToInt((100 * (taskCount += 1) / totalTasks)), _CurrentDeviceUpdateMessage);
            }
        }

        public ICollection<string> GetAvailableChannels()
        {
            // The channel list is refreshed only when VerifyCommunicationDevice succeeds.
            // Otherwise the keys already known to Channel are returned.
            if (VerifyCommunicationDevice())
            {
                Channel.RefreshAvailableDevices();
            }
            return Channel.AvailableDevices.Keys;

        }       


        public CommunicationStatusMessage Beep(DetectedDeviceInformation deviceInfo)
        {
            CommunicationStatusMessage msg = CommunicationStatusMessage.Success;
            // The ear side maps to Side.Right or Side.Left, and any other value maps to
            // Side.Unknown.
            IProductIdentifier node = new Ratatosk.Communication.NetworkNode(deviceInfo.NetworkAddress, deviceInfo.SerialNumber,
                deviceInfo.ConnectedSide == EarSide.RIGHT_EAR ? Side.Right : deviceInfo.ConnectedSide == EarSide.LEFT_EAR ? Side.Left : Side.Unknown,
                deviceInfo.DeviceName.ToString(), deviceInfo.OtherNetworkAddress);
            if (node != null)
            {
                // Beep requires the current communication device to be used as IWireless. Both
                // exception branches return NoDeviceAttached: a CommunicationException is only
                // logged, and others go to ExceptionHandler.
                try
                {
                    (_CommunicationDevice as IWireless).Beep(new FittingNetworkNode(node));
                }
                catch (CommunicationException)
                {
                    {
                        Logger.LogData("Beep Command failed.");
                        msg = CommunicationStatusMessage.NoDeviceAttached;
                    }
                }

                catch (Exception exception)
                {
                    ExceptionHandler.HandleException(exception);
                    msg = CommunicationStatusMessage.NoDeviceAttached;
                }
            }
            return msg;
        }

        public IRatatoskProduct CreateHI( string productID)
        {
            // The working directory is moved to the main executable folder first, so relative
            // paths used while creating the product resolve from there.
            Directory.SetCurrentDirectory(ConfigMan.GetMainExeDirectory());
            return CreateRatatoskProduct(productID);
        }

        public IRatatoskProduct CreateHI(EarSide side, Guid cdiID)
        {
            // An empty CDI id returns null without changing the working directory.
            if (cdiID == Guid.Empty)
                return null;

            Directory.SetCurrentDirectory(ConfigMan.GetMainExeDirectory());
            return CreateRatatoskProduct(side, cdiID);

        }

        #endregion
    } 
}
