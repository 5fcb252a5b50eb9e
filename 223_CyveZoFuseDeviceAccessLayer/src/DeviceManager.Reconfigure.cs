using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Fuse.DomainSupport;
using GattDatabaseLayoutItem = CyveZo.Ratatosk.Product.GattDatabaseLayoutItem;
using GattEntrySerializer = CyveZo.Ratatosk.Product.GattEntrySerializer;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    public partial class DeviceManager : Interfaces.IDeviceManager
    {
        /// <summary>
        /// Writes a whole storage layout to one device. The order of steps keeps the device from
        /// booting on a half-written layout. First the storage identifier page is written, then the
        /// do-not-boot flag is set, then the product identification is written. The rest of the
        /// layout follows, and the flag is cleared only at the end. If the write stops partway, the
        /// flag stays set.
        /// </summary>
        private void WriteStorageLayout(CyveZo.Ratatosk.Channel channel, CyveZo.Ratatosk.NvramLayout.StorageLayout storageLayout)
        {

            try
            {
                CyveZo.Fuse.Support.Logger.LogData("Writing FDI: " + storageLayout.ProductIdentificationItem.DeviceName + ", SN " + storageLayout.ProductIdentificationItem.SerialNumber +" on " +channel.Side.ToString() + " side.", false);

                //Add the StorageIdentifier as a normal LayoutItem so we can handle all LayoutItem consistently.
                List<LayoutItem> layoutItems = storageLayout.LayoutItems.Values.ToList<LayoutItem>();
                layoutItems.Add(storageLayout.StorageIdentifier);

                //Get the pages to write.
                Dictionary<int, NvramPage> pagesToWrite = GetPages(channel, layoutItems);

                //Get the LayoutItems to handle separately.
                LayoutItem doNotBootFlag = storageLayout.LayoutItems[_DoNotBootFlagLayoutItemName];

                CyveZo.Ratatosk.NvramLayout.ProductIdentificationItem productIdentificationItem = storageLayout.ProductIdentificationItem;

                //Get progress steps.
                double progress = 15;
                // Progress runs from 15 to 100 in even steps. There is one step per page, one per
                // layout item and two more for the storage identifier and the flag. Example: 10
                // pages and 20 items give (100 - 15) / 32, about 2.66 per step.
                double progressStep =  (100-progress)/(pagesToWrite.Keys.Count + storageLayout.LayoutItems.Count + /*SID+DNBF*/ 2);

                //First write the SID's page, the DNBF and the PIDI. 
                //This will invalidate the FDI, bootloader should boot into recovery mode (that's the idea).
                int sidPage = ((CyveZo.Ratatosk.NvramLayout.LayoutItem)storageLayout.StorageIdentifier).StartAddress / _PageSize;

                // The order below depends on the storage identifier being the first page written.
                // Any other position is refused here, before anything reaches the device.
                if (sidPage != 0)
                {
                    throw new ArgumentException("Storage ID is not located in page Zero. Algorithm not designed to handle this.");
                }

                CyveZo.Fuse.Support.Logger.LogData("Writing FDI: Writing critical areas...", false);

                progress += progressStep;
                UpdateFdiWriteProgress(progress);

                // The page is removed after it is written so the page loop below does not write it
                // a second time.
                WritePageWithRetry(channel, sidPage, pagesToWrite[sidPage]);
                pagesToWrite.Remove(sidPage);

                CyveZo.Fuse.Support.Logger.LogData("Writing FDI: StorageIdentifier page (page " + sidPage + ") written.", false);

                progress += progressStep;
                UpdateFdiWriteProgress(progress);

                // 0x04 marks the layout as invalid while the rest is written. It is cleared to
                // 0x00 only after every other item has been written.
                SetDoNotBootFlagWithRetry(channel, doNotBootFlag, 0x04);

                CyveZo.Fuse.Support.Logger.LogData("Writing FDI: DoNotBootFlag written.", false);

                progress += progressStep;
                UpdateFdiWriteProgress(progress);

                // The product identification is written on its own, right after the flag, so the
                // device's identity is in place before the bulk of the data.
                WriteLayoutItemWithRetry(channel, productIdentificationItem);

                CyveZo.Fuse.Support.Logger.LogData("Writing FDI: ProductIdentification written.", false);

                CyveZo.Fuse.Support.Logger.LogData("Writing FDI: Critical areas written. Writing rest of storage layout...", false);

                //Now write the remaining pages.
                foreach (int page in pagesToWrite.Keys)
                {
                    progress += progressStep;
                    UpdateFdiWriteProgress(progress);
                    WritePageWithRetry(channel, page, pagesToWrite[page]);
                }

                //Write remaining pages due to, for instance, storage layout items being next to each other.
                foreach (LayoutItem layoutItem in storageLayout.LayoutItems)
                {
                    progress += progressStep;
                    UpdateFdiWriteProgress(progress);

                    // GetPages only builds pages for items that start in page zero. Every item
                    // starting at or beyond the first page boundary is written here one item at a
                    // time. The flag and the product identification are excluded because they were
                    // written above.
                    if (layoutItem.StartAddress >= _PageSize && layoutItem.DisplayName != _DoNotBootFlagLayoutItemName && layoutItem.DisplayName != productIdentificationItem.DisplayName)
                    {
                        WriteLayoutItemWithRetry(channel, layoutItem);
                    }
                }

                CyveZo.Fuse.Support.Logger.LogData("Writing FDI: Rest of storage layout written. Resetting DoNotBootFlag...", false);
                // The summed steps can land just short of 100 because of floating-point rounding,
                // so the bar is forced to completion.
                if (progress < 100)
                {
                    UpdateFdiWriteProgress(100);
                }
                //Write the DoNotBootFlag to zero. This will validate the FDI. (we have a backup in EEPROM.)
                //Attempt writing the DoNotBootFlag. If there is a power glitch, the lowbat bit is removed by next connect to the HI.
                SetDoNotBootFlagWithRetry(channel, doNotBootFlag, 0x00);
                              
                // The flag is read back. If it is still set after the clear, the device would
                // refuse to boot the application, so this is treated as fatal.
                if (CheckDoNotBootFlag(channel, doNotBootFlag.StartAddress))
                {
                    throw new DFuseException("DoNotBootFlag still set! Lowbat is the probable cause.", ExceptionSeverity.Critical);
                }

                channel.Boot(BootType.Normal);

                // Gives the device time to boot the application before the wireless link is
                // rebuilt.
                Thread.Sleep(6000);

                ReestablishWirelessConnection(channel);
            }
            finally
            {
                CyveZo.Fuse.Support.Logger.LogData("Writing FDI: DoNotBootFlag reset. FDI write finished successfully.", false);
            }
        }

        /// <summary>
        /// Builds page images keyed by page number from the layout items, in two passes. Pass 0
        /// calls BeforeWrite on each item and sizes each page. Pass 1 reads dirty pages from the
        /// device and copies each item's bytes into its page. Only items whose start address lies
        /// in page zero are collected. An item that runs past the page boundary still fills the
        /// following pages.
        /// </summary>
        private Dictionary<int, NvramPage> GetPages(CyveZo.Ratatosk.Channel channel, List<LayoutItem> layoutItems)
        {
            Dictionary<int, NvramPage> _PagesToWrite = new Dictionary<int, NvramPage>();

            //Ensure that all items are written in order of address.
            var layoutItemsSorted = layoutItems.OrderBy(l => l.StartAddress);

            //Register any LayoutItem that covers more than one page.
            //Mark that as dirty.
            //Aggregate LayoutItem data per page
            //"Merge" with what's already in memory
            for (int index = 0; index < 2; index++)
            {
                // Items are visited in address order. Each item therefore extends a page only at
                // or past the end of the previous item, and the size of a page's buffer depends on
                // this.
                foreach (LayoutItem layoutItem in layoutItemsSorted)
                {
                    if (index == 0)
                    {
                        // BeforeWrite runs once per item, in the sizing pass, so that RawData is
                        // current before it is measured and copied.
                        layoutItem.BeforeWrite();
                    }

                    int rawDataOffset = layoutItem.StartAddress;
                    byte[] rawData = layoutItem.RawData;

                    int page = rawDataOffset / _PageSize;

                    if (page == 0)
                    {
                        int pageOffset = rawDataOffset % _PageSize;
                        int pageOffset0 = pageOffset;
                        // This is ceiling division. Example: a page size of 256, an offset of 16
                        // and 300 bytes give 316 / 256 = 1 with a remainder of 60, so the item
                        // spans 2 pages.
                        int pageCount = (rawData.Length + pageOffset) / _PageSize;

                        if ((rawData.Length + pageOffset) % _PageSize > 0)
                        {
                            pageCount++;
                        }

                        for (int i = 0; i < pageCount; i++)
                        {
                            int addressOfNextPage = i * _PageSize;
                            // This counts the bytes of the item that remain from the start of page
                            // i, measured from the page start, capped at one page. Example with
                            // 256, 16 and 300: page 0 gets 256, page 1 gets 316 - 256 = 60.
                            int length = rawData.Length + pageOffset - addressOfNextPage;

                            if (length > _PageSize)
                            {
                                length = _PageSize;
                            }

                            if (index == 0)
                            {
                                if (!_PagesToWrite.ContainsKey(page))
                                {
                                    // The first item in a page fixes the page's offset. The buffer
                                    // covers only the range from that offset to the end of the
                                    // item.
                                    _PagesToWrite[page] = new NvramPage(pageOffset0, length - pageOffset0);
                                }
                                else
                                {
                                    NvramPage nvramPage = _PagesToWrite[page];

                                    //Ensure that we know when to read from memory. (When a LayoutItem crosses page boundaries).
                                    if ((page != 0) && (pageOffset0 != nvramPage.Offset + nvramPage.Data.Length))
                                    {
                                        nvramPage.IsDirty = true;
                                    }

                                    //Increase size of page. When WriteStorageLayout is called there's only one LayoutItem, the first one, which means we've got no data yet.
                                    nvramPage.Data = new byte[length - nvramPage.Offset];
                                }
                            }
                            else
                            {
                                //If the LayoutItem spans across a boundary, both pages must be valid before continuing.
                                //Need to read device when page is marked as dirty.
                                if (_PagesToWrite[page].IsDirty)
                                {
                                    // A dirty page has a gap between items. The page is read from
                                    // the device once, so the bytes in the gap keep their current
                                    // values before item data is laid over them.
                                    _PagesToWrite[page].IsDirty = false;

                                    int pageAddress = page * _PageSize + _PagesToWrite[page].Offset;

                                    channel.Read(_NvramName, pageAddress, _PagesToWrite[page].Data);
                                }

                                //LayoutItem might have been updated. Inject data into (page by page) FDI.
                                for (int n = pageOffset0; n < length; n++)
                                {
                                    // Maps a byte position within the page back into the item's
                                    // data. Example: on page 1 of the item above, n = 0 maps to 0
                                    // + 256 - 16 = 240.
                                    int rawDataIndex = n + addressOfNextPage - pageOffset;
                                    byte rawDataByte = rawData[rawDataIndex];
                                    // Page buffers start at the page's offset, not at the page
                                    // boundary, so the offset is subtracted.
                                    int pageIndex = n - _PagesToWrite[page].Offset;
                                    _PagesToWrite[page].Data[pageIndex] = rawDataByte;
                                }
                            }

                            // Only the first page of an item starts partway through. Every
                            // following page is filled from its start.
                            pageOffset0 = 0;
                            page++;
                        }
                    }
                }
            }

            return _PagesToWrite;
        }

        /// <summary>
        /// Progress is not reported once a cancel is pending. String id 3959 is used only when no
        /// progress text has been set.
        /// </summary>
        private void UpdateFdiWriteProgress(double Progress)
        {
            if (!CyveZo.Fuse.Common.AsyncManager.IsCancelPending)
            {
                CyveZo.Fuse.Common.AsyncManager.UpdateProgress(ConvertToInt(Progress), _ProgressText != null ? _ProgressText : GetString("3959"));
            }
        }

        #region Events
        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;
        public event FuseWorkerCompletedEventHandler ReadInfoSpaceCompleted;
        #endregion

        public bool IsHotRefreshSupported { get; private set; }

        public DeviceManager() : this(true)
        {
        }

        /// <summary>
        /// Passing false skips device-change notification entirely, so hot refresh is never
        /// enabled.
        /// </summary>
        public DeviceManager(bool checkProductAvailabilityWhenDetecting)
        {
            if (checkProductAvailabilityWhenDetecting)
            {
                if (_Handler != null)
                {
                    RemoveDeviceChangeEventHanlders();
                }

                try
                {
                    // If the notification handler cannot be created, construction still succeeds.
                    // Hot refresh is then reported as unsupported.
                    _Handler = new CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification.DeviceChangeNotificationHandler(CyveZoVendorId, -1);
                    IsHotRefreshSupported = true;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    IsHotRefreshSupported = false;
                    _Handler = null;
                }

                RegisterDeviceChangeEvents();
            }

            _IsCommunicationRefreshNeeded = false;
            _CheckProductAvailability = checkProductAvailabilityWhenDetecting;
            InitializeDetection();
            InitializeAccessories();
        }

        /// <summary>
        /// Write fitting data to as many as two hearing instruments.
        /// </summary>
        public CommunicationStatusMessage WriteHIs()
        {
            //Hook up final programming progress events.
            CyveZo.Ratatosk.Product.HearingInstrument.BinauralHearingInstrumentFinalProgrammingProgressHandler -= new EventHandler<BinauralHearingInstrumentFinalProgrammingProgressEventArgs>(HearingInstrument_FinalProgrammingProgressHandler);
            // The handler is removed before it is added, so repeated calls never subscribe it
            // twice to the static event.
            CyveZo.Ratatosk.Product.HearingInstrument.BinauralHearingInstrumentFinalProgrammingProgressHandler += new EventHandler<BinauralHearingInstrumentFinalProgrammingProgressEventArgs>(HearingInstrument_FinalProgrammingProgressHandler);

            try
            {

                CyveZo.Fuse.Support.Logger.LogTimeStudyStart("HearingInstrument FinalProgramming Execution Time");

                // Afterwards the cached identification of each side is refreshed from the written
                // layouts. A missing side is stored as null, so it reads as not detected.
                CyveZo.Ratatosk.Product.HearingInstrument.FinalProgramming(_CommunicationDevice);

                if (_RightHearingInstrument != null)
                {
                    _RightProductIdentificationItem = _RightHearingInstrument.StorageLayout.ProductIdentificationItem;
                }
                else
                {
                    _RightProductIdentificationItem = null;
                }

                if (_LeftHearingInstrument != null)
                {
                    _LeftProductIdentificationItem = _LeftHearingInstrument.StorageLayout.ProductIdentificationItem;
                }
                else
                {
                    _LeftProductIdentificationItem = null;
                }

                RightFullDetectedDevice = this.GetFullDeviceInformation(_RightProductIdentificationItem, FuseDoNotBootFlag.BootOk);
                LeftFullDetectedDevice = this.GetFullDeviceInformation(_LeftProductIdentificationItem, FuseDoNotBootFlag.BootOk);

                CorrectDetectedDevices(LeftFullDetectedDevice, RightFullDetectedDevice); 

            }
            catch (BlackboardException ex)
            {
                // This inner message is mapped to a mismatch result instead of a driver fault. It
                // is matched by exact text, so the message must stay unchanged.
                if (ex.InnerException != null && ex.InnerException.Message != null && ex.InnerException.Message == "No Hi connected")
                    return CommunicationStatusMessage.DeviceMismatch;

                ExceptionHandler.HandleException(ex);
                return CommunicationStatusMessage.DriverException;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return CommunicationStatusMessage.DriverException;
            }
            finally
            {
                // This runs on success and on failure alike, so the communication device is always
                // unlocked and the running-program state reset.
                UnlockCommunicationDevice();
                RatatoskInstrumentPrograms.ResetRunningProgramField(EarSide.NO_EARS);
                CyveZo.Fuse.Support.Logger.LogTimeStudyEnd("HearingInstrument FinalProgramming Execution Time", "HearingInstrument Execution Time.");
            }

            return CommunicationStatusMessage.Success;
        }

        /// <summary>
        /// Refresh the infospace.
        /// </summary>
        /// <param name="side">Either left, right or both.</param>
        public void ReadInfospaceAsync(EarSide side)
        {
            AsyncManager.Run(OnReadInfoSpace, null, ReadInfoSpaceCompleted, side, false);
        }

        private List<string> ignoredPropertyList = new List<string>(new[] {"Name", "Properties", "Commands", "Blackboard", "BlackboardComponents"});

        #region Private virtual methods

        private List<IProductIdentifier> _NodesDiscovered = new List<IProductIdentifier>();
        private List<NetworkNode> _NodeCache = new List<NetworkNode>();
        private string _CurrentDeviceUpdateMessage = string.Empty;

        private void OnReadInfoSpace(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (e != null)
            {
                EarSide side = (EarSide)e.Argument;

                FuseWorkerResult result = ReadInfoSpace(side);

                e.Result = result;
            }
        }

        /// <summary>
        /// Any failure is turned into a DriverException result and is not thrown. The algorithm
        /// info space is handled only for the "P4" algo package, or when the info space asks for
        /// it.
        /// </summary>
        private CommunicationStatusMessage ReadInfoSpace(EarSide side, string serialNumber, bool isFreshInstrument, string algoPackageName)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            Support.Logger.LogTimeStudyStart("ReadInfoSpace");

            try
            {
                if (isFreshInstrument)
                {
                    Support.Logger.LogDebugData("Fresh Instrument:Info Space Read *Skipped* but Initialized");
                    //If the instrument is blank, then the data possibly can't be parsed.
                    //In this case, we jump the Reading of the InfoSpace
                    //but then we need to Initialize a new InfoSpace.
                    InfoSpace.InitializeNewStorage(serialNumber);

                    // A blank instrument holds no stored data to parse, so new storage is
                    // initialized instead of reading it.
                    if (algoPackageName == "P4")
                    {
                        AlgoInfoSpace.InitializeNewStorage(side);    
                    }
                }
                else
                {
                    //So, read InfoSpace normally.
                    InfoSpace.Read(side, serialNumber);

                    if (InfoSpace.ShouldUseAlgoInfoSpaceData(serialNumber))
                    {
                        AlgoInfoSpace.Read(side);
                    }
                    else if (algoPackageName == "P4")
                    {
                        AlgoInfoSpace.InitializeNewStorage(side);
                    }
                }
            }
            catch
            {
                result = CommunicationStatusMessage.DriverException;
            }
            finally
            {
                Support.Logger.LogTimeStudyEnd("ReadInfoSpace", $"Reading Info Space Time on {(side == EarSide.RIGHT_EAR ? "Right" : "Left")} Side");
            }

            return result;
        }

        private CommunicationStatusMessage ReadInfoSpace(DetectedDeviceInformation? deviceInfo, EarSide side)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            if (deviceInfo.HasValue)
            {
                if (deviceInfo.HasValue)
                {
                    var product = CyveZo.Fuse.DomainSupport.Product.GetProductByDeviceName(deviceInfo.Value, true);
                    var serialNumber = deviceInfo.Value.SerialNumber;
                    var algoPackageName = product != null ? product.AlgoPackage : string.Empty;
                    // An instrument whose DateModified is the minimum value is treated as fresh
                    // and never read.
                    var isFreshInstrument = deviceInfo.Value.DateModified == DateTimeOffset.MinValue;
                    result = ReadInfoSpace(side, serialNumber, isFreshInstrument, algoPackageName);
                }
            }

            return result;
        }

        public FuseWorkerResult ReadInfoSpace(EarSide side)
        {
            CommunicationStatusMessage status = CommunicationStatusMessage.Success;

            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                status = ReadInfoSpace(RightFullDetectedDevice, EarSide.RIGHT_EAR);
            }

            // The left side is read only if the right side succeeded or was not requested.
            if (side.ContainsSide(EarSide.LEFT_EAR) && status == CommunicationStatusMessage.Success)
            {
                status = ReadInfoSpace(LeftFullDetectedDevice, EarSide.LEFT_EAR);
            }

            return new FuseWorkerResult { Result = status };
        }

        /// <summary>
        /// Back up any GATT item found. Certain GATT items hold the Device name and Manufacturer name to give out 
        /// to third party applications to identify the device. When a device gets flashed with the user defined fitting set
        /// it also changes these to the same value found in the database which the user selected.  This will always be 
        /// the non stricken trade name and not another trade name for the same SKU, we want to fit the device to look like the Ralvatia name in those scenarios.
        /// This should also be used when updating a device with primary or algo sw since it modifies the flash as well.
        /// </summary>
        /// <param name="driverName">The name of the device driver (e.g., "HiPro3")</param>
        /// <param name="side">Left or right side</param>
        public CommunicationStatusMessage BackUpGattItems(string driverName, EarSide side)
        {
            // The device's model and manufacturer names are kept in fields for RestoreGattItems.
            // The layout item itself is returned to the entries it had before the read. Nothing is
            // written to the device here.
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            HearingInstrument hi = null;

            try
            {
                if (!string.IsNullOrEmpty(driverName))
                {
                    // The driver id is remembered because RestoreGattItems needs it to create the
                    // same instrument type.
                    _LastKnownDeviceDriverId = driverName;
                    hi = Ratatosk.Configuration.CreateInstance<HearingInstrument>(driverName);

                    //Back up records from GattDatabase
                    if (hi != null && hi.StorageLayout.LayoutItems.ContainsKey("RadioFirmware") && hi.StorageLayout.LayoutItems.ContainsKey("GattDatabase"))
                    {
                        Channel channel = RatatoskProduct.CreateChannel(_CommunicationDevice, side);

                        if (channel != null)
                        {
                            GattDatabaseLayoutItem gattDatabaseLayoutItem = hi.StorageLayout.LayoutItems["GattDatabase"] as GattDatabaseLayoutItem;
                            if (gattDatabaseLayoutItem != null)
                            {
                                GattEntrySerializer gattEntrySerializer = new GattEntrySerializer();
                                // The item's entries are saved as a string before the read and put
                                // back after it. The device values survive only in the two fields.
                                string gattStr = gattEntrySerializer.ToString(gattDatabaseLayoutItem.Entries.ToList());
                                gattDatabaseLayoutItem.Read(channel);
                                _GattDeviceModelName = gattDatabaseLayoutItem["DevInfoModelNumber"] as string;
                                _GattDeviceManufacturerName = gattDatabaseLayoutItem["DevInfoManufacturerName"] as string;

                                // When the model name holds the Ralvatia signature, the signature
                                // is removed and becomes the manufacturer name. Example: "Name
                                // Ralvatia" gives the model "Name" and the manufacturer "Ralvatia".
                                if (!string.IsNullOrEmpty(_GattDeviceModelName) && _GattDeviceModelName.Contains(RalvatiaSignature))
                                {
                                    _GattDeviceModelName = _GattDeviceModelName.Replace(RalvatiaSignature, "").Trim();
                                    _GattDeviceManufacturerName = RalvatiaSignature;
                                }
                                foreach (GattEntry entry in gattEntrySerializer.FromString(gattStr)) gattDatabaseLayoutItem[entry.Name] = entry.Value;
                            }
                            else
                            {
                                //for cream code, the gatt layout item is he base (common) layout item.  this and our layout item this is actually the same type defined 2 different namesapces!
                                GattDatabaseLayoutItem gatt = 
                                       hi.StorageLayout.LayoutItems["GattDatabase"] as GattDatabaseLayoutItem;
                                // This is the same steps for the item type from the other
                                // namespace, which the first cast does not match.
                                GattEntrySerializer serializer =
                                       new GattEntrySerializer();
                                string gattStr = serializer.ToString(gatt.Entries.ToList());
                                gatt.Read(channel);
                                _GattDeviceModelName = gatt["DevInfoModelNumber"] as string;
                                _GattDeviceManufacturerName = gatt["DevInfoManufacturerName"] as string;

                                if (!string.IsNullOrEmpty(_GattDeviceModelName) && _GattDeviceModelName.Contains(RalvatiaSignature))
                                {
                                    _GattDeviceModelName = _GattDeviceModelName.Replace(RalvatiaSignature, "").Trim();
                                    _GattDeviceManufacturerName = RalvatiaSignature;
                                }
                                foreach (GattEntry entry in serializer.FromString(gattStr)) gatt[entry.Name] = entry.Value;

                            }
                        }
                    }
                }
            }
            catch
            {
                result = CommunicationStatusMessage.DriverException;
            }
            finally
            {
                hi = null;
            }

            return result;
        }

        /// <summary>
        /// Restores back up copies of GATT values
        /// </summary>
        /// <param name="side">Left or right EarSide</param>
        /// <returns>An enum for status</returns>
        public CommunicationStatusMessage RestoreGattItems(EarSide side)
        {
            // Writes the backed-up names into the device's GATT database. The values are read
            // first and only the two names are replaced. The backup is cleared in every case, so a
            // restore happens at most once per backup.
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            HearingInstrument hi = null;

            try
            {
                if (_GattDeviceModelName != null || (_GattDeviceManufacturerName != null && !string.IsNullOrEmpty(_LastKnownDeviceDriverId)))
                {
                    Channel channel = RatatoskProduct.CreateChannel(_CommunicationDevice, side);
                    hi = Ratatosk.Configuration.CreateInstance<HearingInstrument>(_LastKnownDeviceDriverId);

                    if (channel != null && hi != null)
                    {
                        // The device is booted normally before its GATT database is read and
                        // written.
                        channel.Boot(BootType.Normal);

                        GattDatabaseLayoutItem gattDatabaseLayoutItem = hi.StorageLayout.LayoutItems["GattDatabase"] as GattDatabaseLayoutItem;
                        if (gattDatabaseLayoutItem != null)
                        {
                            gattDatabaseLayoutItem.Read(channel);
                            gattDatabaseLayoutItem["DevInfoModelNumber"] = _GattDeviceModelName;
                            gattDatabaseLayoutItem["DevInfoManufacturerName"] = _GattDeviceManufacturerName;
                            gattDatabaseLayoutItem.Write(channel);
                        }
                        else
                        {
                            GattDatabaseLayoutItem gatt = null;
                            gatt = hi.StorageLayout.LayoutItems["GattDatabase"] as
                                 GattDatabaseLayoutItem;
                            if (gatt != null)
                            {
                                gatt.Read(channel);
                                gatt["DevInfoModelNumber"] = _GattDeviceModelName;
                                gatt["DevInfoManufacturerName"] = _GattDeviceManufacturerName;
                                gatt.Write(channel);
                            }
                        }
                    }
                }
            }
            catch
            {
                result = CommunicationStatusMessage.DriverException;
            }
            finally
            {
                hi = null;
                _GattDeviceModelName = null;
                _GattDeviceManufacturerName = null;
                _LastKnownDeviceDriverId = null;
            }

            return result;
        }

        /// <summary>
        /// The right side is handled first, with a progress base of 20, and the left side with a
        /// base of 40. The left side is skipped if the right side failed. When the product is
        /// unchanged or no product is given, only the modified date is written.
        /// </summary>
        public CommunicationStatusMessage ReconfigureDevices(CyveZo.Fuse.DomainSupport.Product rightReconfigureProduct, CyveZo.Fuse.DomainSupport.Product leftReconfigureProduct, string rightNewDeviceName, string leftNewDeviceName, DateTimeOffset date, string msg)
        {           
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            if (RightFullDetectedDevice.HasValue)
            {
                var reconfigureMaximumPacketSizeFlag = false;
                if (rightReconfigureProduct != null)
                {
                    if (CyveZo.Fuse.DomainSupport.Product.GetProductByDeviceName(RightFullDetectedDevice.Value, true).ProductID != rightReconfigureProduct.ProductID)
                    {
                        result = ReconfigureDevice(EarSide.RIGHT_EAR, rightReconfigureProduct, rightNewDeviceName, date, 20, msg);
                    }
                    else
                    {
                        reconfigureMaximumPacketSizeFlag = true;
                    }
                }
                else
                {
                    reconfigureMaximumPacketSizeFlag = true;
                }

                if (reconfigureMaximumPacketSizeFlag)
                {
                    // The date is written only for an instrument that already carries a date. A
                    // fresh instrument keeps the minimum value, so it is still seen as fresh.
                    if (date != DateTimeOffset.MinValue && _RightProductIdentificationItem.DateModified != DateTimeOffset.MinValue)
                    {
                        SetDateInDevice(EarSide.RIGHT_EAR,date);
                    }
                }
            }

            CyveZo.Fuse.Common.AsyncManager.UpdateProgress(40,msg);

            if (LeftFullDetectedDevice.HasValue && result == CommunicationStatusMessage.Success)
            {
                var reconfigureMaximumPacketSizeFlag = false;
                if (leftReconfigureProduct != null)
                {
                    if (CyveZo.Fuse.DomainSupport.Product.GetProductByDeviceName(LeftFullDetectedDevice.Value, true).ProductID != leftReconfigureProduct.ProductID)
                    {
                        result = ReconfigureDevice(EarSide.LEFT_EAR, leftReconfigureProduct, leftNewDeviceName, date,40, msg);
                    }
                    else
                    {
                        reconfigureMaximumPacketSizeFlag = true;
                    }
                }
                else
                {
                    reconfigureMaximumPacketSizeFlag = true;
                }

                if (reconfigureMaximumPacketSizeFlag)
                {
                    if (date != DateTimeOffset.MinValue && _LeftProductIdentificationItem.DateModified != DateTimeOffset.MinValue)
                    {
                        SetDateInDevice(EarSide.LEFT_EAR, date);
                    }
                }
            }

            CyveZo.Fuse.Common.AsyncManager.UpdateProgress(70, msg);

            return result;
        }

        private void SetDateInDevice(EarSide earSide, DateTimeOffset date)
        {
            ProductIdentificationItem productIdentificationItem = this.GetProductIdentificationItem(earSide);
            Channel channel = RatatoskProduct.CreateChannel(_CommunicationDevice, earSide);
            if (productIdentificationItem != null)
            {
                productIdentificationItem.DateModified = date;
                this.WriteLayoutItemWithRetry(channel, productIdentificationItem);
            }
        }

        /// <summary>
        /// Returns DriverException for any refused precondition: the side is not right or left, no
        /// device is detected, or the do-not-boot flag is neither Normal nor LowBat. Exceptions
        /// from the device steps are not caught. Progress rises by 6 four times from the given
        /// base, for example 20 to 44.
        /// </summary>
        private CommunicationStatusMessage ReconfigureDevice(EarSide side, CyveZo.Fuse.DomainSupport.Product reconfigureProduct, string newDeviceName, DateTimeOffset date, int progress, string msg)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.DriverException;

            //Validate side.
            if (side != EarSide.RIGHT_EAR && side != EarSide.LEFT_EAR)
            {
                return result;
            }

            DetectedDeviceInformation? detectedDevice = this.GetDetectedDevice(side);
            if (!detectedDevice.HasValue)
                return result;


            //Allow DoNotBootFlag to be Normal or Lowbat.
            bool isLowBatReconfigure = false;

            if (detectedDevice.Value.DoNotBootFlag == FuseDoNotBootFlag.LowBat)
            {
                isLowBatReconfigure = true;
            }
            else if (detectedDevice.Value.DoNotBootFlag != FuseDoNotBootFlag.BootOk)
            {
                return result;
            }

            try
            {
                Support.Logger.LogTimeStudyStart("Reconfigure");

                Channel channel = RatatoskProduct.CreateChannel(_CommunicationDevice, side);

                // The serial number is checked over a wired link only. It catches a different
                // instrument being plugged in since detection.
                if (!_CommunicationDevice.IsWireless)
                {
                    //Validate device.
                    ProductIdentificationItem storageLayout = HearingInstrument.DetectProductIdentification(channel);
                    if (storageLayout.SerialNumber != detectedDevice.Value.SerialNumber)
                    {
                        throw new DFuseException("Reconfigure failed. Device was replaced by user.", ExceptionSeverity.Warning);
                    }
                }
                HearingInstrument hearingInstrument = HearingInstrument.CreateHearingInstrument(reconfigureProduct.Driver.ToString());

                hearingInstrument.Connect(channel);

                //Set mute enable so new WNG will go to '0'
                if (hearingInstrument.Commands.ContainsKey("VolumeControl.SetMuteEnable"))
                {
                    hearingInstrument.Commands["VolumeControl.SetMuteEnable"].Execute(channel, new object[] { true });
                }

                //Stop the letter beeping.
                StopBeeping(channel, hearingInstrument);

                //Get as much as possible prior to invalidating SID.   
                LayoutItem doNotBootFlag = hearingInstrument.StorageLayout.LayoutItems[_DoNotBootFlagLayoutItemName];

                //Initialize new program if lowbat reconfigure.
                if (isLowBatReconfigure)
                {
                    HearingInstrumentProgram newProgram = hearingInstrument.Programs.CreateProgram(Ratatosk.Product.ProgramType.DfsInitialization);
                    if (newProgram != null)
                    {
                        // The init program resets the device's init data and is then discarded. It
                        // is not kept among the instrument's programs.
                        newProgram.Commands["DfsInitialization.ResetInitData"].Execute(channel, new object[] { hearingInstrument });
                        hearingInstrument.Programs.RemoveProgram(newProgram);
                    }

                    //Clear DoNotBoot flag. This ensures the account debits are counted!
                    //The account debits are passed on in the InfoSpace .fndd documents and they are moved over to the new Wegard code base. 
                    //However, since the device has been programmed and not been hard booted since the latest account debit was made - the 
                    //debit data is not yet available in the InfoSpace XML. The account debit data is thus not transfered to the DAF under
                    //the debit time-out period.
                    SetDoNotBootFlagWithRetry(channel, doNotBootFlag, 0x00);
                }

                progress = progress + 6;
                CyveZo.Fuse.Common.AsyncManager.UpdateProgress(progress,msg);

                bool configDataReadThrewException = false;
                try
                {
                    //Read hearingInstrument program from NVRAM to ensure that dependent aborts will be ok due
                    //to named changes depending on old or new serial number.
                    hearingInstrument.Read(channel);
                }
                catch (CyveZo.Ratatosk.Product.BlackboardException bex)
                {
                    // Read on the Blackboard is acutally throwing an exception from the LoadSelectiveConfigurins method
                    // Because of this the reconfiguration of the device fails leaving the device in a bricked state.  
                    // Most of the exceptions that are thrown are due to the Corfig and Vent Configurations
                    // A resulution that would just ignore theseexceptions is a quick solution that will prevent the Hi from being bricked. 
                    // the accepted error text from the process the error that is of concern and will throw indicates a problem in reading the 
                    // FullFitConfigurationDataItem.
                    string bexItem = bex != null? bex.InnerException.ToString() : string.Empty; 
                    // Only read failures involving the Corfig configuration are tolerated. Any
                    // other inner exception is thrown again.
                    if(!string.IsNullOrEmpty(bexItem) && !bexItem.Contains(_CorfigConfig))
                    {
                        // if the message is not about the Corfig Configuration possibly
                        throw bex;
                    }
                    //Exception either being vent or Corfig continue on 
                    configDataReadThrewException = true;
                }
                LayoutItem itemFithingSoftwareDataItem = null;
                if (configDataReadThrewException)
                {
                    var SLay = CyveZo.Ratatosk.Configuration.CreateInstance<StorageLayout>(
                                hearingInstrument.StorageLayout.StorageIdentifier.LayoutId);
                    // The fitting software item is taken from a new layout of the same id and read
                    // directly from the device. It holds the values that the failed read did not
                    // load, and it is written back after final programming.
                    itemFithingSoftwareDataItem = SLay.LayoutItems[_FittingSWDataItemLayoutName];
                    
                    //Get the fitting software item which is the last item that is part of the read process, but was not executed
                    //So the Cached data is still crrently in the HI and would be the value that we want to maintain during
                    //the transfer process.  If we don't do this we risk defaulting the device \
                    if (itemFithingSoftwareDataItem != null)
                    {
                        itemFithingSoftwareDataItem.Read(channel);
                    }
                    //continue on...not gracefully, or ideal, but we don't want to brick the hi either.
                }                    
                    
                foreach (HearingInstrumentProgram program in hearingInstrument.Programs)
                {
                    program.ReadProgram(channel);
                }

                // The configuration values are forced for the new product before it is programmed.
                // The vent is set to "None" when that is allowed, otherwise to "No Dome". Corfig
                // is set to "None".
                hearingInstrument.Program.Properties[_DeviceCalibrationSetupString].Value = reconfigureProduct.DefaultDeviceCalibrationValue;

                //this is a very half-way means of getting the configuration rectified so that it opens up...
                //...there is a post bwd issue with the device that could then open up and we need to 
                //have the device programmed here in NI. 
                if (hearingInstrument.Program.Properties[_VentConfig].AllowedValues.Contains("None"))
                    hearingInstrument.Program.Properties[_VentConfig].Value = "None";
                else if (hearingInstrument.Program.Properties[_VentConfig].AllowedValues.Contains("No Dome"))
                        hearingInstrument.Program.Properties[_VentConfig].Value = "No Dome";
                hearingInstrument.Program.Properties[_CorfigConfig].Value = "None";
               
                progress = progress + 6;
                CyveZo.Fuse.Common.AsyncManager.UpdateProgress(progress, msg);

                // Flag 0x01 is held during final programming and cleared only after the
                // identification and the fitting data have been written.
                SetDoNotBootFlagWithRetry(channel, doNotBootFlag, 0x01);
                hearingInstrument.FinalProgramming(channel);

                progress = progress + 6;
                CyveZo.Fuse.Common.AsyncManager.UpdateProgress(progress, msg);

                ProductIdentificationItem productIdentificationItem = GetProductIdentificationItem(side);
                productIdentificationItem.DeviceName = newDeviceName;

                // The date is written only for an instrument that already carries one, as in
                // ReconfigureDevices.
                if (date != DateTimeOffset.MinValue && productIdentificationItem.DateModified != DateTimeOffset.MinValue)
                {
                    productIdentificationItem.DateModified = date;
                }

                WriteLayoutItemWithRetry(channel, productIdentificationItem);
                if (itemFithingSoftwareDataItem != null)
                {
                    //If we read wide, throught the process then we still need to restore the fitting data item
                    //to the hearing instrument when we reconfigure.  restore that data to the HI because we never
                    //wrote it before.
                    WriteLayoutItemWithRetry(channel, itemFithingSoftwareDataItem);
                }
                SetDoNotBootFlagWithRetry(channel, doNotBootFlag, 0x00);

                progress = progress + 6;
                CyveZo.Fuse.Common.AsyncManager.UpdateProgress(progress, msg);

                //Must rename device on both the products passed in from the UI. The detected device might be different.
                //This is due to the NI that passes away the DetectedDevice objects on every getter request.
                RenameDetectedDeviceName(productIdentificationItem.SerialNumber, newDeviceName, productIdentificationItem.DateModified);
                // The cached detected device is rebuilt with the new name and a Normal flag, so
                // later calls see the reconfigured product.
                if (side == EarSide.RIGHT_EAR)
                {
                    RightFullDetectedDevice = this.GetFullDeviceInformation(productIdentificationItem, FuseDoNotBootFlag.BootOk);
                }
                else if (side == EarSide.LEFT_EAR)
                {
                    LeftFullDetectedDevice = GetFullDeviceInformation(productIdentificationItem, FuseDoNotBootFlag.BootOk);
                }

                result = CommunicationStatusMessage.Success;
            }
            finally
            {
                Support.Logger.LogTimeStudyEnd("Reconfigure","Reconfiguration done on " + side.ToString() + " side.");

                RatatoskInstrumentPrograms.ResetRunningProgramField(side);
            }

            return result;
        }

        #endregion

        #region Help functions

        private ObjectName GetString(string id)
        {
            return ConfigMan.Instance.StrServiceManager.GetString(id);
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest even integer, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        private int ConvertToInt(double value)
        {
            return Convert.ToInt32(value);
        }
        #endregion
    }
}
