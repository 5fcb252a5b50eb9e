/*
 * Keeps per-ear hearing instrument objects and one static communication device, and runs the
 * device operations built on them: creating instruments, clearing detection records, stopping
 * verification beeps, reading and setting the do-not-boot flag in NVRAM, writing layout items and
 * NVRAM pages with wireless retries, rebooting, locking, and driving the fitting dongle LEDs.
 * Per-side work goes through a Channel built from the static _CommunicationDevice, which
 * SetCommunicationDevice creates and RefreshCommunicationDevices sets back to null. The
 * _IsCommunicationRefreshNeeded flag links the pieces: while it is set, LED updates are skipped
 * and IsCommunicationDeviceAvailable refreshes and reselects the device by its remembered name.
 * Most failures go to ExceptionHandler or the log instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Common;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// Contains all fuse device access operations.
    /// </summary>
    public partial class DeviceManager : Interfaces.IDeviceManager
    {
        #region public
        /// <summary>
        /// This function will sets up the instrument details
        /// </summary>
        /// <param name="instrument">Instrument</param>
        /// <param name="side">Earside of the instrument</param>
        public void SetUpInstrumentSide(IRatatoskProduct instrument, EarSide side)
        {
            // Only a single ear is accepted, so NO_EARS, BOTH_EARS or a null instrument leave all
            // state unchanged; the cast assumes the product is a RatatoskProduct and throws
            // InvalidCastException for any other implementation.
            if (instrument != null && side != EarSide.NO_EARS && side != EarSide.BOTH_EARS)
            {
                HearingInstrument hearingInstrument = ((RatatoskProduct)instrument).HearingInstrument;
                if (hearingInstrument != null)
                {
                    ((RatatoskProduct)instrument).InstrumentSide = side;
                    // The side is written onto the product first, then the instrument is stored in
                    // that side's field, which is where GetHearingInstrument and StopBeeping look
                    // it up.
                    if (side == EarSide.RIGHT_EAR)
                    {
                        _RightHearingInstrument = null;
                        _RightHearingInstrument = hearingInstrument;
                    }
                    else if (side == EarSide.LEFT_EAR)
                    {
                        _LeftHearingInstrument = null;
                        _LeftHearingInstrument = hearingInstrument;
                    }
                }
            }
        }
        #endregion

        #region private

        #region creation methods
        /// <summary>  Destroys the hearing instrument  </summary>
        public void DestroyHI(EarSide side)
        {
            // Each ear in the given value is handled on its own, so a combined side value clears
            // both fields in one call.
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                _RightHearingInstrument = null;
            }

            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                _LeftHearingInstrument = null;
            }
        }

        /// <summary>  Clears the device information </summary>
        public void ClearDevice(EarSide side)
        {
            // For each requested ear this drops the entry in DetectedDevices, the full detected
            // device and the product identification item; Remove runs only when GetDetectedDevice
            // found an entry.
            DetectedDeviceInformation? detectedDeviceInformation = null;
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                detectedDeviceInformation = GetDetectedDevice(EarSide.RIGHT_EAR);
                if (detectedDeviceInformation.HasValue) DetectedDevices.Remove(detectedDeviceInformation.Value);
                RightFullDetectedDevice = null;
                _RightProductIdentificationItem = null;
            }
            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                detectedDeviceInformation = GetDetectedDevice(EarSide.LEFT_EAR);
                if (detectedDeviceInformation.HasValue) DetectedDevices.Remove(detectedDeviceInformation.Value);
                LeftFullDetectedDevice = null;
                _LeftProductIdentificationItem = null;
            }
            // The LED is reset for the same side even when nothing was removed;
            // FittingDongleSetLedStatus returns at once for NO_EARS or while a communication
            // refresh is pending.
            FittingDongleSetLedStatus(side, FittingDongleStatus.ConnectedHicHip);
        }

        /// <summary>  Gets the detected side  </summary>
        public EarSide GetDetectedSide()
        {
            // Starts from NO_EARS and merges in each side whose full detected device is set, so
            // with both set the result is the right side combined with the left, and with neither
            // it stays NO_EARS.
            EarSide side = EarSide.NO_EARS;
            if (RightFullDetectedDevice != null)
                side = side.GetCombinedSide(EarSide.RIGHT_EAR);
            if (LeftFullDetectedDevice != null)
                side = side.GetCombinedSide(EarSide.LEFT_EAR);
            return side;
        }

        /// <summary>
        /// Returns null for NO_EARS and BOTH_EARS, which is why StopBeeping splits BOTH_EARS into
        /// two single-side calls before it gets here.
        /// </summary>
        private HearingInstrument GetHearingInstrument(EarSide side)
        {
            if (side == EarSide.RIGHT_EAR)
            {
                return _RightHearingInstrument;
            }
            if (side == EarSide.LEFT_EAR)
            {
                return _LeftHearingInstrument;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the factory throws UnknownHearingInstrumentException: the exception
        /// details are logged and a critical DFuseException is passed to ExceptionHandler, but this
        /// method does not rethrow, so callers must check for null. Exceptions of other types pass
        /// through.
        /// </summary>
        private HearingInstrument CreateHearingInstrument(string driver)
        {
            HearingInstrument instrument = null;
            try
            {
                instrument = HearingInstrument.CreateHearingInstrument(driver);
            }
            catch (UnknownHearingInstrumentException ex)
            {
                Logger.LogData("/n Ratatosk returned message: InnerException = " + ex.InnerException, false);
                Logger.LogData("/n Ratatosk returned message: Message = " + ex.Message, false);
                Logger.LogData("/n Ratatosk returned message: Source = " + ex.Source, false);
                Logger.LogData("/n Ratatosk returned message: Data = " + ex.Data, false);
                ExceptionHandler.HandleException(ExceptionFactory.DFuseException(
                    "Failed to create " + driver + " instrument.", ExceptionSeverity.Critical, 0));
            }
            return instrument;
        }

        private HearingInstrument CreateHearingInstrument(Guid cdiID)
        {
            HearingInstrument instrument = null;
            try
            {
                // The driver name is looked up from the id through Configuration first; if that
                // lookup throws something other than UnknownHearingInstrumentException, it passes
                // through uncaught.
                instrument = HearingInstrument.CreateHearingInstrument(Configuration.FindNameFromId<HearingInstrument>(cdiID));
            }
            catch (UnknownHearingInstrumentException ex)
            {
                Logger.LogData("/n Ratatosk returned message: InnerException = " + ex.InnerException, false);
                Logger.LogData("/n Ratatosk returned message: Message = " + ex.Message, false);
                Logger.LogData("/n Ratatosk returned message: Source = " + ex.Source, false);
                Logger.LogData("/n Ratatosk returned message: Data = " + ex.Data, false);

                ExceptionHandler.HandleException(ExceptionFactory.DFuseException("Failed to create " + cdiID.ToString() + " instrument.", ExceptionSeverity.Critical, 0));
            }
            return instrument;
        }

        /// <summary>
        /// The product is built with side NO_EARS and is not stored in either side field; null is
        /// returned when the instrument could not be created.
        /// </summary>
        private IRatatoskProduct CreateRatatoskProduct(string driver)
        {
            HearingInstrument hearingInstrument = CreateHearingInstrument(driver);
            if (hearingInstrument != null)
            {
                return (IRatatoskProduct)new RatatoskProduct(EarSide.NO_EARS, hearingInstrument, driver);
            }
            return null;
        }

        /// <summary>
        /// The side field gets the instrument even when it is null. A side other than left or right
        /// is reported as critical, but a product is still built and returned, possibly around a
        /// null instrument.
        /// </summary>
        private IRatatoskProduct CreateRatatoskProduct(EarSide side, string driver)
        {
            HearingInstrument instrument = CreateHearingInstrument(driver);
            if (side == EarSide.RIGHT_EAR)
            {
                _RightHearingInstrument = instrument;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                _LeftHearingInstrument = instrument;
            }
            else
            {
                ExceptionHandler.HandleException(ExceptionFactory.DFuseException("Unexpected EarSide Value", ExceptionSeverity.Critical, 0));
            }

            return (IRatatoskProduct)new RatatoskProduct(side, instrument, driver);
        }

        /// <summary>
        /// Unlike the string overload, this returns null when the instrument is missing, and it
        /// takes the driver name from the instrument's trimmed DeviceName instead of a caller
        /// value.
        /// </summary>
        private IRatatoskProduct CreateRatatoskProduct(EarSide side, Guid cdiID)
        {
            HearingInstrument instrument = CreateHearingInstrument(cdiID);
            if (side == EarSide.RIGHT_EAR)
            {
                _RightHearingInstrument = instrument;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                _LeftHearingInstrument = instrument;
            }
            else
            {
                ExceptionHandler.HandleException(ExceptionFactory.DFuseException("Unexpected EarSide Value", ExceptionSeverity.Critical, 0));
            }
            if (instrument != null)
            {
                return (IRatatoskProduct)new RatatoskProduct(side, instrument, instrument.DeviceName.Trim());
            }
            return null;
        }
        #endregion
        #region Beeping

        /// <summary>
        /// BOTH_EARS recurses once per ear, and each call has its own try, so a failure on the
        /// right ear is handled and the left ear is still tried.
        /// </summary>
        private void StopBeeping(EarSide side)
        {
            if (side == EarSide.BOTH_EARS)
            {
                StopBeeping(EarSide.RIGHT_EAR);
                StopBeeping(EarSide.LEFT_EAR);
            }
            else
            {
                try
                {
                    HearingInstrument hearingInstrument = this.GetHearingInstrument(side);
                    // Only a stored, connected instrument is contacted; a side with no instrument
                    // or a disconnected one is skipped without error.
                    if (hearingInstrument != null && hearingInstrument.IsConnected)
                    {
                        // A fresh channel is built for each call from the shared static
                        // communication device.
                        Channel channel = RatatoskProduct.CreateChannel(DeviceManager._CommunicationDevice, side);
                        this.StopBeeping(channel, hearingInstrument);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }

        private void StopBeeping(Channel channel, HearingInstrument hi)
        {
            // Only the first program of type VerificationProgram is used; an instrument without
            // one is left alone.
            HearingInstrumentProgram instrumentProgram = hi.Programs.FirstOrDefault<HearingInstrumentProgram>((Func<HearingInstrumentProgram, bool>)(p => p.ProgramType == ProgramType.VerificationProgram));

            if (instrumentProgram != null)
            {
                // isDone starts true, so when the query command is absent the stop command is
                // never sent; stop runs only when the query exists and reports that beeping is not
                // done.
                bool isDone = true;
                if (instrumentProgram.Commands.ContainsKey(DeviceManager._IsDoneBeepingCommand))
                {
                    isDone = (bool)instrumentProgram.Commands[DeviceManager._IsDoneBeepingCommand].Execute(channel);
                }
                if (!isDone && instrumentProgram.Commands.ContainsKey(DeviceManager._StopBeepingCommand))
                {
                    instrumentProgram.Commands[DeviceManager._StopBeepingCommand].Execute(channel);
                }
            }
        }
        #endregion

        #region DoNotBootFlag

        private StorageLayout ReadStorageLayout(Channel channel)
        {
            // The storage layout type is chosen from the identifier read quickly over the channel,
            // and Configuration builds the matching instance.
            return Configuration.CreateInstance<StorageLayout>(StorageIdentifier.FastRead(channel));
        }

        private LayoutItem ReadDoNotBootFlagLayoutItem(Channel channel)
        {
            // The whole storage layout is read again on every call of this overload.
            StorageLayout storageLayout = ReadStorageLayout(channel);
            return ReadDoNotBootFlagLayoutItem(channel, storageLayout);
        }

        private LayoutItem ReadDoNotBootFlagLayoutItem(Channel channel, StorageLayout storageLayout)
        {
            // The item is found by name in the layout and then filled from the device, so the
            // returned item holds current NVRAM contents.
            LayoutItem doNotBootFlagLayoutItem = storageLayout.LayoutItems[_DoNotBootFlagLayoutItemName];
            doNotBootFlagLayoutItem.Read(channel);
            return doNotBootFlagLayoutItem;
        }

        private ProductIdentificationItem ReadProductIdentificationItem(Channel channel)
        {
            // This overload asks HearingInstrument to detect the identification over the channel;
            // the overload below reads the item defined by an already known layout.
            ProductIdentificationItem productIdentificationItem = HearingInstrument.DetectProductIdentification(channel);
            return productIdentificationItem;
        }

        private ProductIdentificationItem ReadProductIdentificationItem(Channel channel, StorageLayout storageLayout)
        {
            ProductIdentificationItem productIdentificationItem = storageLayout.ProductIdentificationItem;
            productIdentificationItem.Read(channel);
            return productIdentificationItem;
        }

        private void SetDoNotBootFlag(Channel channel, FuseDoNotBootFlag flag)
        {
            // This is a read-modify-write: the current flag word is read from the device, the
            // requested bits are ORed in, and bits already set are kept.
            LayoutItem doNotBootFlagLayoutItem = ReadDoNotBootFlagLayoutItem(channel);

            FuseDoNotBootFlag oldFlags = (FuseDoNotBootFlag)doNotBootFlagLayoutItem.GetInt16(0);
            // Writes only when some requested bit is missing. Example: stored 0x0001 and flag
            // 0x0002 give (0x0001 & 0x0002) = 0, which differs from 0x0002, so 0x0003 is written;
            // if 0x0003 were stored, nothing is written.
            if ((oldFlags & flag) != flag)
            {
                FuseDoNotBootFlag newFlags = oldFlags | flag;
                int startAddress = doNotBootFlagLayoutItem.StartAddress;
                // The new value is written as two bytes in the platform's byte order at the item's
                // start address, straight to the NVRAM area rather than through the layout item.
                byte[] data = BitConverter.GetBytes((short)newFlags);

                Logger.LogDebugData($"RAT - Setting DoNotBootFlag {channel.Side} to {(short)newFlags}", false);
                channel.Write(_NvramName, startAddress, data);
            }
        }

        private void SetDoNotBootFlagWithRetry(Channel channel, LayoutItem doNotBootFlagLayoutItem, short reason)
        {
            // Unlike SetDoNotBootFlag, this replaces the first 16-bit word with the reason instead
            // of ORing bits into it, then writes through the wireless retry path.
            doNotBootFlagLayoutItem.SetData(0, reason);
            WriteLayoutItemWithRetry(channel, doNotBootFlagLayoutItem);
        }

        /// <summary>
        /// The instrument on the side with its do-not-boot flag read (a wired probe of a side that
        /// detection did not find): a node of its product identification, or null with no instrument there.
        /// </summary>
        private FittingNetworkNode GetProdIdForDoNotBootFlagDeviceUpdate(EarSide side, ref FuseDoNotBootFlag doNotBootFlag)
        {
            try
            {
                // The flag is assigned before the identification read, so the caller's variable
                // holds the detected flag even when that read fails; if the flag read itself
                // throws, the caller's value is left as it was.
                doNotBootFlag = DetectDoNotBootFlag(side);
                var productIdentification = ReadProductIdentificationItem(RatatoskProduct.CreateChannel(_CommunicationDevice, side));
                // Any exception in either read is logged and turned into a null result, so a side
                // with no instrument does not stop the caller.
                return productIdentification == null ? null : new FittingNetworkNode(productIdentification);
            }
            catch (Exception ex)
            {
                Logger.LogData("No instrument read on the " + side + " side: " + ex.Message, false);
                return null;
            }
        }

        private FuseDoNotBootFlag DetectDoNotBootFlag(EarSide side)
        {
            FuseDoNotBootFlag doNotBootFlag = FuseDoNotBootFlag.BootOk;
            var channel = RatatoskProduct.CreateChannel(_CommunicationDevice, side);
            doNotBootFlag = (FuseDoNotBootFlag)ReadDoNotBootFlagLayoutItem(channel).GetInt16(0);
            // Any stored value at or above IllegalValue is treated as DeviceUpdate, so an
            // out-of-range word still leads to the update path instead of being passed on.
            if ((int)doNotBootFlag >= (int)FuseDoNotBootFlag.IllegalValue)
            {
                // Force Error
                doNotBootFlag = FuseDoNotBootFlag.DeviceUpdate;
                Logger.LogDebugData($"RAT - CORRUPT DoNotBootFlag detected {channel.Side} treating it as {(short)doNotBootFlag}", false);
            }
            return doNotBootFlag;
        }

        private bool CheckDoNotBootFlag(Channel channel, int address)
        {
            // Reads the two raw bytes at the given address and reports true for any value other
            // than BootOk, with no check against IllegalValue.
            byte[] data = new byte[2];
            channel.Read(_NvramName, address, data);
            return BitConverter.ToInt16(data, 0) != (int)FuseDoNotBootFlag.BootOk;
        }
        #endregion

        #region Write / Read

        /// <summary>
        /// The first attempt runs once on any channel; on failure, retries are tried only for
        /// wireless devices, and if they fail, throw rethrows the first exception with its stack
        /// trace kept.
        /// </summary>
        private void WriteLayoutItemWithRetry(Channel channel, LayoutItem layoutItem)
        {
            try
            {
                Logger.LogData("Writing layout item-->" + layoutItem.DisplayName, false);
                layoutItem.Write(channel);
                return;
            }
            catch (Exception ex)
            {
                bool succeed = RetryWirelessWriteLayoutItem(channel, layoutItem, ex.Message);

                if (!succeed)
                    throw;
            }
        }

        private bool RetryWirelessWriteLayoutItem(Channel channel, LayoutItem layoutItem, string errorMessage)
        {
            bool succeed = false;

            // A wired device returns false at once, so its caller rethrows the original error.
            if (channel.Device.IsWireless)
            {
                Logger.LogData("Failed: " + errorMessage, false);
                // skip first try which failed..
                for (int i = 2; i <= 6; i++) // retry 5 times
                {
                    try
                    {
                        Logger.LogData("Write layout item " + layoutItem.DisplayName + " failed. Trying again...", false);
                        // Try to reestablish wireless connection
                        this.ReestablishWirelessConnection(channel);

                        layoutItem.Write(channel); // Will throw again if there still is a problem
                        Logger.LogData("Write layout item succeeded after " + i + " attempts!", false);
                        succeed = true;
                    }
                    catch (Exception ex2)
                    {
                        Logger.LogData("Failed: " + ex2.Message, false);
                    }

                    if (succeed)
                        break;
                }
            }

            return succeed;
        }

        private void WritePageWithRetry(Channel channel, int pageNumber, NvramPage page)
        {
            // The absolute address is the page index times the page size plus the page offset.
            // Example: if _PageSize were 256, page 3 with offset 16 gives 3 * 256 + 16 = 784.
            int address = pageNumber * _PageSize + page.Offset;
            try
            {
                Logger.LogTimeStudyStart("WriteFDI: WritePage");
                channel.Write(_NvramName, address, page.Data);
                return;
            }
            catch (Exception ex)
            {
                bool succeed = RetryWirelessWritePage(channel, address, page.Data, ex.Message);

                if (!succeed)
                    throw;
            }
            finally
            {
                // The finally block ends the timing in every case, so the logged time includes any
                // wireless retries and failed writes.
                Logger.LogTimeStudyEnd("WriteFDI: WritePage", "Time to Write NVRAM Page " + pageNumber + " (" + page.Data.Length + " bytes)");
            }
        }

        private bool RetryWirelessWritePage(Channel channel, int address, byte[] pageData, string message)
        {
            bool succeed = false;
            // Same scheme as the layout-item retry: wired devices fail at once, wireless ones get
            // up to five more writes of the same bytes to the same address, with the connection
            // re-established before each.
            if (channel.Device.IsWireless)
            {
                Logger.LogData("Failed: " + message, false);
                // skip first try which failed..
                for (int i = 2; i <= 6; i++) // retry 5 times
                {
                    try
                    {
                        Logger.LogData("Write NVRAM Page failed. Trying again...", false);
                        // Try to reestablish wireless connection
                        this.ReestablishWirelessConnection(channel);

                        channel.Write(_NvramName, address, pageData); // Will throw again if there still is a problem
                        Logger.LogData("Write NVRAM Page succeeded after " + i + " attempts!", false);
                        succeed = true;
                    }
                    catch (Exception ex2)
                    {
                        Logger.LogData("Failed: " + ex2.Message, false);
                    }

                    if (succeed)
                        break;
                }
            }

            return succeed;
        }
        #endregion

        #region Battery

        private CommunicationStatusMessage CheckLowBat(Channel channel, HearingInstrument hearingInstrument)
        {
            // Only Success or BatteryLow is ever returned; a missing battery command leaves
            // Success, and any exception is swallowed, returning whatever status was set before
            // it.
            CommunicationStatusMessage status = CommunicationStatusMessage.Success;
            try
            {
                if (hearingInstrument.Commands.ContainsKey("LowBatHandler.IsBatteryOk"))
                {
                    bool IsBatteryOk = (bool)hearingInstrument.Commands["LowBatHandler.IsBatteryOk"].Execute(channel);
                    if (!IsBatteryOk)
                    {
                        status = CommunicationStatusMessage.BatteryLow;
                        Logger.LogData("Warning: Battery is low!", false);
                    }
                    else
                    {
                        Logger.LogData("Battery is ok.", false);
                    }
                }
                else
                {
                    Logger.LogData("Warning: OS command for testing battery level does not exist.", false);
                }
            }
            catch
            {
            }
            return status;
        }
        #endregion
        #endregion

        #region public
        /// <summary>  Gets device booted </summary>
        public static bool DeviceBooted { get; private set; }

        internal static CommunicationDevice GetCommunicationDevice()
        {
            return _CommunicationDevice;
        }

        internal static string GetCommunicationDeviceId()
        {
            // Returns null when no communication device has been created.
            string commDeviceId = null;
            if (_CommunicationDevice != null)
            {
                commDeviceId = _CommunicationDevice.CommunicationDeviceId.DeviceName;
            }//just in case, should not happen.

            return commDeviceId;
        }

        /// <summary>
        /// Locks only a lockable device that is not locked yet; a null device also returns Success,
        /// and any exception becomes DeviceCommunicationFail.
        /// </summary>
        internal static CommunicationStatusMessage LockCommDevice()
        {
            try
            {
                if (_CommunicationDevice != null)
                {
                    if (_CommunicationDevice.IsLockable)
                    {
                        if (!_CommunicationDevice.IsLocked)
                        {
                            Logger.LogDebugData("DeviceManager LockCommunicationDevice", false);
                            _CommunicationDevice.LockDevice();
                        }//lock
                    }//locable
                }//just in case, should not happen.

            }//try
            catch (Exception)
            {
                return CommunicationStatusMessage.DeviceCommunicationFail;
            }//catch
            return CommunicationStatusMessage.Success;
        }//func

        /// <summary>
        /// Mirror of LockCommDevice: unlocks only a lockable device that is locked, and maps any
        /// exception to DeviceCommunicationFail.
        /// </summary>
        internal static CommunicationStatusMessage UnlockCommDevice()
        {
            try
            {
                if (_CommunicationDevice != null)
                {
                    if (_CommunicationDevice.IsLockable)
                    {
                        if (_CommunicationDevice.IsLocked)
                        {
                            Logger.LogDebugData("DeviceManager UnlockCommunicationDevice", false);
                            _CommunicationDevice.UnLockDevice();
                        }//lock
                    }//locable

                }//just in case, should not happen.

            }//try
            catch (Exception)
            {
                return CommunicationStatusMessage.DeviceCommunicationFail;
            }//catch

            return CommunicationStatusMessage.Success;
        }//func

        public CommunicationStatusMessage UnlockCommunicationDevice()
        {
            return UnlockCommDevice();
        }//func

        public CommunicationStatusMessage LockCommunicationDevice()
        {
            return LockCommDevice();
        }//func

        /// <summary>
        /// A previous device named "NoahLink" skips the refresh entirely, but the finally block
        /// still clears the refresh flag.
        /// </summary>
        private void RefreshAndSetCommunicationDevices()
        {
            var communicationDeviceName = String.Empty;
            try
            {
                // skip refresh for some circumstances
                if (_PreviousUsedCommunicatonDeviceName == "NoahLink")
                {
                    return;
                }//if

                // The name is taken before RefreshCommunicationDevices sets _CommunicationDevice
                // to null, so the same device can be selected again by name afterwards.
                communicationDeviceName = _CommunicationDevice != null ? _CommunicationDevice.CommunicationDeviceId.Name : _PreviousUsedCommunicatonDeviceName;
                RefreshCommunicationDevices();
                // Tells SetCommunicationDevice that a refresh happened, so it can reset the
                // dongle's opened state when it creates the new device.
                _WasRefreshedCommunicationDevices = true;
                SetCommunicationDevice(communicationDeviceName);
            }//try
            finally
            {
                // The flag is cleared on every path; there is no catch, so exceptions still reach
                // the caller after this runs.
                _IsCommunicationRefreshNeeded = false;
            }//finally
        }

        /// <summary>
        /// Verify if the device is available before any operation
        /// </summary>
        /// <returns>Device available or not</returns>
        public bool IsCommunicationDeviceAvailable()
        {
            bool deviceAvaliable = true;
            // Without a pending refresh the device counts as available. With one, it is available
            // only if a device was reselected with the same name; the flag stays set while no
            // device exists. Example: previous name "Hipro:0" and no device after the refresh
            // gives false and keeps the flag true.
            if (_IsCommunicationRefreshNeeded)
            {
                var previousDevice = _CommunicationDevice != null ? _CommunicationDevice.CommunicationDeviceId.Name : _PreviousUsedCommunicatonDeviceName;
                RefreshAndSetCommunicationDevices();
                _IsCommunicationRefreshNeeded = _CommunicationDevice == null;
                deviceAvaliable = _CommunicationDevice != null && _CommunicationDevice.CommunicationDeviceId.Name == previousDevice;
            }

            return deviceAvaliable;
        }

        /// <summary>
        /// Verify if a refresh of the communication device is needed
        /// </summary>
        /// <returns>True of false if the communication device should be refreshed</returns>
        public bool VerifyCommunicationDevice()
        {
            // The result is the pending-refresh flag.
            bool shouldRefreshCommDevice = _IsCommunicationRefreshNeeded;
            if (_IsCommunicationRefreshNeeded && _CommunicationDevice != null)
            {
                shouldRefreshCommDevice = true;
            }
            return shouldRefreshCommDevice;
        }

        /// <summary>  Refreshes  </summary>
        public void RefreshCommunicationDevices(bool clearNodeCache = false)
        {
            // The current device reference is dropped, so the next SetCommunicationDevice call
            // always creates a new device.
            Channel.RefreshAvailableDevices();
            _CommunicationDevice = null;
            if (clearNodeCache)
                ClearDiscoveredNodeCache();
        }

        /// <summary>
        ///     Call this method clear the node discovered in Noah Link networks
        /// </summary>
        public void ClearDiscoveredNodeCache()
        {
            // Only a non-null, non-empty cache is cleared.
            if (_NodeCache != null && _NodeCache.Count > 0)
            {
                _NodeCache.Clear();
            }
        }

        /// <summary>
        /// Sets the communication device using the device information from ratatosk.
        /// </summary>
        /// <param name="communicationDeviceName">The name of the communication device.</param>
        public void SetCommunicationDevice(string communicationDeviceName)
        {
            try
            {
                // A plain "Hipro" name is mapped to "Hipro:0" when that entry is available.
                if (communicationDeviceName == "Hipro" && Channel.AvailableDevices.ContainsKey("Hipro:0"))
                    communicationDeviceName = "Hipro:0";

                var comId = new CommunicationDeviceId(communicationDeviceName);

                // rescan if the device is not in the list
                if (!Channel.AvailableDevices.ContainsKey(comId.Name))
                {
                    Logger.LogData("  ***** if not in List then rescan one more time: RefreshCommunicationDevices()  - Creating Communication Device: " + communicationDeviceName, false);
                    // Only one rescan is made; it also sets the current device to null, so a
                    // device found afterwards is created fresh.
                    RefreshCommunicationDevices();
                }//if
                if (Channel.AvailableDevices.ContainsKey(comId.Name))
                {
                    // An existing device with the same name is kept, so the discovery handlers are
                    // added once per created device rather than on every call.
                    if (_CommunicationDevice == null || (_CommunicationDevice.CommunicationDeviceId.Name != comId.Name))
                    {
                        Logger.LogData("Creating Communication Device: " + communicationDeviceName, false);
                        _CommunicationDevice = CommunicationDevice.CreateDevice(comId);
                        // The discovery events are the communication device's own in this version.
                        _CommunicationDevice.NetworkNodeDiscoveredHandler += HearingInstrument_NetworkNodeDiscoveredHandler;
                        _CommunicationDevice.NetworkDiscoveryProgressHandler += HearingInstrument_NetworkDiscoveryProgressHandler;
                        _CommunicationDevice.NetworkDiscoveryCompletedHandler += HearingInstrument_NetworkDiscoveryCompletedHandler;
                        // The refresh marker is consumed once; after a refresh a FittingDongle
                        // named "FittingDongle:0" is marked as not opened, so the next LED update
                        // opens it again.
                        if (_WasRefreshedCommunicationDevices)
                        {
                            _WasRefreshedCommunicationDevices = false;
                            if ((_CommunicationDevice.CommunicationDeviceId.Name == "FittingDongle:0") && (_CommunicationDevice is FittingDongle))
                            {
                                // Change setting to tell dongle is not opened
                                _FittingDongleOpened = false;
                                FittingDongleSetLedStatus(EarSide.BOTH_EARS, FittingDongleStatus.ConnectedHicHip);
                            }//if
                        }//if
                        // Remembered so that refresh and availability checks can reselect this
                        // device by name while _CommunicationDevice is null.
                        _PreviousUsedCommunicatonDeviceName = _CommunicationDevice.CommunicationDeviceId.Name;
                    }//if
                }//if
            }//try
            catch (Exception ex)
            {
                // Failures are reported rather than thrown, so callers may find
                // _CommunicationDevice still null afterwards.
                ExceptionHandler.HandleException(ex);
            }//catch
        }//func
        #endregion

        #region private
        private void RebootDevice(EarSide side, BootType bootType)
        {
            // Only a single ear can be booted; combined or empty sides return before any timing
            // starts.
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
                return;
            Logger.LogTimeStudyStart("booting Device");
            try
            {
                Channel channel = null;
                channel = RatatoskProduct.CreateChannel(_CommunicationDevice, side);
                // Boot errors go to ExceptionHandler, and the finally block logs the boot time
                // even after a failure.
                channel.Boot(bootType);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                Logger.LogTimeStudyEnd("booting Device", string.Format("Booting Device on {0} Side", side == EarSide.RIGHT_EAR ? "Right" : "Left"));
            }
        }

        public void RebootDevices(EarSide side, bool forceDspRunning = false)
        {
            // Without a communication device nothing is booted and DeviceBooted is not touched.
            if (_CommunicationDevice == null)
            {
                return;
            }//if

            try
            {
                DeviceBooted = true;
                BootType bootType = BootType.DspStopped;

                // Wireless devices, or a forced request, boot with the DSP running; other devices
                // boot with it stopped.
                if (_CommunicationDevice.IsWireless | forceDspRunning)
                {
                    bootType = BootType.DspRunning;
                }

                // The left ear is booted before the right; each RebootDevice call handles its own
                // errors, so one failing side does not skip the other.
                if (side.ContainsSide(EarSide.LEFT_EAR))
                {
                    RebootDevice(EarSide.LEFT_EAR, bootType);
                }

                if (side.ContainsSide(EarSide.RIGHT_EAR))
                {
                    RebootDevice(EarSide.RIGHT_EAR, bootType);
                }
                // The LED reset uses the requested side, and BOTH_EARS is expanded into one call
                // per ear.
                FittingDongleSetLedStatus(side, FittingDongleStatus.ConnectedHicHip);
            }//try
            finally
            {
                DeviceBooted = false;
            }//finally
        }
        #endregion

        #region public
        /// <summary>
        /// The fitting dongle, when it is the communication device in use.
        /// </summary>
        private static FittingDongle GetFittingDongle()
        {
            // Null when no device exists or the device is of another type, and the dongle helpers
            // below then do nothing.
            return _CommunicationDevice as FittingDongle;
        }

        /// <summary>
        /// Sets the state of the connect LED.
        /// </summary>
        public void FittingDongleConnect()
        {
            // All exceptions are swallowed without logging.
            try
            {
                FittingDongle dongle = GetFittingDongle();
                if (dongle != null)
                {
                    // Turn on both Ear Mark LED's
                    dongle.SetLedSignal(Airlink2LedSignal.EarMarkOn, Side.Right);
                    dongle.SetLedSignal(Airlink2LedSignal.EarMarkOn, Side.Left);
                }
            }//try
            catch { }
        }//func

        /// <summary>  Sets the state of the disconnect LED.  </summary>
        public void FittingDongleDisconnect()
        {
            try
            {
                Logger.LogData("Diconnecting Communication Devices", false);
                // Turn off both Ear Mark LED's
                var dongle = GetFittingDongle();
                // The dongle branch turns the LEDs off, unlocks and closes the dongle.
                if (dongle != null)
                {
                    dongle.SetLedSignal(Airlink2LedSignal.Off);
                    dongle.UnLockDevice();
                    dongle.Close();
                }


                // Any device that is not wireless is then unlocked and closed as well, while a
                // wireless device that is not a dongle is left open.
                if (_CommunicationDevice != null )
                {
                    if (_CommunicationDevice.IsWireless == false)
                    {
                        _CommunicationDevice.UnLockDevice();
                        _CommunicationDevice.Close();
                    }//if
                }//if
                
            }//try
            catch (Exception e)
            {
                Logger.LogData("Diconnecting Communication Devices failed: " + e.Message, false);
            }//catch
        }//func

        /// <summary>  Fitting dongle enter test mode  </summary>
        public void FittingDongleEnterTestMode()
        {
            try
            {
                FittingDongle dongle = GetFittingDongle();
                if (dongle != null)
                {
                    
                    dongle.SetLedSignal(Airlink2LedSignal.TestMode);
                }
            }//try
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }//catch
        }//func

        /// <summary>  Fitting dongle leave test mode  </summary>
        public void FittingDongleLeaveTestMode()
        {
            try
            {
                FittingDongle dongle = GetFittingDongle();
                if (dongle != null)
                {
                    dongle.SetLedSignal(Airlink2LedSignal.Jallerix2ActProgramOn);
                }
            }//try
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }//catch
        }//func

        /// <summary>  Sets the led status to the new value  </summary>
        /// <param name="earSide">side</param>
        /// <param name="status">new status</param>
        public void FittingDongleSetLedStatus(EarSide earSide, FittingDongleStatus status)
        {
            // NO_EARS and a pending refresh both return before the device is touched, so a device
            // that may be stale never gets LED commands.
            if (earSide == EarSide.NO_EARS)
                return;
            if (_IsCommunicationRefreshNeeded)
                return;
            // BOTH_EARS is split into one call per ear except for Idle, which falls through as one
            // call because its signal takes no side.
            if (earSide == EarSide.BOTH_EARS && status != FittingDongleStatus.Idle)
            {
                FittingDongleSetLedStatus(EarSide.RIGHT_EAR, status);
                FittingDongleSetLedStatus(EarSide.LEFT_EAR, status);
                return;
            }

            try
            {
                FittingDongle dongle = _CommunicationDevice as FittingDongle;
                if (dongle != null)
                {
                    Side side;

                    // Any side other than RIGHT_EAR maps to Left; only BOTH_EARS with Idle can get
                    // here without a single side, and that signal is sent without one.
                    if (earSide == EarSide.RIGHT_EAR)
                        side = Side.Right;
                    else
                        side = Side.Left;

                    Airlink2LedSignal signal = Airlink2LedSignal.EarMarkSlowBlink;
                    switch (status)
                    {
                        case FittingDongleStatus.Idle:
                            signal = Airlink2LedSignal.Jallerix2ActProgramOn;
                            break;
                        case FittingDongleStatus.DetectingNahDspo:
                            signal = Airlink2LedSignal.TestModeSlowBlink;
                            break;
                        case FittingDongleStatus.DetectedDevice:
                            signal = Airlink2LedSignal.EarMarkSlowBlink;
                            break;
                        case FittingDongleStatus.FirmwareReadWriteAction:
                            signal = Airlink2LedSignal.ChargeMarkOn;
                            break;
                        case FittingDongleStatus.ConnectedHicHip:
                            signal = Airlink2LedSignal.EarMarkOn;
                            break;
                        default:
                            // Thrown inside the try, so an unknown status ends up in
                            // ExceptionHandler rather than at the caller.
                            throw new DFuseException("Unknown fitting dongle status.", ExceptionSeverity.Negligible);
                    }//switch
                    // The dongle is opened lazily on the first LED update and stays marked open
                    // until SetCommunicationDevice resets the flag after a refresh.
                    if (!_FittingDongleOpened)
                    {
                        dongle.Open();
                        _FittingDongleOpened = true;
                    }//if

                    // Dongles of other types are still opened but receive no LED signal.
                    if (dongle.AirlinkType == Airlink.Airlink2) //old dongles don't support side
                    {
                        if (signal == Airlink2LedSignal.Jallerix2ActProgramOn)
                        {  //signal doesn't support Side specification in the API
                            dongle.SetLedSignal(signal);
                        }//if
                        else
                        {
                            dongle.SetLedSignal(signal, side);
                        }//else
                    }//if
                }//if
            }//try
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }//catch
        }//func

        /// <summary>
        /// Gets the fitting dongle version number.
        /// </summary>
        /// <returns>Fitting dongle firmware version number.</returns>
        public string FittingDongleGetVersion()
        {
            try
            {
                // An empty string is returned when there is no dongle or reading the version
                // throws.
                var dongle = GetFittingDongle();
                if (dongle != null)
                    return dongle.Version.ToString();
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the fitting dongle type.
        /// </summary>
        /// <returns>Integer for the type of dongle.  1 is USB; 2 is AirLink2.</returns>
        public int FittingDongleGetType()
        {
            // 1 is the result when there is no dongle, the dongle is not Airlink2, or an exception
            // occurs; only an Airlink2 dongle returns that enum's integer value.
            int dongleType = 1;
            try
            {
                var dongle = GetFittingDongle();
                if (dongle != null && (dongle.AirlinkType == Airlink.Airlink2))
                    dongleType = (int)Airlink.Airlink2;
            }
            catch
            {
            }
            return dongleType;
        }
        #endregion
    }//class
}//namespace
