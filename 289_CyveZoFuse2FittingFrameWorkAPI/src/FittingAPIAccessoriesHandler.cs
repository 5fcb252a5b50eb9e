/*
 * Keeps the session's accessory list in step with the left and right active products. It pairs and
 * unpairs entries through the device accessories service, re-reads them from the devices, sets
 * each entry's support flag from the product store, and writes the list back to connected wireless
 * products. PairAccessories marks one slot with a pairing action and starts pairing with a device
 * call chosen by accessory type. It then refreshes the list and works out a status from the paired
 * entries and from flags set by the discovery callback and StopPairing. RefreshAccessories
 * replaces Session.Accessories and gives each active product its own collection.
 * CheckResetAccessories stores a serial-number and network-address decision in
 * SessionAccessoriesStatus.
 */
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Session, DeviceManager and FittingFramework come from FittingAPIBase. The device services
    /// are fetched once, in the constructor, and kept for the handler's lifetime.
    /// </summary>
    internal class FittingAPIAccessoriesHandler : FittingAPIBase, IFittingAPIAccessoriesHandler
    {
        private const int ACCESSORY_UNPAIRED = 0;
        private const int ACCESSORY_INVALID = -1;
        private const int BLE_CLEAN_NONE = -1;
        private const int BLE_CLEAN_ALL = 0;
        private const bool APOLLO_TV_STREAMING_DEFAULT = false;
        private const bool APOLLO_MULT_IMIC_STREAMING_DEFAULT = true;
        /// <summary>
        /// These four types are spouse microphone types, and IsLegacyStreamerAccessory also counts
        /// them as legacy streamers. Filtering by LegacyStreamer in pairing, unpairing and
        /// discovery therefore matches them too.
        /// </summary>
        private readonly List<FuseAccessoryType> _SpouseMicrophoneTypes = new()
        { FuseAccessoryType.SpouseRemoteControl, FuseAccessoryType.SpouseMicrophone, FuseAccessoryType.SpouseMultiMicrophone,  FuseAccessoryType.MultiChannelRemote };

        /// <summary>
        /// PairAccessories sets this before it subscribes to discovery, and
        /// OnAccessoryDiscoveredAsync reads it to decide whether a discovered accessory matches the
        /// request.
        /// </summary>
        private FuseAccessoryType _AccessoryTypeFilter;
        /// <summary>
        /// The discovery callback sets this when it receives a null or non-matching accessory.
        /// PairAccessories then reports failure whatever else happened.
        /// </summary>
        private bool _PairingAborted = false;
        /// <summary>
        /// The discovery callback sets this on every call. A user cancel counts as failure only
        /// when no discovery arrived before it.
        /// </summary>
        private bool _AccessoryDetected = false;

        #region Propreties
        public event AccessoryDiscoveredHandler AccessoryDiscovered;

        /// <summary>
        /// Only CheckResetAccessories writes this within this class, and it stays NotSet until that
        /// method reaches a decision.
        /// </summary>
        internal AccessoriesStatus SessionAccessoriesStatus { get; set; } = AccessoriesStatus.NotSet;
        private IDeviceAccessories DeviceAccessories { get; set; }
        private IDeviceReset DeviceReset { get; set; }
        private IDeviceSession DeviceSession { get; set; }
        /// <summary>
        /// These casts use as, so each property is null when the framework holds another
        /// implementation. ConnectionHandler and HostHandler also dereference FittingFramework
        /// without a null check.
        /// </summary>
        private FittingAPIConnectionHandler ConnectionHandler => FittingFramework.Connection as FittingAPIConnectionHandler;
        private FittingAPISessionPropertiesHandler SessionsHandler => FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;
        private FittingAPIConnectionValidation ConnectionValidation => FittingFramework?.ConnectionValidation as FittingAPIConnectionValidation;
        private FittingAPIHostHandler HostHandler => FittingFramework.HostHandler as FittingAPIHostHandler;

        /// <summary>
        /// StopPairing sets this, and each PairAccessories call clears it again at its start.
        /// </summary>
        public bool PairingUserCancelled { get; private set; } = false;

        public int PairingCompletedWaitTime { get; internal set; } = 0;

        /// <summary>
        /// The getter dereferences Session directly and gives null when the stored list is not a
        /// FuseAccessoriesCollection. The setter ignores the assignment when there is no session.
        /// </summary>
        public FuseAccessoriesCollection Accessories
        {
            get
            {
                return Session.Accessories as FuseAccessoriesCollection;
            }
            set
            {
                if (Session != null)
                {
                    Session.Accessories = value;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// With a null DeviceManager all three services stay null. PairAccessories,
        /// GetAccessoriesFromFittingBlock, ResetAccessories and DisableUnsupportedAccessories
        /// dereference DeviceAccessories or DeviceReset without a check, so those calls need the
        /// services present.
        /// </summary>
        internal FittingAPIAccessoriesHandler(FittingFrameWorkAPI fittingFrameworkAPI)
            : base(fittingFrameworkAPI)
        {
            DeviceAccessories = DeviceManager?.Get<IDeviceAccessories>();
            DeviceSession = DeviceManager?.Get<IDeviceSession>();
            DeviceReset = DeviceManager?.Get<IDeviceReset>();
        }
        #endregion

        #region Public
        /// <summary>
        /// True when a session exists and either side's active product is wireless. The product
        /// does not have to be connected.
        /// </summary>
        public bool AreAccessoriesAvailable()
        {
            return Session != null && ((Session.LeftActiveProduct != null && Session.LeftActiveProduct.IsWireless) ||
                (Session.RightActiveProduct != null && Session.RightActiveProduct.IsWireless));
        }

        /// <summary>
        /// Each side must be present, wireless, connected and reported as BLE by DeviceSession for
        /// its ear side, and one qualifying side is enough.
        /// </summary>
        public bool AreConnectedBLEDevices()
        {
            return ((Session != null) &&
                    ((Session.LeftActiveProduct != null && Session.LeftActiveProduct.IsWireless && Session.LeftActiveProduct.IsConnected && IsBLE(Session.LeftActiveProduct)) ||
                     (Session.RightActiveProduct != null && Session.RightActiveProduct.IsWireless && Session.RightActiveProduct.IsConnected && IsBLE(Session.RightActiveProduct))));
        }

        /// <summary>
        /// Unlike the neighbouring checks, both sides must be present and their product stores must
        /// support MFI. A session with only one product gives false.
        /// </summary>
        public bool AreMFISupportedDevices()
        {
            return ((Session != null) &&
                    ((Session.LeftActiveProduct != null && Session.LeftActiveProduct.ProductStore != null && Session.LeftActiveProduct.ProductStore.IsMFISupported) &&
                    (Session.RightActiveProduct != null && Session.RightActiveProduct.ProductStore != null && Session.RightActiveProduct.ProductStore.IsMFISupported)));
        }

        /// <summary>
        /// Same side test as AreConnectedBLEDevices, but without the BLE query to DeviceSession.
        /// </summary>
        public bool AnyConnectedAndWireless()
        {
            return Session != null &&
                    (Session.LeftActiveProduct != null && Session.LeftActiveProduct.IsWireless && Session.LeftActiveProduct.IsConnected ||
                     Session.RightActiveProduct != null && Session.RightActiveProduct.IsWireless && Session.RightActiveProduct.IsConnected);
        }

        /// <summary>
        /// Clears the three outcome flags, subscribes to discovery, marks the requested slot ToPair
        /// and pairs on the device. If the device returns entries, it re-reads the list and then
        /// builds the status. Success needs a paired entry of the requested type, and for
        /// legacy-streamer types it must sit at the expected position. Success also needs no entry
        /// with status 0x55555555, no abort, and no user cancel before a discovery.
        /// </summary>
        public async Task<CommunicationStatusMessage> PairAccessories(FuseAccessoryType type, int channelToBePaired, int timeOut)
        {
            _PairingAborted = false;
            PairingUserCancelled = false;
            _AccessoryDetected = false;

            _AccessoryTypeFilter = type;
            // Removing before adding keeps exactly one subscription across repeated calls.
            // Removing a delegate that was never added does nothing.
            DeviceAccessories.AccessoryDiscovered -= OnAccessoryDiscovered;
            DeviceAccessories.AccessoryDiscovered += OnAccessoryDiscovered;

            // The returned sequence is the whole session list, with one matching entry marked
            // ToPair, not just the matching entries.
            IEnumerable<FuseAccessory> accUpdated = await SetUpAccessoriesToBeUpdated(type, channelToBePaired, true).ConfigureAwait(true);

            #region BLE New Types
            // SASStreamer and MultiChannelIntegratedMicrophone pair through PairNewBLEAccessories,
            // and every other type goes through PairAccessoriesAsync. Both receive the same
            // timeout.
            if (IsNewBleTypeAccessory(type))
            {
                accUpdated = await DeviceAccessories.PairNewBLEAccessories(accUpdated, timeOut).ConfigureAwait(true);
            }
            else
            {
                accUpdated = await DeviceAccessories.PairAccessoriesAsync(accUpdated, timeOut).ConfigureAwait(true);
            }

            // The list is re-read only when the device returned at least one entry. Otherwise the
            // status below is judged on the list as it was before pairing.
            if (accUpdated != null && accUpdated.Any())
            {
                await RefreshAccessories().ConfigureAwait(true);
            }
            #endregion

            CommunicationStatusMessage communicationStatus = CommunicationStatusMessage.Success;

            // A LegacyStreamer request accepts any paired entry of the legacy-streamer family,
            // including the four spouse types. Every other type, spouse types included, needs an
            // exact type match.
            List<FuseAccessory> pairedAccs = type switch
            {
                FuseAccessoryType.LegacyStreamer => Accessories?.Where(accessory => IsLegacyStreamerAccessory(accessory.Type) && accessory.IsPaired).ToList(),
                _ => Accessories?.Where(accessory => accessory.Type == type && accessory.IsPaired).ToList()
            };

            if (pairedAccs == null || pairedAccs.Count == 0)
            {
                communicationStatus = CommunicationStatusMessage.CommunicationsFailure;
            }
            else if (IsLegacyStreamerAccessory(type) && !pairedAccs.Any(pairedAccessoryI => Accessories.IndexOf(pairedAccessoryI) - 2 == channelToBePaired))
            {
                communicationStatus = CommunicationStatusMessage.CommunicationsFailure;
            }

            // Any entry whose Status equals 0x55555555 turns the result into failure, even after
            // the earlier checks passed.
            if (Accessories != null && Accessories.Any(a => a.Status == 0x55555555))
            {
                communicationStatus = CommunicationStatusMessage.CommunicationsFailure;
            }

            // An abort always fails, and a cancel fails only if no accessory was discovered first.
            // In both cases the session's current list is sent back to the devices before failure
            // is returned.
            if ((PairingUserCancelled && !_AccessoryDetected) || _PairingAborted)
            {
                if (DeviceAccessories != null)
                {
                    await DeviceAccessories.SetAccessories(Accessories).ConfigureAwait(true);
                }

                communicationStatus = CommunicationStatusMessage.CommunicationsFailure;
            }
            return communicationStatus;
        }

        /// <summary>
        /// Optionally refreshes the list first. It then collects entries of the requested type, or
        /// of the whole legacy-streamer family for such a type. It marks the entry at position
        /// channelToBePaired, or the first match when the channel is out of range, with ToPair or
        /// ToUnpair. For example, with three family entries, channel 1 marks the second and channel
        /// 5 marks the first.
        /// </summary>
        private async Task<IEnumerable<FuseAccessory>> SetUpAccessoriesToBeUpdated(FuseAccessoryType type, int channelToBePaired, bool toPair)
        {
            // Refreshes only when the host has fitting data, the serial numbers exist on a
            // matching side, and the session serial matches the saved one for the connected side.
            // The awaited flag is evaluated first, and a false value skips the other two calls.
            bool refreshAccesories = await HostHandler.HasFittingData && ConnectionValidation.SerialNumberExistsAndSameSide() != EarSide.None
               && ConnectionValidation.SessionSerialSameAsSaved(SessionsHandler.GetConnectedSide());

            if (refreshAccesories)
            {
                await RefreshAccessories().ConfigureAwait(true);
            }

            IEnumerable<FuseAccessory> accUpdated = Session.Accessories;
            IEnumerable<FuseAccessory> filterdPaired = accUpdated?.Where(a => a.Type == type || (IsLegacyStreamerAccessory(type) && IsLegacyStreamerAccessory(a.Type)));
            FuseAccessory accToSetAction = (channelToBePaired < (filterdPaired?.Count() ?? 0)) ? filterdPaired.ElementAt(channelToBePaired) : filterdPaired?.FirstOrDefault();

            if (accToSetAction != null)
            {
                accToSetAction.PairingActionType = toPair ? FusePairingAction.ToPair : FusePairingAction.ToUnpair;
            }

            return accUpdated;
        }

        /// <summary>
        /// Returns null when either side has no active product, when any connected device is in DFU
        /// mode, or when both instruments are fresh. Otherwise it returns the device's list, which
        /// is also null when the service is missing.
        /// </summary>
        public List<FuseAccessoryType> GetClearedAccessoriesList()
        {
            bool devicesInDFUMode = ConnectionHandler.IsAnyConnectedDeviceInDFUMode;

            Fuse3.Logging.CyveZoLogger.Instance.Log($"Accessories Handler - GetClearedAccessories in DFU Mode {devicesInDFUMode}", Category.Debug);

            if (Session.LeftActiveProduct == null || Session.RightActiveProduct == null || devicesInDFUMode || AreFreshHIs())
            {
                return null;
            }

            return DeviceAccessories?.GetClearedAccessories();
        }

        /// <summary>
        /// Both sides must be fresh, so one fresh side alone still lets GetClearedAccessoriesList
        /// ask the device.
        /// </summary>
        private bool AreFreshHIs()
        {
            return ConnectionValidation.IsFreshInstrumentOnSide(EarSide.Left) && ConnectionValidation.IsFreshInstrumentOnSide(EarSide.Right);
        }

        /// <summary>
        /// Reads the accessories from the device, filling BLE slots first for a Dooku3 device with
        /// a connected side. It sets support flags from each product store, gives each product a
        /// new collection and stores the list in the session. It then writes the list back unless a
        /// device read is in progress. Any exception is logged and the method returns false, so the
        /// session list may already have been replaced.
        /// </summary>
        public async Task<bool> RefreshAccessories()
        {
            // Session is dereferenced here without a check, so the later Session?. guards never
            // see a null session.
            if (Session.LeftActiveProduct == null && Session.RightActiveProduct == null)
            {
                return true;
            }

            try
            {
                ActiveProduct lActiveproduct = Session?.GetActiveProduct(EarSide.Left) as ActiveProduct;
                ActiveProduct rActiveproduct = Session?.GetActiveProduct(EarSide.Right) as ActiveProduct;
                // With no accessories service the list is null, tempDevAccessories stays null and
                // the session list is set to null.
                IEnumerable<FuseAccessory> devAccessories = DeviceAccessories?.GetAccessories();

                if (HasDooku3Device() && Session.GetConnectedSide() != EarSide.None)
                {
                    devAccessories = DeviceAccessories.FillOutBleAccessoriesSlot(devAccessories);
                }

                FuseAccessoriesCollection tempDevAccessories = devAccessories != null ? new FuseAccessoriesCollection(devAccessories) : null;

                if (lActiveproduct != null)
                {
                    // DeFeatureAccessories changes tempDevAccessories in place, left store first
                    // and then right. When both stores list a type, the session list ends with the
                    // right store's support flag for it.
                    DeFeatureAccessories(tempDevAccessories, lActiveproduct.ProductStore.SupportedAccessories);
                    lActiveproduct.Accessories = new FuseAccessoriesCollection(tempDevAccessories);
                }
                if (rActiveproduct != null)
                {
                    DeFeatureAccessories(tempDevAccessories, rActiveproduct.ProductStore.SupportedAccessories);
                    rActiveproduct.Accessories = new FuseAccessoriesCollection(tempDevAccessories);
                }

                Accessories = tempDevAccessories;

                // Skips the write-back while the session handler is reading from the device.
                if (SessionsHandler.IsReadingDevice == false)
                {
                    await WriteAccessories(tempDevAccessories).ConfigureAwait(true);
                }

                Accessories = tempDevAccessories;
                return true;
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Returns at once for BLE_CLEAN_NONE. Otherwise, for each product, it takes the valid
        /// entries of accType in order and unpairs every paired one at a 1-based position above
        /// indexToClean, marking it ToUnpair. For example, index 1 with three entries unpairs
        /// positions 2 and 3, and BLE_CLEAN_ALL, which is 0, unpairs all of them.
        /// </summary>
        private void UnPairBleSasDevices(List<ActiveProduct> activeProducts, FuseAccessoryType accType, int indexToClean)
        {
            if (indexToClean == BLE_CLEAN_NONE)
            {
                return;
            }

            foreach (ActiveProduct scannedProduct in activeProducts)
            {
                FuseAccessoriesCollection stats = new(scannedProduct.Accessories.Where(pa => pa.Type == accType && pa.IsValid));

                for (int i = stats.Count(); i > 0; i--)
                {
                    if (i > indexToClean && stats[i - 1].IsPaired)
                    {
                        stats[i - 1].UnPair();
                        stats[i - 1].PairingActionType = FusePairingAction.ToUnpair;
                    }
                }
            }
        }

        /// <summary>
        /// Unpairs and marks only the first entry of accType on each product. Products with no such
        /// entry are left unchanged.
        /// </summary>
        private void UnPairDevice(List<ActiveProduct> activeProducts, FuseAccessoryType accType)
        {
            foreach (ActiveProduct scannedProduct in activeProducts)
            {
                FuseAccessory acc = scannedProduct.Accessories.FirstOrDefault(a => a.Type == accType);
                if (acc != null)
                {
                    acc.UnPair();
                    acc.PairingActionType = FusePairingAction.ToUnpair;
                }
            }
        }

        /// <summary>
        /// Adds the right product before the left. A product that is not an ActiveProduct is added
        /// as null.
        /// </summary>
        private List<ActiveProduct> GetSessionProductList()
        {
            List<ActiveProduct> scannedProducts = new();

            if (Session.RightActiveProduct != null)
            {
                scannedProducts.Add(Session.RightActiveProduct as ActiveProduct);
            }

            if (Session.LeftActiveProduct != null)
            {
                scannedProducts.Add(Session.LeftActiveProduct as ActiveProduct);
            }

            return scannedProducts;
        }

        /// <summary>
        /// The given accessory is unpaired and marked first, so it must not be null.
        /// UnPairAccessory then unpairs the matching entry in the session list, chosen by channel.
        /// </summary>
        public void RemoveAccessory(FuseAccessory accessory, int channel)
        {
            accessory.UnPair();
            accessory.PairingActionType = FusePairingAction.ToUnpair;
            UnPairAccessory(accessory, channel);
        }

        /// <summary>
        /// A single candidate is chosen whatever the channel. Otherwise the entry at position
        /// channel is chosen when it exists, and no entry is chosen when it does not. For example,
        /// with three legacy-family entries, channel 2 picks the third and channel 3 picks none.
        /// Only a valid, paired choice is unpaired.
        /// </summary>
        private void UnPairAccessory(FuseAccessory accessory, int channel)
        {
            if (accessory == null)
            {
                return;
            }

            FuseAccessory unpairedAccessory = null;
            IEnumerable<FuseAccessory> accessories = Accessories.Where(a => a.Type == accessory.Type || (IsLegacyStreamerAccessory(accessory.Type) && IsLegacyStreamerAccessory(a.Type)));
            if (accessories.Count() == 1)
            {
                unpairedAccessory = accessories.FirstOrDefault();
            }
            else if (accessories.Count() > channel)
            {
                unpairedAccessory = accessories.ElementAt(channel);
            }

            if (unpairedAccessory != null && unpairedAccessory.IsValid && unpairedAccessory.IsPaired)
            {
                unpairedAccessory.UnPair();
                unpairedAccessory.PairingActionType = FusePairingAction.ToUnpair;
            }
        }

        /// <summary>
        /// Same rule as UnPairBleSasDevices, applied to the three remote-control types, but entries
        /// are not marked ToUnpair. BLE_CLEAN_NONE, which is -1, is below every position, so every
        /// paired entry is unpaired.
        /// </summary>
        private void UnPairBleDevices(List<ActiveProduct> activeProducts, int indexToClean)
        {
            foreach (ActiveProduct product in activeProducts)
            {
                FuseAccessoriesCollection statsBle = new(product.Accessories.Where(pa =>
                    (pa.Type == FuseAccessoryType.RemoteControl || pa.Type == FuseAccessoryType.TwoWayRemote || pa.Type == FuseAccessoryType.ThreeWayRemote) && pa.IsValid));
                for (int i = statsBle.Count(); i > 0; i--)
                {
                    if (i > indexToClean && statsBle[i - 1].IsPaired)
                    {
                        statsBle[i - 1].UnPair();
                    }
                }
            }
        }

        /// <summary>
        /// To make the 2 devices to have same accessories BLE
        /// </summary>
        private int FindBLEIndexToBeCleanedFrom(FuseAccessoriesCollection leftAccessory, FuseAccessoriesCollection rightAccessory,
                                                FuseAccessoryType accType)
        {
            // Compares the valid, paired entries of accType on both sides. Entries beyond the
            // shorter side's count are unpaired directly. The result is the smallest 1-based
            // position at which the sides differ, or BLE_CLEAN_NONE when nothing differs or a side
            // is null. The loops count down and overwrite the result, which leaves the lowest
            // position. For example, right 3 and left 1 with position 1 equal unpairs right 3 and
            // 2 and returns 2.
            if (leftAccessory == null || rightAccessory == null)
            {
                return BLE_CLEAN_NONE;
            }

            int unpairIndexTill = BLE_CLEAN_NONE;
            IEnumerable<FuseAccessory> statsBleR = rightAccessory.Where(a => a.Type == accType && a.IsValid && a.IsPaired);
            IEnumerable<FuseAccessory> statsBleL = leftAccessory.Where(a => a.Type == accType && a.IsValid && a.IsPaired);
            if (statsBleR.Count() > statsBleL.Count())
            {
                // Counting down from the end means an unpair never shifts a position still to be
                // visited, even though the Where queries re-run on every Count and ElementAt.
                for (int i = statsBleR.Count(); i > 0; i--)
                {
                    if (i > statsBleL.Count())
                    {
                        unpairIndexTill = i;
                        statsBleR.ElementAt(i - 1).UnPair();
                    }
                    else if (IsBLEDataMismatch(statsBleR.ElementAt(i - 1), statsBleL.ElementAt(i - 1)))
                    {
                        unpairIndexTill = i;
                    }
                }
            }
            else if (statsBleL.Count() > statsBleR.Count())
            {
                for (int i = statsBleL.Count(); i > 0; i--)
                {
                    if (i > statsBleR.Count())
                    {
                        unpairIndexTill = i;
                        statsBleL.ElementAt(i - 1).UnPair();
                    }
                    else if (IsBLEDataMismatch(statsBleR.ElementAt(i - 1), statsBleL.ElementAt(i - 1)))
                    {
                        unpairIndexTill = i;
                    }
                }
            }
            else if (statsBleR.Count() == statsBleL.Count())
            {
                for (int i = statsBleR.Count(); i > 0; i--)
                {
                    if (IsBLEDataMismatch(statsBleR.ElementAt(i - 1), statsBleL.ElementAt(i - 1)))
                    {
                        unpairIndexTill = i;
                    }
                }
            }
            return unpairIndexTill;
        }

        /// <summary>
        /// Throws when both entries exist and only one is valid, and the exception reaches the
        /// caller. Otherwise a difference in pairing state, BLE address or BLE device name counts
        /// as a mismatch.
        /// </summary>
        private bool IsBLEDataMismatch(FuseAccessory rightAccessory, FuseAccessory leftAccessory)
        {
            if (rightAccessory != null && leftAccessory != null && rightAccessory.IsValid != leftAccessory.IsValid)
            {
                throw new Exception("One side BLE device is defeatured, shouldn't be fitted together.");
            }
            if (rightAccessory.IsPaired != leftAccessory.IsPaired || rightAccessory.BleAddress != leftAccessory.BleAddress ||
                rightAccessory.BleDeviceName != leftAccessory.BleDeviceName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The flag is set before the device is told to stop, so a PairAccessories call in progress
        /// sees the cancel when it computes its status.
        /// </summary>
        public void StopPairing()
        {
            PairingUserCancelled = true;
            DeviceAccessories?.StopPairing();
        }

        /// <summary>
        /// Both is handled as Right. With reset set, only the device default reset runs and nothing
        /// is re-read. Without it, the side is not used: the whole list is re-read and a read error
        /// is logged, not thrown.
        /// </summary>
        public async Task ResetAccessories(EarSide side, bool reset = false)
        {
            if (side == EarSide.Both)
            {
                side = EarSide.Right;
            }
            if (reset == true)
            {
                await DeviceReset.ResetAccessoryToDefault(side).ConfigureAwait(true);
            }
            else
            {
                try
                {
                    IEnumerable<FuseAccessory> accs = DeviceAccessories?.GetAccessories();
                    Accessories = new FuseAccessoriesCollection(accs);
                }
                catch (Exception e)
                {
                    CyveZoLogger.Instance.Log("Get Accessories from Instrument fails with Error: " + e.Message, Category.Error);
                }
            }
        }

        /// <summary>
        /// Resets both sides on the device, then re-reads the list. A reset error propagates, and a
        /// read error is only logged.
        /// </summary>
        public async Task ResetAccessories()
        {
            await DeviceReset.ResetAccessoryToDefault(EarSide.Both).ConfigureAwait(true);

            try
            {
                IEnumerable<FuseAccessory> accs = DeviceAccessories?.GetAccessories();
                Accessories = new FuseAccessoriesCollection(accs);
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.Log("Get Accessories from Instrument fails with Error: " + e.Message, Category.Error);
            }
        }

        /// <summary>
        /// Writes the session list, but only when the accessories service exists and a wireless
        /// product is connected.
        /// </summary>
        public Task WriteAccessories()
        {
            return WriteAccessories(Accessories);
        }

        /// <summary>
        /// Clears the session's accessory list before the base reset runs.
        /// </summary>
        public override Task Reset()
        {
            ClearSessionData();
            return base.Reset();
        }

        public IEnumerable<FuseAccessory> GetSideAccessory(EarSide side)
        {
            return DeviceAccessories?.ReadPairingTable(side);
        }

        /// <summary>
        /// Passes true when the session does not support Dooku1 or newer.
        /// </summary>
        public Task<IEnumerable<FuseAccessory>> GetAccessoriesFromFittingBlock()
        {
            return DeviceAccessories.GetAccessoryFromFittingBlock(!SessionsHandler.SupportsDooku1OrNewer);
        }

        /// <summary>
        /// Only SASStreamer and MultiChannelIntegratedMicrophone entries are matched, byte for byte
        /// on the BLE address. Only the first match in the session handler's list takes the new
        /// auto-streaming flag.
        /// </summary>
        public void UpdateAutoStreamingForBleAccessory(FuseAccessory fAcc)
        {
            if (fAcc != null && IsNewBleTypeAccessory(fAcc.Type))
            {
                FuseAccessory existingAcc = SessionsHandler.Accessories.FirstOrDefault(acc => IsNewBleTypeAccessory(acc.Type) && acc.BleByteAddress.SequenceEqual(fAcc.BleByteAddress));
                if (existingAcc != null)
                {
                    existingAcc.IsAutoStreamingOn = fAcc.IsAutoStreamingOn;
                }
            }
        }

        /// <summary>
        /// A binaural side runs the right side and then the left. For one side, each of the ten
        /// listed types that the store does not list, by type alone and whatever its IsSupported
        /// flag, is sent to DisableAccessories in one call. A product that is wireless but has a
        /// null or empty supported list disables nothing.
        /// </summary>
        public async Task DisableUnsupportedAccessories(EarSide side = EarSide.Both)
        {
            if (side.IsBinaural())
            {
                await DisableUnsupportedAccessories(EarSide.Right).ConfigureAwait(true);
                await DisableUnsupportedAccessories(EarSide.Left).ConfigureAwait(true);
            }
            else if (side.IsMonaural())
            {
                IActiveProduct activeProduct = Session.GetActiveProduct(side);

                if (activeProduct != null && activeProduct.IsWireless && activeProduct.ProductStore?.SupportedAccessories?.Any() == true)
                {
                    List<FuseAccessoryType> accessoryTypesToRemove = new();

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.MFI))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.MFI);
                    }

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.LegacyStreamer))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.LegacyStreamer);
                    }

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.LegacyRemoteControl))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.LegacyRemoteControl);
                    }

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.RemoteControl))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.RemoteControl);
                    }

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.TwoWayRemote))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.TwoWayRemote);
                    }

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.ThreeWayRemote))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.ThreeWayRemote);
                    }

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.SpouseRemoteControl))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.SpouseRemoteControl);
                    }

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.SpouseMicrophone))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.SpouseMicrophone);
                    }

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.SpouseMultiMicrophone))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.SpouseMultiMicrophone);
                    }

                    if (!activeProduct.ProductStore.SupportedAccessories.Any(accessory => accessory.Type == FuseAccessoryType.MultiChannelRemote))
                    {
                        accessoryTypesToRemove.Add(FuseAccessoryType.MultiChannelRemote);
                    }

                    if (accessoryTypesToRemove.Any())
                    {
                        await DeviceAccessories.DisableAccessories(accessoryTypesToRemove, side).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Auto streaming ends on for MultiChannelIntegratedMicrophone entries and off for
        /// SASStreamer entries. A null or empty list is left alone.
        /// </summary>
        internal void ResetNewBleAutoStreamingToDefaultIfNeeded()
        {
            List<FuseAccessory> newBleAccs = Session.Accessories?.Where(ac => IsNewBleTypeAccessory(ac.Type))?.ToList();

            if (newBleAccs?.Count > 0)
            {
                newBleAccs.ForEach(ac =>
                {
                    ac.IsAutoStreamingOn = ac.Type == FuseAccessoryType.MultiChannelIntegratedMicrophone;
                });
            }
        }
        #region Private

        /// <summary>
        /// For each entry, the first store entry of the same type sets IsSupported on every entry
        /// of that type. Types the store does not list keep their flag, and a null or empty store
        /// list changes nothing.
        /// </summary>
        private void DeFeatureAccessories(FuseAccessoriesCollection tempAccessories, List<FuseAccessory> supportedAccessories)
        {
            if (tempAccessories != null && supportedAccessories != null && supportedAccessories.Any())
            {
                foreach (FuseAccessory accessory in tempAccessories)
                {
                    FuseAccessory accFromSPD = supportedAccessories.FirstOrDefault(acc => acc.Type == accessory.Type);
                    if (accFromSPD != null)
                    {
                        tempAccessories.Where(acc => acc.Type == accFromSPD.Type)?.ToList().ForEach(acc => acc.IsSupported = accFromSPD.IsSupported);
                    }
                }
            }
        }

        /// <summary>
        /// Checks apply only to a binaural session with both products, in this order. False when
        /// either store is not wireless or neither side has the type. True for SpouseRemoteControl
        /// present on only one side. False when a present entry is invalid. True when both exist
        /// and differ in pairing or serial number. Other types present on one side only give false.
        /// </summary>
        private bool HasRemoteControlBTBSpouseMicDiscrepancy(ActiveProduct leftProduct, ActiveProduct rightProduct, FuseAccessoryType accType)
        {
            bool discrepancyFound = false;

            if (Session.IsBinaural && leftProduct != null && rightProduct != null)
            {
                FuseAccessory accR = rightProduct.Accessories.FirstOrDefault(a => a.Type == accType);
                FuseAccessory accL = leftProduct.Accessories.FirstOrDefault(a => a.Type == accType);

                if (!rightProduct.ProductStore.IsWireless || !leftProduct.ProductStore.IsWireless)
                {
                    return discrepancyFound;
                }
                if (accR == null && accL == null)
                {
                    return discrepancyFound;
                }
                if (accType == FuseAccessoryType.SpouseRemoteControl && (accR == null || accL == null))
                {
                    return discrepancyFound = true;
                }
                if ((accR != null && !accR.IsValid) || (accL != null && !accL.IsValid))
                {
                    return discrepancyFound;
                }
                if (accR != null && accL != null)
                {
                    if (accR.IsPaired != accL.IsPaired || accR.SerialNumber != accL.SerialNumber)
                    {
                        discrepancyFound = true;
                    }
                }
            }

            return discrepancyFound;
        }

        /// <summary>
        /// Decides whether the session's accessories are kept, taken from the session or reset. The
        /// checks run in order and the first decision wins, so a forced session transfer beats
        /// forceResetAccessories.
        /// </summary>
        internal void CheckResetAccessories(EarSide initialFitSide = EarSide.None, bool forceResetAccessories = false)
        {
            if (ConnectionValidation.ForceAccessoriesFromSession())
            {
                SessionAccessoriesStatus = AccessoriesStatus.TransferFromSession;
                return;
            }

            // This branch runs only when a serial number exists and no reset is forced.
            if (ConnectionValidation.SerialNumberExists() && !forceResetAccessories)
            {
                if (ConnectionValidation.SameSerialNumberAndNetworkAddress() && !SessionsHandler.IsMonauralToBinaural)
                {
                    // The saved serial differs from the session's for both sides, so paired legacy
                    // remote, MFI and new-BLE entries are unpaired before the session list is
                    // used.
                    if (!ConnectionValidation.SessionSerialSameAsSaved(EarSide.Both))
                    {
                        UnpairAccessoriesIfNeeded();
                        SessionAccessoriesStatus = AccessoriesStatus.TransferFromSession;
                        return;
                    }

                    InstrumentConnectionStatus statusR = SessionsHandler.GetInstrumentConnectionStatus(EarSide.Right);
                    InstrumentConnectionStatus statusL = SessionsHandler.GetInstrumentConnectionStatus(EarSide.Left);

                    // Counts as an error only when an initial fit side was given and either side
                    // has the Disconnected flag.
                    bool hasError = initialFitSide != EarSide.None && (statusL.HasFlag(InstrumentConnectionStatus.Disconnected) || statusR.HasFlag(InstrumentConnectionStatus.Disconnected));

                    bool hasSavedInTheRAM = SessionsHandler.IsInAutoFit && initialFitSide == ConnectionHandler.ConnectedSide;

                    // Both connection statuses must be exactly Undetermined, not just contain that
                    // flag.
                    bool no32BitSerialSupported = statusL == InstrumentConnectionStatus.Undetermined &&
                                               statusR == InstrumentConnectionStatus.Undetermined &&
                                               !ConnectionValidation.SessionSerialSameAsSaved(EarSide.Both);

                    if (hasError || hasSavedInTheRAM || no32BitSerialSupported)
                    {
                        SessionAccessoriesStatus = AccessoriesStatus.ResetAccessories;
                        return;
                    }

                    SessionAccessoriesStatus = AccessoriesStatus.KeepAccessoriesAsIs;
                    return;
                }
                else
                {
                    // The serial exists, but the serial and address differ or a monaural fit
                    // became binaural.
                    SessionAccessoriesStatus = AccessoriesStatus.ResetAccessories;
                    return;
                }
            }

            // Reached with no serial number, or with a forced reset.
            if (forceResetAccessories || ConnectionValidation.ResetAccessories())
            {
                SessionAccessoriesStatus = AccessoriesStatus.ResetAccessories;
                return;
            }

            bool retVal;

            IDeviceInformation rDevInfo = DeviceManager.Get<CyveZo.Fuse2.DeviceAccessLayer.Interfaces.IDeviceDetect>().RightDeviceInformation;
            IDeviceInformation lDevInfo = DeviceManager.Get<CyveZo.Fuse2.DeviceAccessLayer.Interfaces.IDeviceDetect>().LeftDeviceInformation;
            if (rDevInfo != null && lDevInfo != null)
            {
                // Keep when the right address matches the left's stored partner address; when
                // they differ the accessories are unpaired.
                retVal = rDevInfo.NetworkAddress == lDevInfo.OtherNetworkAddress;
                SessionAccessoriesStatus = retVal
                    ? AccessoriesStatus.KeepAccessoriesAsIs
                    : AccessoriesStatus.ResetAccessories;
                return;
            }
            else if (rDevInfo == null && lDevInfo != null || rDevInfo != null && lDevInfo == null)
            {
                SessionAccessoriesStatus = AccessoriesStatus.KeepAccessoriesAsIs;
                return;
            }

            // Neither side's device information is available, so no decision is stored.
            SessionAccessoriesStatus = AccessoriesStatus.NotSet;
        }

        /// <summary>
        /// Unpairs paired SASStreamer and MultiChannelIntegratedMicrophone entries whose serial
        /// number is not in the device's current list.
        /// </summary>
        internal void UnpairBleAfterReconnectionIfNeeded()
        {
            List<FuseAccessory> bleAccs = Accessories?.Where(accessory => (accessory.Type == FuseAccessoryType.SASStreamer
                || accessory.Type == FuseAccessoryType.MultiChannelIntegratedMicrophone) && accessory.IsPaired && !IsSavedToDeviceAcc(accessory)).ToList();
            if (bleAccs != null && bleAccs.Any())
            {
                bleAccs.ForEach(acc => acc.UnPair());
            }
        }

        /// <summary>
        /// Reads the device list again for each candidate. A missing service or a null list gives
        /// false, which leads to an unpair.
        /// </summary>
        private bool IsSavedToDeviceAcc(FuseAccessory fuseAcc)
        {
            return DeviceAccessories?.GetAccessories()?.ToList()?.Any(ac => ac.SerialNumber == fuseAcc.SerialNumber) == true;
        }

        /// <summary>
        /// Only paired legacy remote, MFI and new-BLE entries with a serial other than 0 and -1 are
        /// unpaired and have their serial set to 0. Entries with serial 0 or -1 stay as they are.
        /// </summary>
        internal void UnpairAccessoriesIfNeeded()
        {
            List<FuseAccessory> accsToUnpair = Accessories?.Where(accessory => (accessory.Type == FuseAccessoryType.LegacyRemoteControl
                          || accessory.Type == FuseAccessoryType.MFI || IsNewBleTypeAccessory(accessory.Type)) && accessory.IsPaired).ToList();

            if (accsToUnpair != null && accsToUnpair.Count > 0)
            {
                foreach (FuseAccessory acc in accsToUnpair)
                {
                    if (acc.SerialNumber != 0 && acc.SerialNumber != -1)
                    {
                        acc.UnPair();
                        acc.SerialNumber = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Looks at valid, paired LegacyStreamer entries on both sides. Returns BLE_CLEAN_ALL when
        /// the counts differ or either side has none, and BLE_CLEAN_NONE when a collection is null
        /// or both sides have the same non-zero count.
        /// </summary>
        private int FindSASIndexToClean(FuseAccessoriesCollection leftAccessory, FuseAccessoriesCollection rightAccessory)
        {
            int index = BLE_CLEAN_NONE;

            if (leftAccessory != null && rightAccessory != null)
            {
                IEnumerable<FuseAccessory> statsR = rightAccessory.Where(a => a.Type == FuseAccessoryType.LegacyStreamer && a.IsValid && a.IsPaired);
                IEnumerable<FuseAccessory> statsL = leftAccessory.Where(a => a.Type == FuseAccessoryType.LegacyStreamer && a.IsValid && a.IsPaired);

                if (statsR != null && statsL != null && statsL.Any() && statsR.Any())
                {
                    if (statsR.Count() == statsL.Count())
                    {
                        for (int i = 0; i < statsR.Count(); i++)
                        {
                            if (statsR.ElementAt(i).IsPaired == statsL.ElementAt(i).IsPaired &&
                                statsR.ElementAt(i).SerialNumber == statsL.ElementAt(i).SerialNumber &&
                                statsR.ElementAt(i).Type == statsL.ElementAt(i).Type)
                            {
                                _ = statsR.ElementAt(i).IsValid;
                                _ = statsL.ElementAt(i).IsValid;
                            }
                        }
                    }
                    else
                    {
                        index = BLE_CLEAN_ALL;
                    }
                }
                else
                {
                    index = BLE_CLEAN_ALL;
                }
            }

            return index;
        }

        /// <summary>
        /// Asks DeviceSession by the product's ear side. A null product or a missing service gives
        /// false.
        /// </summary>
        private bool IsBLE(IActiveProduct activeProduct)
        {
            if (activeProduct != null)
            {
                return DeviceSession?.IsBLEDevice(activeProduct.EarSide) ?? false;
            }

            return false;
        }

        /// <summary>
        /// Skips the write when no product is both wireless and connected on either side.
        /// </summary>
        private async Task WriteAccessories(FuseAccessoriesCollection accessories)
        {
            if (DeviceAccessories != null)
            {
                if (HasWirelessProductConnected(Session.RightActiveProduct) ||
                   HasWirelessProductConnected(Session.LeftActiveProduct))
                {
                    await DeviceAccessories.SetAccessories(accessories).ConfigureAwait(true);
                }
            }
        }

        private bool HasWirelessProductConnected(IActiveProduct activeProduct)
        {
            return activeProduct != null && activeProduct.IsWireless && activeProduct.IsConnected;
        }

        /// <summary>
        /// The discovery event has a void handler, so this wrapper awaits the Task-returning
        /// worker. The device's result flag is passed over.
        /// </summary>
        private async void OnAccessoryDiscovered(bool result, FuseAccessory detectInfo)
        {
            await OnAccessoryDiscoveredAsync(detectInfo).ConfigureAwait(true);
        }

        private async Task OnAccessoryDiscoveredAsync(FuseAccessory detectInfo)
        {
            // A null accessory always aborts. A non-null one aborts only when the filter is
            // LegacyStreamer and its type is neither LegacyStreamer nor one of the four spouse
            // types. Under any other filter every non-null accessory is accepted.
            if (detectInfo == null ||
                (detectInfo.Type != _AccessoryTypeFilter) && (_AccessoryTypeFilter == FuseAccessoryType.LegacyStreamer &&
                                                              detectInfo.Type != FuseAccessoryType.SpouseRemoteControl &&
                                                              detectInfo.Type != FuseAccessoryType.SpouseMicrophone &&
                                                              detectInfo.Type != FuseAccessoryType.SpouseMultiMicrophone &&
                                                              detectInfo.Type != FuseAccessoryType.MultiChannelRemote))
            {
                RaiseAccessoryDiscovered(false, null);
                _PairingAborted = true;
            }
            else
            {
                // Re-reads the list only when the communication device is not wireless and the
                // session lacks Dooku1-or-newer support or is not binaural.
                if (!ConnectionHandler.IsCommunicationDeviceWireless)
                {
                    if (!SessionsHandler.SupportsDooku1OrNewer || !SessionsHandler.IsBinaural)
                    {
                        await RefreshAccessories().ConfigureAwait(true);
                    }
                }

                RaiseAccessoryDiscovered(true, detectInfo);
            }
            CyveZoLogger.Instance.Log("2. In Accessories Handler: Pairing >>> Accessory Discovered! In Accessories Handler", Category.Debug);
            // Set after an abort too. An abort already forces failure through the abort flag.
            _AccessoryDetected = true;

            // Pairing stops after the first discovery, including a null one, except for the new
            // BLE types, which keep pairing until the device call ends.
            if (detectInfo == null || !IsNewBleTypeAccessory(detectInfo.Type))
            {
                DeviceAccessories.StopPairing();
            }
        }

        private bool IsNewBleTypeAccessory(FuseAccessoryType type)
        {
            return type == FuseAccessoryType.SASStreamer || type == FuseAccessoryType.MultiChannelIntegratedMicrophone;
        }

        /// <summary>
        /// The left store decides whenever it exists, and the right store is used only when the
        /// left one is missing. For example, a left store with another package and a right Dooku3
        /// store gives false.
        /// </summary>
        private bool HasDooku3Device()
        {
            bool result = false;
            if (Session.LeftActiveProduct?.ProductStore != null)
            {
                result = Session.LeftActiveProduct.ProductStore.AlgoPackage == XPlatform.BleIdentifier.AlgoPackage.Dooku3;
            }
            else if (Session.RightActiveProduct?.ProductStore != null)
            {
                result = Session.RightActiveProduct.ProductStore.AlgoPackage == XPlatform.BleIdentifier.AlgoPackage.Dooku3;
            }
            return result;
        }

        private void RaiseAccessoryDiscovered(bool result, FuseAccessory accessory)
        {
            AccessoryDiscovered?.Invoke(result, accessory);
        }

        /// <summary>
        /// Clears through the Accessories setter, which also ignores the assignment when there is
        /// no session.
        /// </summary>
        private void ClearSessionData()
        {
            if (Session != null)
            {
                Accessories = null;
            }
        }

        /// <summary>
        /// Runs only when the store has at most one relevant supported type, is a Product and lists
        /// accessories. A paired entry with a real serial, not -1 or 0, is unpaired and given
        /// serial -1 when the store holds any invalid entry of that type. Any other entry gets
        /// serial -1 when it is valid but the first store entry of its type is invalid.
        /// </summary>
        internal void ResetDefeaturedAccessories(ActiveProduct activeProduct)
        {
            if (activeProduct?.ProductStore == null || !AreAccessoriesDefeatured(activeProduct))
            {
                return;
            }
            if (activeProduct.ProductStore is not Product productStore
                || activeProduct.Accessories == null
                || !productStore.SupportedAccessories.Any())
            {
                return;
            }

            foreach (FuseAccessory ac in activeProduct.Accessories)
            {
                FuseAccessory potentialSpd = productStore.SupportedAccessories.FirstOrDefault(fa => fa.Type == ac.Type);
                if (potentialSpd != null)
                {
                    if (ac.IsPaired && ac.SerialNumber != -1 && ac.SerialNumber != 0)
                    {
                        var defeaturedSpd = productStore.SupportedAccessories.FirstOrDefault(fa => fa.Type == ac.Type && !fa.IsValid);
                        if (defeaturedSpd is not null)
                        {
                            ac.UnPair();
                            ac.SerialNumber = -1;
                        }
                    }
                    else if (!potentialSpd.IsValid && ac.IsValid)
                    {
                        ac.SerialNumber = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Counts distinct supported types in the store, leaving out MFI, the spouse types and the
        /// three remote-control types, and is true at one or zero. For example, supported
        /// LegacyStreamer plus LegacyRemoteControl gives 2, so false. A missing store list gives
        /// false.
        /// </summary>
        private bool AreAccessoriesDefeatured(ActiveProduct activeProduct)
        {
            var accessoriesPerSillType = activeProduct?.ProductStore?.SupportedAccessories?.
                Where(acc => acc.Type != FuseAccessoryType.MFI && !IsSpouseMicrophoneAccessory(acc.Type) && !IsBleTypeAccessory(acc) && acc.IsSupported).
                GroupBy(x => x.Type).Select(y => y.First()).ToList();
            return accessoriesPerSillType is not null && accessoriesPerSillType.Count <= 1;
        }

        public bool IsBleTypeAccessory(FuseAccessory accessory)
        {
            // Covers only the three remote-control types, not SASStreamer or
            // MultiChannelIntegratedMicrophone.
            return accessory.Type == FuseAccessoryType.RemoteControl || accessory.Type == FuseAccessoryType.ThreeWayRemote || accessory.Type == FuseAccessoryType.TwoWayRemote;
        }

        public bool IsSpouseMicrophoneAccessory(FuseAccessoryType accessoryType)
        {
            return _SpouseMicrophoneTypes.Contains(accessoryType);
        }

        internal bool IsLegacyStreamerAccessory(FuseAccessoryType type)
        {
            // The legacy-streamer family is LegacyStreamer plus the four types in the spouse
            // microphone list.
            return type == FuseAccessoryType.LegacyStreamer || IsSpouseMicrophoneAccessory(type);
        }

        /// <summary>
        /// Returns None when the framework's CROS/BiCROS handler is not an
        /// IFittingAPICrosBiCrosHandler. With no receiver side set, it returns Right for a binaural
        /// session and the active product's side otherwise, and with one set, it returns that side.
        /// </summary>
        public EarSide GetActiveSide()
        {
            EarSide earSide = EarSide.None;
            if (FittingFramework?.CrosBiCrosHandler is IFittingAPICrosBiCrosHandler crosBiCrosHandler)
            {
                if (crosBiCrosHandler.RxSide == EarSide.None)
                {
                    earSide = SessionsHandler.IsBinaural ? EarSide.Right : SessionsHandler.GetActiveProductSide();
                }
                else
                {
                    earSide = crosBiCrosHandler.RxSide;
                }
            }

            return earSide;
        }
        #endregion
        #endregion
    }
}
