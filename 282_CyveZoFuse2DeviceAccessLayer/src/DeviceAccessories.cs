/*
 * Moves accessory pairing data between the application's FuseAccessory model and the Ratatosk
 * pairing table of the connected hearing instruments, covering reads, conversion, writes, pairing
 * runs, disabling and diagnostic logging. Reads come either live through
 * FittingSession.GetAccessories or from the PairingTable property cached on each hearing
 * instrument, and each result passes through ConvertToJALLERIXAccessoryType. Writes go the other
 * way: ConvertDomainAccessoriesToRatoatoskListNew uses the live device table as a slot template
 * and fills each slot from the domain list, then the private SetAccessories sends the result. The
 * pairing flags are shared by both pairing runs and StopPairing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Helpers;
using RatatoskAccessoryType = CyveZo.Ratatosk.Product.AccessoryType;
using RatatoskAccessory = CyveZo.Ratatosk.Product.Accessory;
using RatatoskProximityGeneration = CyveZo.Ratatosk.Product.ProximityGeneration;
using FuseProximityGeneration = CyveZo.XPlatform.Common.ProximityGeneration;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Ratatosk;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Many library calls here sit inside try/catch blocks that only log the exception, so a
    /// failure usually shows up to the caller as a null, empty or partial result rather than as an
    /// exception.
    /// </summary>
    internal class DeviceAccessories : DeviceHandler, IDeviceAccessories
    {
        /// <summary>
        /// Set by StopPairing and cleared at the start of each pairing run; while it is true, a new
        /// run may start even though _IsPairing is still set, and the BLE discovery callback
        /// returns false to the library.
        /// </summary>
        private bool _StopPairing;
        /// <summary>
        /// Marked volatile so that StopPairing and the start guards read the latest value written
        /// by a pairing run, which may finish on another thread than the one that reads the flag.
        /// </summary>
        private volatile bool _IsPairing;
        private bool _IsBLEPairing;
        /// <summary>
        /// Raised once for each discovered accessory that converts to a FuseAccessory, with the
        /// converted object's IsValid flag as the first argument and the converted object itself as
        /// the second.
        /// </summary>
        public event AccessoryDiscoveredHandler AccessoryDiscovered;
        /// <summary>
        /// Key of the hearing-instrument property whose text can replace a prefixed BLE name in
        /// ValidateBleAccessoryName.
        /// </summary>
        private const string BlePatientName = "PatientName";
        /// <summary>
        /// Key of the hearing-instrument property that holds the cached accessory pairing table,
        /// read by several methods below and copied by SyncTempToPairingTableAfterFinalProgramming.
        /// </summary>
        private const string PairingTableKey = "PairingTable";
        /// <summary>
        /// Key of the program blackboard entry that receives the pairing table value after final
        /// programming.
        /// </summary>
        private const string TemporaryPairingTableKey = "TemporaryPairingTable";
        /// <summary>
        /// Name of a FittingSession property that is read through reflection to learn how many BLE
        /// pairing slots there are.
        /// </summary>
        private const string MaximumNumberOfBlePairingEntries = "MaximumNumberOfBlePairingEntries";
        /// <summary>
        /// Compared with ordinal equality in SetSerialNumberOnFuseNewBle, where a match leaves the
        /// domain serial number at 0.
        /// </summary>
        private const string BleInvalidSerialNumber = "FFFFFFFFFF"; // This is an invalid SerialNumber from FW
        /// <summary>
        /// Hands the DeviceManager to DeviceHandler; this class sets up no state of its own here.
        /// </summary>
        internal DeviceAccessories(DeviceManager deviceManager)
            : base(deviceManager)
        {
        }

        /// <summary>
        /// Reads the cached PairingTable property instead of querying the device: the left
        /// instrument is tried first and the right one only when the left gives nothing, so with
        /// both present the right table is never read. Returns null when neither instrument has the
        /// property.
        /// </summary>
        public IEnumerable<FuseAccessory> GetAccessoryFromPairingTable()
        {
            IEnumerable<FuseAccessory> accessoryList = null;

            HearingInstrumentProperty leftAccessoryPairingTable = null;
            // The null-conditional chain yields null when the instrument or its property
            // dictionary is missing; the result is discarded and only the out variable is used.
            _ = DeviceSession.LeftHearingInstrument?.HearingInstrumentProperties?.TryGetValue(PairingTableKey, out leftAccessoryPairingTable);
            if (leftAccessoryPairingTable == null)
            {
                _ = DeviceSession.RightHearingInstrument?.HearingInstrumentProperties?.TryGetValue(PairingTableKey, out leftAccessoryPairingTable);
            }
            if (leftAccessoryPairingTable != null)
            {
                // A null property value passes the cast and makes ConvertToDomainAccessoryList
                // return null.
                var accessories = (Accessory[])leftAccessoryPairingTable.Value;
                accessoryList = ConvertToDomainAccessoryList(accessories);
            }

            return accessoryList;
        }

        /// <summary>
        /// Classic pairing run: it writes the requested table first so the device pairs against it,
        /// then awaits a DeviceTask that runs FittingSession.PairAccessories for searchTime while
        /// discoveries flow to AccessoryDiscovered. Returns null when refused, otherwise the
        /// converted list of what the library returned, which is empty when the pairing call threw.
        /// </summary>
        public async Task<IEnumerable<FuseAccessory>> PairAccessoriesAsync(IEnumerable<FuseAccessory> domainAccessories, int searchTime)
        {
            // Example: with _IsPairing true and _StopPairing false the call is rejected; after
            // StopPairing sets _StopPairing, the same state passes this check and a new run
            // starts.
            if (!DeviceCommunication.IsAvailable() || (_IsPairing && !_StopPairing))
            {
                CyveZoLogger.Instance.Log("Pairing >>> Unable to Start!", Category.Info);
                return null;
            }
            CyveZoLogger.Instance.Log("Pairing >>> Started!", Category.Info);
            // The flags are set before the awaited write, so a second caller that arrives during
            // SetAccessories is already rejected by the guard.
            _IsBLEPairing = false;
            _IsPairing = true;
            await SetAccessories(domainAccessories).ConfigureAwait(false);

            // For a non-wireless communicator the caller's searchTime is replaced with 30.
            if (!DeviceManager.DeviceFittingSession.DeviceCommunicator.IsWireless)
            {
                searchTime = 30;
            }
            // Reset here so that a stop flag left from an earlier run is cleared before the new
            // search begins.
            _StopPairing = false;
            var accessories = new List<RatatoskAccessory>();
            try
            {
                await DeviceTask.Run(() =>
                {
                    // The library calls HearingInstrument_AccessoryDiscoveredHandler as
                    // accessories are found; the returned sequence is materialised inside the
                    // task.
                    accessories = FittingSession.PairAccessories(searchTime, HearingInstrument_AccessoryDiscoveredHandler).ToList();
                }, nameof(PairAccessoriesAsync), side: EarSide.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failed pairing call leaves accessories as the empty list created above, so the
                // caller gets an empty collection, not null.
                CyveZoLogger.Instance.Log($"{nameof(FittingSession)}.PairAccessories thrown exeption wih message - {ex.Message}", Category.Error);
            }
            // Reached whether or not the pairing call threw, since the exception is caught above.
            _IsPairing = false;
            CyveZoLogger.Instance.Log("Pairing >>> Stopped!", Category.Info);

            return ConvertToDomainAccessoryList(accessories);
        }

        /// <summary>
        /// Can be called at any time: the flag is always set, but library cancellation is only
        /// requested while a run is active, with the timeout value handed to CancelCurrentOperation
        /// as given.
        /// </summary>
        public void StopPairing()
        {
            // Set before cancelling, so the BLE discovery callback already returns false and the
            // start guards already allow a new run.
            _StopPairing = true;
            if (_IsPairing)
            {
                var timeout = 10000;
                CyveZoLogger.Instance.Log("Pairing >>> Cancelling...", Category.Info);
                FittingSession.CancelCurrentOperation(timeout);
            }
        }

        /// <summary>
        /// Live read of the device table. Returns null when DeviceCommunication is null or
        /// unavailable, and also when neither side is connected or the read throws, because
        /// accessories then stays null and ConvertToDomainAccessoryList passes null through.
        /// </summary>
        public IEnumerable<FuseAccessory> GetAccessories()
        {
            if (DeviceCommunication?.IsAvailable() != true)
            {
                return null;
            }
            IEnumerable<RatatoskAccessory> accessories = null;
            try
            {
                if (FittingSession.IsLeftConnected || FittingSession.IsRightConnected)
                {
                    accessories = FittingSession.GetAccessories();
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            // Logs each present side's pairing table after the read, whether or not this read
            // succeeded.
            LogPairingTable(EarSide.Both);
            return ConvertToDomainAccessoryList(accessories);
        }

        /// <summary>
        /// Returns the FuseAccessoryType of each enabled entry whose pairing action is IsCleared,
        /// from a device read made with GetAccessories(true). Returns null when communication is
        /// unavailable and an empty list when the read fails; a type appears once per matching
        /// entry, so it can repeat.
        /// </summary>
        public List<FuseAccessoryType> GetClearedAccessories()
        {
            if (!DeviceCommunication.IsAvailable())
            {
                return null;
            }

            IEnumerable<RatatoskAccessory> deviceAccessories = null;
            try
            {
                deviceAccessories = FittingSession.GetAccessories(true);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            var clearedAccessories = new List<FuseAccessoryType>();
            if (deviceAccessories != null)
            {
                foreach (var accessory in deviceAccessories)
                {
                    // All three conditions must hold, so a disabled entry is skipped even when it
                    // is marked cleared.
                    if (accessory != null && accessory.IsEnabled && accessory.PairingAction == AccessoryPairingAction.IsCleared)
                    {
                        // Conversion returns null for types it has no case for, such as Unknown,
                        // and those entries are dropped.
                        var convertedAccessory = ConvertToJALLERIXAccessoryType(accessory);
                        if (convertedAccessory != null)
                        {
                            clearedAccessories.Add(convertedAccessory.Type);
                        }
                    }
                }
            }

            return clearedAccessories;

        }

        /// <summary>
        /// Fills out slot for BLE-Accessories to their maximum limit. Have to be used when:
        /// 1. The unpair all button is pressed,
        /// 2. The pair previous devices button is pressed,
        /// 3. The pair box button is pressed.
        /// </summary>
        /// <param name="accessories"></param>
        /// <returns></returns>
        public List<FuseAccessory> FillOutBleAccessoriesSlot(IEnumerable<FuseAccessory> accessories)
        {
            // A null input returns null; an empty input yields only placeholder entries, one per
            // BLE slot.
            if (accessories == null)
            {
                return null;
            }
            
            var tempAccessoryList = new List<FuseAccessory>();
            // Every non-central accessory is kept in input order, duplicates included; central BLE
            // entries are appended after them.
            tempAccessoryList.AddRange(accessories.Where(acc => acc.Type != FuseAccessoryType.BleGenericCentral));
            // Remove duplicate Central BLEs
            var bleAccessories = CyveZo.Ratatosk.MoreLinq.DistinctBy(accessories.Where(acc => acc.Type == FuseAccessoryType.BleGenericCentral), acc => acc.BleByteAddress.GetBase64StringFromBytes())?.ToList();
            // DistinctBy keeps the first entry for each Base64-encoded byte address, so two
            // central entries with identical address bytes collapse to one.
            if (bleAccessories != null)
            {
                tempAccessoryList.AddRange(bleAccessories);
            }

            // The copy is taken before counting, so placeholders are added to tempAccessories
            // while the count below is taken from tempAccessoryList.
            var tempAccessories = new List<FuseAccessory>(tempAccessoryList);

            try
            {
                // BLE, SimpleBLE and the deduplicated central entries all draw on the same slot
                // pool.
                var bleAccessoriesCount = tempAccessoryList.Count(accessory =>
                                                                    accessory.Type == FuseAccessoryType.BLE ||
                                                                    accessory.Type == FuseAccessoryType.SimpleBLE ||
                                                                    accessory.Type == FuseAccessoryType.BleGenericCentral);

                // Read by property name through reflection; a failure here lands in the catch, and
                // the list is returned without placeholders.
                var maximumNumberOfBlePairingEntries = ReflectionHelper.GetProperty<int>(FittingSession, MaximumNumberOfBlePairingEntries);

                // Adds one BLE placeholder, marked supported and with the Connect action, per free
                // slot. Example: a maximum of 8 with 3 counted BLE entries adds 5 placeholders.
                // When the count exceeds the maximum, Enumerable.Range gets a negative count and
                // throws ArgumentOutOfRangeException, which the catch logs before the unfilled
                // list is returned.
                Enumerable.Range(0, maximumNumberOfBlePairingEntries - bleAccessoriesCount).ToList().ForEach(_ => { tempAccessories.Add(new FuseAccessory { Type = FuseAccessoryType.BLE , IsSupported = true, PairingActionType= FusePairingAction.Connect }); });
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return tempAccessories;
        }

        /// <summary>
        /// A monaural side reads the cached PairingTable property of that instrument; a binaural
        /// side reads the live table. Returns an empty collection when the instrument or property
        /// is missing or the read throws, and null when the property value is not a Ratatosk
        /// accessory sequence.
        /// </summary>
        public IEnumerable<FuseAccessory> ReadPairingTable(EarSide earSide)
        {
            IEnumerable<RatatoskAccessory> accessories = new List<RatatoskAccessory>();
            try
            {
                if (earSide.IsMonaural())
                {
                    HearingInstrumentProperty leftAccessoryPairingTable = null;
                    // A missing instrument gives null, which ?? turns into false, leaving the
                    // empty default list in place.
                    if (DeviceSession.GetHearingInstrument(earSide)?.HearingInstrumentProperties.TryGetValue(PairingTableKey, out leftAccessoryPairingTable) ?? false)
                    {
                        accessories = leftAccessoryPairingTable?.Value as IEnumerable<RatatoskAccessory>;
                    }
                }
                else
                {
                    accessories = FittingSession.GetAccessories();
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return ConvertToDomainAccessoryList(accessories);
        }

        /// <summary>
        /// Same lookup as ReadPairingTable, but the raw Ratatosk entries are returned without
        /// conversion, so no domain-side pairing state is applied.
        /// </summary>
        public IEnumerable<RatatoskAccessory> ReadAccessoriesPairingTable(EarSide earSide)
        {
            IEnumerable<RatatoskAccessory> accessories = new List<RatatoskAccessory>();
            try
            {
                if (earSide.IsMonaural())
                {
                    HearingInstrumentProperty leftAccessoryPairingTable = null;
                    if (DeviceSession.GetHearingInstrument(earSide)?.HearingInstrumentProperties.TryGetValue(PairingTableKey, out leftAccessoryPairingTable) ?? false)
                    {
                        accessories = leftAccessoryPairingTable?.Value as IEnumerable<RatatoskAccessory>;
                    }
                }
                else
                {
                    accessories = FittingSession.GetAccessories();
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return accessories;

        }

        /// <summary>
        /// Builds the write list with resetToDefault, so BLE-v2 slots are rebuilt from the device's
        /// own entries, clears each non-zero network address, marks each paired or Keep entry for
        /// unpairing and writes the result. Returns the converted written list, or null when the
        /// conversion throws.
        /// </summary>
        public async Task<IEnumerable<FuseAccessory>> ResetAccessories(IEnumerable<FuseAccessory> defaultAccessories)
        {
            List<RatatoskAccessory> accessoryList = null;
            try
            {
                accessoryList = ConvertDomainAccessoriesToRatoatoskListNew(defaultAccessories, resetToDefault: true);
                if (accessoryList == null)
                {
                    accessoryList = new List<RatatoskAccessory>();
                }

                foreach (var acc in accessoryList)
                {
                    // Example: an address of 1234 is replaced by a new NetworkAddress(0), while 0
                    // and -1 are left as they are.
                    if (acc.NetworkAddress.Address != 0 && acc.NetworkAddress.Address != -1)
                    {
                        acc.NetworkAddress = new NetworkAddress(0);
                    }
                    // Keep entries are unpaired too, so no entry leaves this loop with a pairing
                    // action of Keep.
                    if (acc.IsPaired || acc.PairingAction == AccessoryPairingAction.Keep)
                    {
                        acc.UnPair();
                        acc.PairingAction = AccessoryPairingAction.Unpair;
                    }

                }
                // Resolves to the private overload because the list already holds Ratatosk
                // accessories, so no second conversion against the live table happens.
                await SetAccessories(accessoryList);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return ConvertToDomainAccessoryList(accessoryList);
        }

        /// <summary>
        /// Runs the write on the thread pool; exceptions are logged inside the task, so the
        /// returned task completes without a fault. Nothing is written when neither side is
        /// connected, but both log calls still run.
        /// </summary>
        private Task SetAccessories(IEnumerable<RatatoskAccessory> accessories)
        {
            return Task.Run(() =>
            {
                try
                {
                    // The tables are logged before and after, tagged with the caller text, so the
                    // log shows the state on both sides of the write.
                    LogPairingTable(caller: $"BEFORE Set Accessories");
                    if (FittingSession.IsLeftConnected || FittingSession.IsRightConnected)
                    {
                        FittingSession.SetAccessories(accessories);
                    }
                    LogPairingTable(caller: $"AFTER Set Accessories");
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                }
            });
        }

        /// <summary>
        /// Public entry for domain accessories: the conversion, including its live device read,
        /// runs synchronously on the caller's thread before the write is handed to the private
        /// overload.
        /// </summary>
        public Task SetAccessories(IEnumerable<FuseAccessory> accessories)
        {
            var ratatoskAccessories = ConvertDomainAccessoriesToRatoatoskListNew(accessories);
            return SetAccessories(ratatoskAccessories);
        }

        /// <summary>
        /// Copies each present instrument's cached PairingTable value into its program blackboard's
        /// TemporaryPairingTable entry; the two sides are handled independently, so one can be
        /// updated without the other.
        /// </summary>
        public void SyncTempToPairingTableAfterFinalProgramming(EarSide side)
        {
            try
            {
                // Left and right use the same three checks: the instrument exists, it holds the
                // table, and its blackboard already has the temporary key; this method never adds
                // the key.
                if (DeviceSession.LeftHearingInstrument != null &&
                   DeviceSession.LeftHearingInstrument.HearingInstrumentProperties.ContainsKey(PairingTableKey) &&
                   DeviceSession.LeftHearingInstrument.Program.Blackboard.Properties.ContainsKey(TemporaryPairingTableKey))
                {
                    DeviceSession.LeftHearingInstrument.Program.Blackboard.Properties[TemporaryPairingTableKey].Value = DeviceSession.LeftHearingInstrument.HearingInstrumentProperties[PairingTableKey].Value;
                }

                if (DeviceSession.RightHearingInstrument != null &&
                    DeviceSession.RightHearingInstrument.HearingInstrumentProperties.ContainsKey(PairingTableKey) &&
                    DeviceSession.RightHearingInstrument.Program.Blackboard.Properties.ContainsKey(TemporaryPairingTableKey))
                {
                    DeviceSession.RightHearingInstrument.Program.Blackboard.Properties[TemporaryPairingTableKey].Value = DeviceSession.RightHearingInstrument.HearingInstrumentProperties[PairingTableKey].Value;
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Reads accessories from the session's fitting block, renames the first prefixed BLE
        /// accessory, converts the list and, when save is true, writes it back. With save false the
        /// method returns right after conversion, skipping the write and the closing log.
        /// </summary>
        public async Task<IEnumerable<FuseAccessory>> GetAccessoryFromFittingBlock(bool save = true)
        {
            // Only decides which side's table is logged around the operation: left when present,
            // otherwise right.
            var side = DeviceSession.LeftHearingInstrument != null ? EarSide.Left : EarSide.Right;
            LogPairingTable(side);
            IEnumerable<Accessory> accessories = null;
            IEnumerable<FuseAccessory> fuseAccessories = null;
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the steps below run in
                // the caller's context.
                accessories = await DeviceSession.GetAccessoryFromFittingBlock().ConfigureAwait(true);
                //  Noahlink patient name
                var noahlink = accessories?.FirstOrDefault(accessory => accessory != null && accessory.AccessoryType == RatatoskAccessoryType.BleAccessory && !string.IsNullOrWhiteSpace(accessory.Name) && accessory.Name.StartsWith("Noahlink", StringComparison.OrdinalIgnoreCase)) as BleAccessory;
                if (noahlink != null)
                {
                    // The old entry is removed and its replacement appended, so the renamed
                    // accessory moves to the end of the list.
                    var accList = accessories.ToList();
                    accList.Remove(noahlink);
                    var name = ValidateBleAccessoryName(noahlink.Name);

                    // The replacement is constructed from the validated name and the original
                    // entry's bytes.
                    noahlink = new BleAccessory(name, noahlink.GetBytes());
                    accList.Add(noahlink);
                    accessories = accList;
                }

                // Any failure before this point leaves fuseAccessories null, which the method then
                // returns.
                fuseAccessories = ConvertToDomainAccessoryList(accessories);

                if (!save)
                {
                    return fuseAccessories;
                }
                // Public overload: the domain list is converted back to Ratatosk entries against
                // the live table before the write.
                await SetAccessories(fuseAccessories).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
            LogPairingTable(side);
            return fuseAccessories;
        }

        /// <summary>
        /// Collects names of enabled entries marked IsCleared from the cached tables of both
        /// instruments, left first. Names are not deduplicated, so an accessory cleared on both
        /// sides appears twice; the list is empty when neither instrument has a table.
        /// </summary>
        public List<string> GetClearedAccessoriesList()
        {
            var clearedAccessories = new List<string>();
            HearingInstrumentProperty bleAccessories = null;
            // The same out variable is reused for the right side; each branch runs only when its
            // own TryGetValue succeeds.
            if (DeviceSession.LeftHearingInstrument?.HearingInstrumentProperties?.TryGetValue(PairingTableKey, out bleAccessories) == true)
            {
                var accessories = (Accessory[])bleAccessories.Value;

                if (accessories != null && accessories.Any())
                {
                    foreach (var accessory in accessories)
                    {
                        if (accessory.IsEnabled && accessory.PairingAction == AccessoryPairingAction.IsCleared)
                        {
                            clearedAccessories.Add(accessory.Name);
                        }
                    }
                }
            }
            if (DeviceSession.RightHearingInstrument?.HearingInstrumentProperties?.TryGetValue(PairingTableKey, out bleAccessories) == true)
            {
                var accessories = (Accessory[])bleAccessories.Value;

                if (accessories != null && accessories.Any())
                {
                    foreach (var accessory in accessories)
                    {
                        if (accessory.IsEnabled && accessory.PairingAction == AccessoryPairingAction.IsCleared)
                        {
                            clearedAccessories.Add(accessory.Name);
                        }
                    }
                }
            }

            return clearedAccessories;
        }


        /// <summary>
        /// Does nothing unless at least one type is requested, the instrument for side exists and
        /// its cached table holds entries. The fitted IDs of both sides are logged before and after
        /// so the change can be traced.
        /// </summary>
        public async Task DisableAccessories(List<FuseAccessoryType> accessoryTypesToDisable, EarSide side)
        {
            if (accessoryTypesToDisable?.Any() == true)
            {
                var hearingInstrument = DeviceSession.GetHearingInstrument(side);
                if (hearingInstrument != null)
                {
                    // The list holds the same accessory objects as the cached array, so disabling
                    // them also changes the entries in that array.
                    var accessories = hearingInstrument.HearingInstrumentProperties[PairingTableKey]?.Value as RatatoskAccessory[];
                    var accessoryCollection = accessories?.ToList();

                    if (accessoryCollection?.Any() == true)
                    {
                        CyveZoLogger.Instance.Log($"Before DisableAccessories for {side}", Category.Info);
                        DeviceSession.LogLastFittedID(EarSide.Both);
                        await DisableAccessories(accessoryTypesToDisable, accessoryCollection);
                        CyveZoLogger.Instance.Log($"After DisableAccessories for {side}", Category.Info);
                        DeviceSession.LogLastFittedID(EarSide.Both);
                    }
                }
            }
        }
        /// <summary>
        /// For each requested type, disables the matching entries and then writes the whole list,
        /// so N requested types cause N writes, each carrying the changes made so far. A type with
        /// no case here disables nothing but still triggers a write.
        /// </summary>
        private async Task DisableAccessories(List<FuseAccessoryType> accessoryTypesToDisable, List<RatatoskAccessory> allAccessories)
        {
            if (allAccessories != null)
            {
                // BTB, SAS and RemoteControl each cover their first and second generation Ratatosk
                // types; every other case maps to exactly one type.
                foreach (var fuseAccessory in accessoryTypesToDisable)
                {
                    switch (fuseAccessory)
                    {
                        case FuseAccessoryType.SimpleBLE:
                            // FindAll returns a new list holding the same objects, so the helper's
                            // changes land in allAccessories.
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.SimpleBleAccessory));
                            break;
                        case FuseAccessoryType.BLE:
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.BleAccessory));
                            break;
                        case FuseAccessoryType.BTB:
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.BluetoothBridge));
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.BluetoothBridge2));
                            break;
                        case FuseAccessoryType.SAS:
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.StationaryAuditoryStreamer));
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.StationaryAuditoryStreamer2));
                            break;
                        case FuseAccessoryType.SpouseMicrophone:
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.SpouseMicrophone));
                            break;
                        case FuseAccessoryType.SpouseMicrophone2:
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.SpouseMicrophone2));
                            break;
                        case FuseAccessoryType.RemoteControl:
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.RemoteControl));
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.RemoteControl2));
                            break;
                        case FuseAccessoryType.SpouseMicrophone2Pro:
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.SpouseMicrophone2Pro));
                            break;
                        case FuseAccessoryType.SpouseMicrophone2Micro:
                            DisableAccessories(allAccessories.FindAll(accessory => accessory.AccessoryType == RatatoskAccessoryType.SpouseMicrophone2Micro));
                            break;

                    }
                    // Calls the private overload with Ratatosk entries, so no conversion from
                    // domain accessories happens here.
                    await SetAccessories(allAccessories).ConfigureAwait(false);
                }

            }

        }

        /// <summary>
        /// Each entry is disabled, marked IsDisabled, unpaired and has its network address
        /// invalidated, in that order; a null or empty list does nothing, logging included.
        /// </summary>
        private void DisableAccessories(List<RatatoskAccessory> accessories)
        {
            if (accessories != null && accessories.Any())
            {
                // Only the left side's fitted ID is logged around the change, whatever side the
                // caller asked for.
                DeviceSession.LogLastFittedID(EarSide.Left);
                accessories.ForEach(accessory =>
                {
                    CyveZoLogger.Instance.Log($"Disabling accessory: Type={accessory.AccessoryType.ToString()}, Name={accessory.Name}, NetworkAddress={accessory.NetworkAddress}, IsPaired={accessory.IsPaired}", Category.Info);
                    accessory.Disable();
                    accessory.PairingAction = AccessoryPairingAction.IsDisabled;
                    accessory.UnPair();
                    accessory.NetworkAddress.Invalidate();
                });
                DeviceSession.LogLastFittedID(EarSide.Left);
            }
        }

        /// <summary>
        /// A name starting with the fixed prefix, compared case-insensitively, becomes a fixed
        /// default name unless the BlePatientName property of the left instrument, or else the
        /// right one, holds non-blank text, which then wins. Any other name is returned unchanged.
        /// </summary>
        private string ValidateBleAccessoryName(string name)
        {
            if (name.StartsWith("Noahlink", StringComparison.OrdinalIgnoreCase))
            {
                name = "iPhone";
                HearingInstrumentProperty patientProperty = null;
                // The right instrument is consulted only when the left one yields no property.
                _ = DeviceSession.LeftHearingInstrument?.HearingInstrumentProperties?.TryGetValue(BlePatientName, out patientProperty);
                if (patientProperty == null)
                {
                    _ = DeviceSession.RightHearingInstrument?.HearingInstrumentProperties?.TryGetValue(BlePatientName, out patientProperty);
                }
                var accessoryName = patientProperty?.Value.ToString();
                if (!string.IsNullOrWhiteSpace(accessoryName))
                {
                    name = accessoryName;
                }
            }

            return name;
        }

        /// <summary>
        /// Walks the live device table slot by slot; each slot's type decides how its domain
        /// counterpart is found and which Ratatosk object is built. Unknown slots are copied as new
        /// Unknown entries, and slots with no domain counterpart are left out, so the result can be
        /// shorter than the device table. Returns an empty list when neither side is connected or
        /// the live read fails.
        /// </summary>
        private List<RatatoskAccessory> ConvertDomainAccessoriesToRatoatoskListNew(IEnumerable<FuseAccessory> domainAccessories, bool resetToDefault = false)
        {
            var accessories = new List<RatatoskAccessory>();
            if (DeviceManager.FittingSession.IsRightConnected || DeviceManager.FittingSession.IsLeftConnected)
            {
                IEnumerable<RatatoskAccessory> deviceList = null;
                try
                {
                    deviceList = FittingSession.GetAccessories();
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                }

                if (deviceList != null)
                {
                    int shift = 0;
                    // Proximity and first-generation BLE slots are matched by position; shift
                    // counts the Unknown slots seen so far, so the domain list is indexed as if
                    // they were absent. Example: device slots Unknown, SAS, BLE give shiftedIndex
                    // 0 for SAS and 1 for BLE.
                    for (int i = 0; i < deviceList?.Count(); i++)
                    {
                        var shiftedIndex = i - shift;
                        RatatoskAccessory accessory = null;
                        FuseAccessory fuseAccessory = null;

                        if (deviceList.ElementAt(i).AccessoryType == RatatoskAccessoryType.Unknown)
                        {
                            // Unknown entries skip the attribute steps below and are added in
                            // their default state.
                            accessory = new RatatoskAccessory(RatatoskAccessoryType.Unknown);
                            shift++;
                            accessories.Add(accessory);
                        }
                        else
                        {
                            switch (deviceList.ElementAt(i).AccessoryType)
                            {
                                case RatatoskAccessoryType.BluetoothBridge:
                                case RatatoskAccessoryType.BluetoothBridge2:
                                    // Bridges and remote controls are matched by type, not
                                    // position: the first domain entry of that type fills every
                                    // such slot, and a Generation of 2 picks the second-generation
                                    // type, any other value the first.
                                    fuseAccessory = domainAccessories?.Where(da => da.Type == FuseAccessoryType.BTB)?.FirstOrDefault();
                                    if (fuseAccessory != null)
                                    {
                                        accessory = new ProximityAccessory(fuseAccessory.Generation == 2 ? RatatoskAccessoryType.BluetoothBridge2 : RatatoskAccessoryType.BluetoothBridge);
                                    }
                                    break;
                                case RatatoskAccessoryType.RemoteControl:
                                case RatatoskAccessoryType.RemoteControl2:
                                    fuseAccessory = domainAccessories?.Where(da => da.Type == FuseAccessoryType.RemoteControl)?.FirstOrDefault();
                                    if (fuseAccessory != null)
                                    {
                                        accessory = new ProximityAccessory(fuseAccessory.Generation == 2 ? RatatoskAccessoryType.RemoteControl2 : RatatoskAccessoryType.RemoteControl);
                                    }
                                    break;
                                case RatatoskAccessoryType.StationaryAuditoryStreamer:
                                case RatatoskAccessoryType.SpouseMicrophone:
                                case RatatoskAccessoryType.StationaryAuditoryStreamer2:
                                case RatatoskAccessoryType.SpouseMicrophone2:
                                case RatatoskAccessoryType.SpouseMicrophone2Pro:
                                case RatatoskAccessoryType.SpouseMicrophone2Micro:
                                    // Positional match where the domain entry's type, not the
                                    // slot's, picks the Ratatosk type: a SpouseMicrophone2 domain
                                    // entry here yields a SpouseMicrophone2 accessory even in a
                                    // streamer slot. A domain type outside the tested ones falls
                                    // back to StationaryAuditoryStreamer2.
                                    fuseAccessory = domainAccessories?.ElementAtOrDefault(shiftedIndex);
                                    if (fuseAccessory != null)
                                    {
                                        var accType = RatatoskAccessoryType.StationaryAuditoryStreamer2;

                                        if (fuseAccessory.Type == FuseAccessoryType.SpouseMicrophone)
                                        {
                                            accType = RatatoskAccessoryType.SpouseMicrophone;
                                        }
                                        else if (fuseAccessory.Type == FuseAccessoryType.SpouseMicrophone2)
                                        {
                                            accType = RatatoskAccessoryType.SpouseMicrophone2;
                                        }
                                        else if (fuseAccessory.Type == FuseAccessoryType.SpouseMicrophone2Pro)
                                        {
                                            accType = RatatoskAccessoryType.SpouseMicrophone2Pro;
                                        }
                                        else if (fuseAccessory.Type == FuseAccessoryType.SpouseMicrophone2Micro)
                                        {
                                            accType = RatatoskAccessoryType.SpouseMicrophone2Micro;
                                        }
                                        else if (fuseAccessory.Type == FuseAccessoryType.SAS)
                                        {
                                            accType = fuseAccessory.Generation == 2 ? RatatoskAccessoryType.StationaryAuditoryStreamer2 : RatatoskAccessoryType.StationaryAuditoryStreamer;
                                        }

                                        accessory = new ProximityAccessory(accType);
                                    }


                                    break;
                                case RatatoskAccessoryType.BleAccessory:
                                    // Positional match. A blank name gives an empty-named entry
                                    // with address 0; otherwise BleInfo, when present, is used
                                    // instead of BleAddress. Only the address-built branch marks
                                    // paired entries Pair here, and the shared steps below can
                                    // still change the action.
                                    fuseAccessory = domainAccessories?.ElementAtOrDefault(shiftedIndex);
                                    if (fuseAccessory != null)
                                    {
                                        var deviceName = fuseAccessory.BleDeviceName;
                                        if (string.IsNullOrWhiteSpace(deviceName))
                                        {
                                            accessory = new BleAccessory(string.Empty, 0);
                                        }
                                        else
                                        {
                                            // Device names starting with the fixed prefix are
                                            // replaced here as well, the same way the read path
                                            // renames them.
                                            deviceName = ValidateBleAccessoryName(deviceName);
                                            if (fuseAccessory.BleInfo != null)
                                            {
                                                accessory = new BleAccessory(deviceName, fuseAccessory.BleInfo);
                                            } else
                                            {
                                                accessory = new BleAccessory(deviceName, fuseAccessory.BleAddress);
                                                if (fuseAccessory.IsPaired)
                                                {
                                                    accessory.PairingAction = AccessoryPairingAction.Pair;
                                                }
                                            }
                                        }

                                    }
                                    break;

                                case RatatoskAccessoryType.SimpleBleAccessory:
                                    fuseAccessory = domainAccessories?.ElementAtOrDefault(shiftedIndex);
                                    if (fuseAccessory != null)
                                    {
                                        // Missing BleInfo is replaced by a one-byte array, so the
                                        // constructor always receives a non-null array.
                                        var bleInfo = fuseAccessory.BleInfo ?? new byte[] { 0xff };
                                        if (string.IsNullOrWhiteSpace(fuseAccessory.BleDeviceName))
                                        {
                                            accessory = new SimpleBleAccessory(string.Empty, 0, bleInfo);
                                        }
                                        else
                                        {
                                            accessory = new SimpleBleAccessory(fuseAccessory.BleDeviceName, fuseAccessory.BleAddress, bleInfo);
                                        }
                                    }
                                    break;
                                // Generic central slots are matched by identity, not position.
                                // With resetToDefault the domain entry is rebuilt from the
                                // device's own entry and unpaired; otherwise the first domain
                                // central that SameBleAccessory matches by name is used. A missing
                                // name or address becomes an empty string or a new 8-byte array.
                                case RatatoskAccessoryType.BleGenericCentral:
                                    var rAccessory = deviceList.ElementAt(i);
                                    if (resetToDefault)
                                    {
                                        fuseAccessory = ConvertToJALLERIXAccessoryType(rAccessory);
                                        fuseAccessory.UnPair();
                                    }
                                    else
                                    {
                                        fuseAccessory = domainAccessories?.FirstOrDefault(fa => fa.Type == FuseAccessoryType.BleGenericCentral && SameBleAccessory(fa, deviceList.ElementAt(i)));
                                    }
                                    if (fuseAccessory != null)
                                    {
                                        var bleDeviceName = fuseAccessory.BleDeviceName ?? string.Empty;
                                        var bleByteAddress = fuseAccessory.BleByteAddress ?? new byte[8];


                                        accessory = new Ble2Accessory(bleDeviceName, RatatoskAccessoryType.BleGenericCentral, bleByteAddress);
                                    }
                                    break;
                                // Same identity match as the generic central slot, but
                                // SameBleAccessory compares public address bytes when both are
                                // available. A Ble2Accessory device slot passes on its pairing
                                // status and serial number; otherwise the domain serial number is
                                // used as text. The auto-streaming flag always comes from the
                                // domain entry.
                                case RatatoskAccessoryType.BleTVStreamer1:
                                    var pAccessory = deviceList.ElementAt(i);
                                    if (resetToDefault)
                                    {
                                        fuseAccessory = ConvertToJALLERIXAccessoryType(pAccessory);
                                        fuseAccessory.UnPair();
                                    }
                                    else
                                    {
                                        fuseAccessory = domainAccessories?.FirstOrDefault(fa => fa.Type == FuseAccessoryType.BleTvStreamer1 && SameBleAccessory(fa, deviceList.ElementAt(i)));
                                    }
                                    if (fuseAccessory != null)
                                    {
                                        var ble2Accessory = pAccessory as Ble2Accessory;

                                        var bleDeviceName = fuseAccessory.BleDeviceName ?? string.Empty;
                                        var bleByteAddress = fuseAccessory.BleByteAddress ?? new byte[8];

                                        if (ble2Accessory != null)
                                        {
                                            accessory = new Ble2Accessory(bleDeviceName, RatatoskAccessoryType.BleTVStreamer1, bleByteAddress, ble2Accessory.PairingStatus, ble2Accessory.SerialNumber);
                                        } else
                                        {
                                            accessory = new Ble2Accessory(bleDeviceName, RatatoskAccessoryType.BleTVStreamer1, bleByteAddress, fuseAccessory.SerialNumber.ToString());
                                        }

                                        if (accessory is Ble2Accessory)
                                        {
                                            (accessory as Ble2Accessory).IsAutomaticStreamingEnabled = fuseAccessory.IsAutoStreamingOn;
                                        }
                                    }
                                    break;
                                // Same handling as the TV streamer slot, applied to the BLE spouse
                                // microphone type.
                                case RatatoskAccessoryType.BleSpouseMicrophone1:
                                    var bAccessory = deviceList.ElementAt(i);
                                    if (resetToDefault)
                                    {
                                        fuseAccessory = ConvertToJALLERIXAccessoryType(bAccessory);
                                        fuseAccessory.UnPair();
                                    }
                                    else
                                    {
                                        fuseAccessory = domainAccessories?.FirstOrDefault(fa => fa.Type == FuseAccessoryType.BleSpouseMicrophone1 && SameBleAccessory(fa, deviceList.ElementAt(i)));
                                    }
                                    if (fuseAccessory != null)
                                    {
                                        var ble2Accessory = bAccessory as Ble2Accessory;

                                        var bleDeviceName = fuseAccessory.BleDeviceName ?? string.Empty;
                                        var bleByteAddress = fuseAccessory.BleByteAddress ?? new byte[8];

                                        if (ble2Accessory != null)
                                        {
                                            accessory = new Ble2Accessory(bleDeviceName, RatatoskAccessoryType.BleSpouseMicrophone1, bleByteAddress, ble2Accessory.PairingStatus, ble2Accessory.SerialNumber);
                                        }
                                        else
                                        {
                                            accessory = new Ble2Accessory(bleDeviceName, RatatoskAccessoryType.BleSpouseMicrophone1, bleByteAddress, fuseAccessory.SerialNumber.ToString());
                                        }
                                    }

                                    if (accessory is Ble2Accessory)
                                    {
                                        (accessory as Ble2Accessory).IsAutomaticStreamingEnabled = fuseAccessory.IsAutoStreamingOn;
                                    }
                                    break;
                            }

                            // set attributes for ALL *existing* Accessories
                            if (accessory != null)
                            {
                                // A valid domain entry gives its serial number, cast to int, to
                                // the network address; an invalid one disables the built accessory
                                // instead. Example: serial 1234 sets address 1234, while -1 is
                                // logged as an error but still written.
                                if (fuseAccessory.IsValid)
                                {
                                    accessory.NetworkAddress.Address = (int)fuseAccessory.SerialNumber;
                                    if (fuseAccessory.SerialNumber == -1L)
                                    {
                                        CyveZoLogger.Instance.Log($"Accessory_NetworkAddress_Set:: INVALID AccessoryInvalid = -1 (FFFFFFFF) set for Accessory Type = {fuseAccessory.Type},  Accessory.NetworkAddress.Address = {accessory.NetworkAddress.Address}", Category.Error);
                                    }
                                    try
                                    {
                                        // The generation passes through byte and int to convert
                                        // between the two ProximityGeneration enums by numeric
                                        // value; a failure is only logged.
                                        if (accessory is ProximityAccessory)
                                        {
                                            (accessory as ProximityAccessory).Generation =
                                                (RatatoskProximityGeneration)(int)(byte)fuseAccessory.ProximityGenerationProp;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        CyveZoLogger.Instance.Log("Verdi fix failed to convert to fuse type" + ex.Message, Category.Info);
                                    }
                                }
                                else
                                {
                                    accessory.Disable();
                                }

                                // For a valid entry the action follows IsPaired, unpairing the
                                // accessory when it is not paired; an invalid entry keeps whatever
                                // action the constructor or its slot branch gave it.
                                if (fuseAccessory.IsValid)
                                {
                                    if (!fuseAccessory.IsPaired)
                                    {
                                        accessory.UnPair();
                                        accessory.PairingAction = AccessoryPairingAction.Unpair;
                                    }
                                    else
                                    {
                                        accessory.PairingAction = AccessoryPairingAction.Pair;
                                    }
                                }

                                // An explicit ToPair or ToUnpair on the domain entry overrides the
                                // action chosen above, for invalid entries too. Example: a valid,
                                // paired entry with ToUnpair ends as Unpair. Any other value, such
                                // as Connect, leaves the earlier action.
                                switch (fuseAccessory.PairingActionType)
                                {
                                    case FusePairingAction.ToPair:
                                        accessory.PairingAction = AccessoryPairingAction.Pair;
                                        break;
                                    case FusePairingAction.ToUnpair:
                                        accessory.PairingAction = AccessoryPairingAction.Unpair;
                                        break;
                                }

                                accessories.Add(accessory);
                            }
                        }
                    }
                }
            }

            return accessories;
        }

        /// <summary>
        /// True when the domain entry has the Fuse type matching the device slot and names the same
        /// accessory. TV streamer and BLE spouse microphone slots compare public address bytes when
        /// the device entry is a Ble2Accessory and the domain entry has an address, else names by
        /// ordinal equality; other slots compare names only. Null on either side gives false.
        /// </summary>
        private bool SameBleAccessory(FuseAccessory fa, RatatoskAccessory deviceListAccessory)
        {
            if (fa == null || deviceListAccessory == null)
            {
                return false;
            }

            // Any device type other than the two named ones maps to BleGenericCentral here.
            var faType = deviceListAccessory.AccessoryType == RatatoskAccessoryType.BleTVStreamer1 ? FuseAccessoryType.BleTvStreamer1 : deviceListAccessory.AccessoryType == RatatoskAccessoryType.BleSpouseMicrophone1 ? FuseAccessoryType.BleSpouseMicrophone1 : FuseAccessoryType.BleGenericCentral;
            if (fa.Type == faType)
            {
                // BLEv2 can have many names (naming collision), the publicAddress is the GUID for it:
                if (deviceListAccessory.AccessoryType == RatatoskAccessoryType.BleTVStreamer1 || deviceListAccessory.AccessoryType == RatatoskAccessoryType.BleSpouseMicrophone1)
                {
                    var ble2Acc = deviceListAccessory as Ble2Accessory;
                    if (ble2Acc != null && fa.BleByteAddress != null)
                    {
                        return fa.BleByteAddress.SequenceEqual(ble2Acc.PublicAddress);
                    }
                    return string.Equals(fa.BleDeviceName, deviceListAccessory.Name, StringComparison.Ordinal);
                }
                return string.Equals(fa.BleDeviceName, deviceListAccessory.Name, StringComparison.Ordinal);
            } else
            {
                return false;
            }
        }
        /// <summary>
        /// Parses the device's textual serial number into the domain entry. Returns early for a
        /// null domain entry or an empty serial. The sentinel and unparsable text both end as 0,
        /// since TryParse sets its out value to 0 on failure. Example: "12345" becomes 12345.
        /// </summary>
        private void SetSerialNumberOnFuseNewBle(FuseAccessory fuseAcc, Ble2Accessory newBleAcc)
        {
            if (fuseAcc == null || string.IsNullOrEmpty(newBleAcc.SerialNumber))
            {
                return;
            }

            // If we are initializing a new BLE
            // SerialNumber FFFFFFFFFF is returned so this need to be handle before trying to parse it
            var SerialNumber = 0L;
            if (string.Equals(newBleAcc.SerialNumber, BleInvalidSerialNumber, StringComparison.Ordinal))
            {
                CyveZoLogger.Instance.Log($"**** BLE Accessory Invalid Serial Number for {newBleAcc.AccessoryType}: Name={fuseAcc.BleDeviceName} has Invalid SerialNumber={newBleAcc.SerialNumber}.", Category.Warning);
            }
            else if (!long.TryParse(newBleAcc.SerialNumber, out SerialNumber))
            {
                CyveZoLogger.Instance.Log($"**** BLE Accessory {fuseAcc.BleDeviceName} SerialNumber={newBleAcc.SerialNumber} cannot be parsed to long", Category.Trace);
            }

            // Assigned on every path past the early return, so a sentinel or unparsable value
            // overwrites any earlier serial number with 0.
            fuseAcc.SerialNumber = SerialNumber;

            CyveZoLogger.Instance.Log($"**** BLE Accessory Set SerialNumber for Name={fuseAcc.BleDeviceName}, orig SerialNumber={newBleAcc.SerialNumber}, assigned SerialNumber={fuseAcc.SerialNumber}.", Category.Trace);
        }

        /// <summary>
        /// Maps one Ratatosk accessory to a FuseAccessory, or to null for types without a case,
        /// such as Unknown, and for BLE types whose object is not the expected subclass. The switch
        /// compares the enum's name text with nameof, so it matches by member name. Pairing state
        /// is then applied to the new object, except for paired BLE TV streamers and spouse
        /// microphones.
        /// </summary>
        private FuseAccessory ConvertToJALLERIXAccessoryType(RatatoskAccessory accessory)
        {
            FuseAccessory fuseAccessory = null;
            byte[] bleInfo = null; // For BLE Conn Accessory only for now

            var type = accessory.AccessoryType.ToString();

            switch (type)
            {
                case nameof(RatatoskAccessoryType.BluetoothBridge2):
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.BTB, 2);
                    break;
                case nameof(RatatoskAccessoryType.BluetoothBridge):
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.BTB, 1);
                    break;
                case nameof(RatatoskAccessoryType.StationaryAuditoryStreamer2):
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.SAS, 2);
                    break;
                case nameof(RatatoskAccessoryType.StationaryAuditoryStreamer):
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.SAS, 1);
                    break;
                case nameof(RatatoskAccessoryType.RemoteControl2):
                    // Remote controls also take the device's network address into the domain
                    // object.
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.RemoteControl, 2, accessory.NetworkAddress.Address);
                    break;
                case nameof(RatatoskAccessoryType.RemoteControl):
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.RemoteControl, 1, accessory.NetworkAddress.Address);
                    break;
                case nameof(RatatoskAccessoryType.SpouseMicrophone):
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.SpouseMicrophone);
                    break;
                case nameof(RatatoskAccessoryType.SpouseMicrophone2):
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.SpouseMicrophone2);
                    break;
                case nameof(RatatoskAccessoryType.SpouseMicrophone2Pro):
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.SpouseMicrophone2Pro);
                    break;
                case nameof(RatatoskAccessoryType.SpouseMicrophone2Micro):
                    fuseAccessory = new FuseAccessory(FuseAccessoryType.SpouseMicrophone2Micro);
                    break;
                case nameof(RatatoskAccessoryType.BleAccessory):
                    // An entry typed BleAccessory whose object is not a BleAccessory instance
                    // yields null. The name goes through ValidateBleAccessoryName, and a paired
                    // device entry is marked ToPair.
                    if (accessory is BleAccessory bleAccessory)
                    {
                        var name = ValidateBleAccessoryName(bleAccessory.Name);
                        fuseAccessory = new FuseAccessory(FuseAccessoryType.BLE, name, bleAccessory.BleAddress, bleAccessory.GetBytes());
                        if (bleAccessory.IsPaired)
                        {
                            fuseAccessory.PairingActionType = FusePairingAction.ToPair;
                        }
                    }
                    break;
                case nameof(RatatoskAccessoryType.BleTVStreamer1):
                    // Name, public address, parsed serial number and auto-streaming flag are
                    // copied; an unpaired device entry unpairs the new domain object, which also
                    // decides the branch taken below.
                    var ble2Accessory1 = accessory as Ble2Accessory;
                    if (ble2Accessory1 != null)
                    {
                        fuseAccessory = new FuseAccessory(FuseAccessoryType.BleTvStreamer1);
                        fuseAccessory.BleDeviceName = ble2Accessory1.Name;
                        fuseAccessory.BleByteAddress = ble2Accessory1.PublicAddress;
                        SetSerialNumberOnFuseNewBle(fuseAccessory, ble2Accessory1);
                        fuseAccessory.IsAutoStreamingOn = ble2Accessory1.IsAutomaticStreamingEnabled;
                        if (!accessory.IsPaired)
                        {
                            fuseAccessory.UnPair();
                        }
                    }
                    break;
                case nameof(RatatoskAccessoryType.BleSpouseMicrophone1):
                    var ble2Accessory2 = accessory as Ble2Accessory;
                    if (ble2Accessory2 != null)
                    {
                        fuseAccessory = new FuseAccessory(FuseAccessoryType.BleSpouseMicrophone1);
                        fuseAccessory.BleDeviceName = ble2Accessory2.Name;
                        fuseAccessory.BleByteAddress = ble2Accessory2.PublicAddress;
                        SetSerialNumberOnFuseNewBle(fuseAccessory, ble2Accessory2);
                        fuseAccessory.IsAutoStreamingOn = ble2Accessory2.IsAutomaticStreamingEnabled;
                        if (!accessory.IsPaired)
                        {
                            fuseAccessory.UnPair();
                        }
                    }
                    break;
                case nameof(RatatoskAccessoryType.SimpleBleAccessory):
                    SimpleBleAccessory blek = accessory as SimpleBleAccessory;
                    if (blek != null)
                    {
                        // The casts to BleAccessory reach the address and bytes; the name is used
                        // as is, without ValidateBleAccessoryName.
                        fuseAccessory = new FuseAccessory(FuseAccessoryType.SimpleBLE, blek.Name, ((BleAccessory)blek).BleAddress, ((BleAccessory)blek).GetBytes());
                    }
                    break;
                case nameof(RatatoskAccessoryType.BleGenericCentral):
                    var ble2Accessory3 = accessory as Ble2Accessory;
                    if (ble2Accessory3 != null)
                    {
                        // Only name and public address are copied here; the pairing state comes
                        // from PairBle below.
                        fuseAccessory = new FuseAccessory(FuseAccessoryType.BleGenericCentral, ble2Accessory3.Name, ble2Accessory3.PublicAddress);
                    }
                    break;
            }

            if (fuseAccessory != null)
            {
                // Example: a paired TV streamer skips this block; an unpaired one enters it,
                // matches none of the BLE branches, and reaches the final else branch, where it is
                // marked ToUnpair.
                if (!fuseAccessory.IsPaired || (fuseAccessory.Type != FuseAccessoryType.BleTvStreamer1 && fuseAccessory.Type != FuseAccessoryType.BleSpouseMicrophone1))
                {
                    if (fuseAccessory.Type == FuseAccessoryType.BLE)
                    {
                        var bleAccessoryV1 = accessory as BleAccessory;
                        if (bleAccessoryV1 != null)
                        {
                            CyveZoLogger.Instance.Log($"Start pairing BLE accessory: {accessory.Name}");
                            // Passes the device network address, BLE address and paired flag to
                            // the domain object's PairBle.
                            fuseAccessory.PairBle(accessory.NetworkAddress.Address, bleAccessoryV1.BleAddress, bleAccessoryV1.IsPaired, bleInfo);
                            CyveZoLogger.Instance.Log($"Finished pairing BLE accessory: {accessory.Name}");
                        }
                    }
                    else if (fuseAccessory.Type == FuseAccessoryType.BleGenericCentral)
                    {
                        var bleAccessoryV2 = accessory as Ble2Accessory;
                        if (bleAccessoryV2 != null)
                        {
                            fuseAccessory.PairBle(accessory.NetworkAddress.Address, bleAccessoryV2.PublicAddress, bleAccessoryV2.IsPaired, bleInfo);
                        }
                    }

                    else if (fuseAccessory.Type == FuseAccessoryType.SimpleBLE)
                    {
                        var ble1Accessory = accessory as SimpleBleAccessory;
                        if (ble1Accessory != null)
                        {
                            fuseAccessory.PairBle(accessory.NetworkAddress.Address, ble1Accessory.BleAddress, ble1Accessory.IsPaired, bleInfo);
                        }
                    }
                    else
                    {
                        // Proximity entries get their generation mapped: Proximity2 and Proximity3
                        // are carried over, and any other value leaves the domain default. A
                        // failure here is only logged, so the pairing state below is still
                        // applied.
                        try
                        {
                            var pr = accessory as ProximityAccessory;
                            CyveZoLogger.Instance.Log("Accessory:: Proximity Generation for " + accessory?.Name + " is " + (pr != null ? pr.Generation.ToString() : null), Category.Info);
                            if (pr != null)
                            {
                                switch (pr.Generation)
                                {
                                    case RatatoskProximityGeneration.Proximity2:
                                        fuseAccessory.ProximityGenerationProp = FuseProximityGeneration.Proximity2;
                                        break;
                                    case RatatoskProximityGeneration.Proximity3:
                                        fuseAccessory.ProximityGenerationProp = FuseProximityGeneration.Proximity3;
                                        break;
                                }


                            }

                        }
                        catch (Exception ex)
                        {
                            CyveZoLogger.Instance.Log("Verdi fix failed" + ex.Message, Category.Info);
                        }

                        // Paired entries get the device network address through Pair; unpaired
                        // ones are unpaired and marked ToUnpair, which a later conversion for
                        // writing turns into an Unpair action.
                        if (accessory.IsPaired)
                        {
                            CyveZoLogger.Instance.Log($"Start pairing accessory: {accessory.Name}");
                            fuseAccessory.Pair(accessory.NetworkAddress.Address);
                            CyveZoLogger.Instance.Log($"Finished pairing accessory: {accessory.Name}");
                        }
                        else
                        {
                            CyveZoLogger.Instance.Log($"Start unpairing accessory: {accessory.Name}");
                            fuseAccessory.UnPair();
                            fuseAccessory.PairingActionType = FusePairingAction.ToUnpair;
                            CyveZoLogger.Instance.Log($"Finished unpairing accessory: {accessory.Name}");
                        }
                    }
                }
            }
            return fuseAccessory;
        }

        /// <summary>
        /// Null input gives null; any other input gives a collection, possibly empty, of the
        /// entries that convert. Entries that convert to null are logged by name and then dropped.
        /// </summary>
        private IEnumerable<FuseAccessory> ConvertToDomainAccessoryList(IEnumerable<RatatoskAccessory> accessories)
        {

            IEnumerable<FuseAccessory> accessoryList = null;
            if (accessories != null)
            {
                var temporaryAccessoryList = new List<FuseAccessory>();

                foreach (var accessory in accessories)
                {
                    CyveZoLogger.Instance.Log("Converting Accessory: " + accessory.Name, Category.Info);
                    var fuseAccessory = ConvertToJALLERIXAccessoryType(accessory);
                    if (fuseAccessory != null)
                    {
                        temporaryAccessoryList.Add(fuseAccessory);
                        CyveZoLogger.Instance.Log("Accessory:: Adding FuseAccessory: " + fuseAccessory.Type.GetDescription(), Category.Info);
                    }
                }

                accessoryList = new FuseAccessoriesCollection(temporaryAccessoryList).ToEnumerable();
            }
            return accessoryList;
        }
        private IEnumerable<FuseAccessory> ConvertClearedToDomainAccessoryList(IEnumerable<RatatoskAccessory> accessories)
        {
            IEnumerable<FuseAccessory> accessoryList = null;
            if (accessories != null)
            {
                var temporaryAccessoryList = new List<FuseAccessory>();

                foreach (var accessory in accessories)
                {
                    var fuseAccessory = ConvertToJALLERIXAccessoryType(accessory);
                    if (fuseAccessory != null)
                    {
                        temporaryAccessoryList.Add(fuseAccessory);
                    }
                }

                accessoryList = new FuseAccessoriesCollection(temporaryAccessoryList).ToEnumerable();
            }
            return accessoryList;
        }

        private bool CheckStopPairing(IEnumerable<RatatoskAccessory> accesories)
        {
            return _StopPairing;
        }

        /// <summary>
        /// Discoveries of type None are ignored. A type with no conversion gives null and is
        /// ignored as well.
        /// </summary>
        private void HearingInstrument_AccessoryDiscoveredHandler(object sender, AccessoryDiscoveredEventArgs e)
        {
            // The library calls this during classic pairing, and the BLE pairing callback calls it
            // directly, so both runs feed AccessoryDiscovered.
            if (e.Accessory.AccessoryType != RatatoskAccessoryType.Unknown)
            {
                var accessory = ConvertToJALLERIXAccessoryType(e.Accessory);
                if (accessory == null)
                {
                    return;
                }
                // Only the log text depends on the type: BLE TV streamers and spouse microphones
                // log type, serial number and name.
                if (accessory.Type == FuseAccessoryType.BleTvStreamer1 || accessory.Type == FuseAccessoryType.BleSpouseMicrophone1)
                {
                    CyveZoLogger.Instance.Log($"BLEPairing:: >>> BLE Accessory Discovered! Type={accessory.Type}, SerialNumber={accessory.SerialNumber}, Name={accessory.BleDeviceName}");
                } else
                {
                    CyveZoLogger.Instance.Log("Pairing >>> Accessory Discovered! In DeviceAccessories", Category.Info);
                }
                // Subscribers receive the converted object, so the pairing state set during
                // conversion is visible to them.
                AccessoryDiscovered?.Invoke(accessory.IsValid, accessory);
            }
        }

        public override void Dispose()
        {
            // We do not have any disposables
        }


        // -------------- Begin: added to facilate Ratatosk Data Extraction --------------
        public void LogPairingTable(EarSide side = EarSide.Both, [CallerMemberName] string caller = "")
        {
            // Both is split into separate Left and Right calls with the same caller text;
            // [CallerMemberName] fills caller with the calling member's name when none is passed.
            if (side.IsBinaural())
            {
                LogPairingTable(EarSide.Left, caller);
                LogPairingTable(EarSide.Right, caller);
                return;
            }

            // A side the session has no instrument for is skipped without any log line.
            var success = DeviceSession.GetHearingInstrumentSide().ContainsSide(side);

            if (success)
            {
                CyveZoLogger.Instance.Log($"Pairing table Accessory values for {side}, caller={caller}");
                // Raw entries are logged first: BLE-v2 entries with a public address log extra
                // fields such as serial number and auto-streaming, and the rest log the common
                // fields.
                var accessories = DeviceAccessories.ReadAccessoriesPairingTable(side);
                accessories?.ToList().ForEach(acc =>
                {
                    var msg = string.Empty;
                    if (acc.AccessoryType == RatatoskAccessoryType.BleTVStreamer1 || acc.AccessoryType == RatatoskAccessoryType.BleSpouseMicrophone1)
                    {
                        var ble2 = acc as Ble2Accessory;
                        if (ble2?.PublicAddress != null)
                        {
                            var publicAddress = string.Empty;
                            foreach (var ba in ble2.PublicAddress)
                            {
                                // Each byte is written in decimal after a space, so bytes 1, 2 and
                                // 255 give " 1 2 255".
                                publicAddress += " " + ba.ToString();
                            }
                            msg = $"RATATOSK Accessory: Type={ble2.AccessoryType}, NetworkAddress={ble2.NetworkAddress}, PublicAddress={publicAddress}, BleDeviceName={ble2.Name}, " +
                                $"SerialNumber={ble2.SerialNumber}, IsPaired={ble2.IsPaired}, PairingAction={ble2.PairingAction}, IsEnabled={ble2.IsEnabled}, IsAutomaticStreamingEnabled={ble2.IsAutomaticStreamingEnabled}";
                        }
                        else
                        {
                            msg = $"RATATOSK Accessory: Type={acc.AccessoryType}, BleDeviceName={acc.Name}, IsPaired={acc.IsPaired}, PairingAction={acc.PairingAction}, IsEnabled={acc.IsEnabled}";
                        }
                    }
                    else
                    {
                        msg = $"RATATOSK Accessory: Type={acc.AccessoryType}, BleDeviceName={acc.Name}, IsPaired={acc.IsPaired}, PairingAction={acc.PairingAction}, IsEnabled={acc.IsEnabled}";
                    }
                    CyveZoLogger.Instance.Log(msg);
                });

                CyveZoLogger.Instance.Log($"Pairing table FuseAccessory values for {side}, caller={caller}");
                var accessoryList = DeviceAccessories.ReadPairingTable(side);
                accessoryList?.ToList().ForEach(fuseAcc =>
                {
                    // Byte arrays are joined with dots, so bytes 10, 0 and 3 print as 10.0.3; null
                    // or empty arrays print as null.
                    var bleInfo = fuseAcc.BleInfo?.Any() == true ? string.Join(".", fuseAcc.BleInfo) : "null";
                    var bleByteAddress = fuseAcc.BleByteAddress?.Any() == true ? string.Join(".", fuseAcc.BleByteAddress) : "null";
                    var msg = $"FUSE Accessory Type={fuseAcc.Type}, BleDeviceName={fuseAcc.BleDeviceName}, IsPaired={fuseAcc.IsPaired}, IsSupported={fuseAcc.IsSupported}, SN={fuseAcc.SerialNumber}, " +
                        $"BleAddress={fuseAcc.BleAddress}, BleByteAddress={bleByteAddress}, BleInfo={bleInfo}, IsAutoStreamingOn = {fuseAcc.IsAutoStreamingOn}";
                    CyveZoLogger.Instance.Log(msg);
                });
            }
        }
        // -------------- End: added to facilate Ratatosk Data Extraction --------------

        #region BLE Accessory Pairing
        public async Task<IEnumerable<FuseAccessory>> PairNewBLEAccessories(IEnumerable<FuseAccessory> domainAccessories, int timeOut)
        {
            // Uses the same start guard as PairAccessoriesAsync, so classic and BLE runs exclude
            // each other through _IsPairing.
            if (!DeviceCommunication.IsAvailable() || (_IsPairing && !_StopPairing))
            {
                CyveZoLogger.Instance.Log("BLE Pairing >>> Unable to Start!", Category.Info);
                return null;
            }
            // Logs the library's own table for each connected side before anything is written.
            LogRatatoskAccessoriesPairingTable(caller: $"Ratatosk Pairing Table BEFORE Ble Pairing");

            _IsBLEPairing = true;
            _IsPairing = true;

            CyveZoLogger.Instance.Log("BLEPairing:: >>> Started!", Category.Info);
            // Writes the requested table through the public overload before the search, as the
            // classic run does.
            await SetAccessories(domainAccessories).ConfigureAwait(false);
            _StopPairing = false;
            var accessories = new List<RatatoskAccessory>();
            // Each discovery is kept, forwarded to the shared handler and answered with
            // !_StopPairing, so after StopPairing the callback returns false to the library.
            Func<RatatoskAccessory, bool> callback2 = (accessory) =>
                    {
                        accessories.Add(accessory);
                        HearingInstrument_AccessoryDiscoveredHandler(this, new AccessoryDiscoveredEventArgs(accessory));
                        return !_StopPairing;
                    };
            await DeviceTask.Run(() =>
            {

                // The search runs for a fixed 120 seconds over BLE only, with discoveries reported
                // through callback2.
                accessories = FittingSession.PairAccessories(

                    new PairAccessoriesOptions()
                      .WithDuration(TimeSpan.FromSeconds(120))
                      .WithProtocols(Protocols.Ble)
                      .WithAccessoryDiscoveredCallback(callback2)
                ).ToList();
            }, nameof(PairNewBLEAccessories), side: EarSide.None).ConfigureAwait(false);
            
            _IsPairing = false;
            CyveZoLogger.Instance.Log("BLEPairing:: >>> Stopped!", Category.Info);

            // Returns the converted list of the accessories the pairing call returned.
            return ConvertToDomainAccessoryList(accessories);
        }
        #endregion

        #region LogRatatoskAccessoriesPairingTable

        /// <summary>
        /// Logs, at Trace level, the table read directly from the library's HearingInstrument for
        /// each connected side, without any conversion to domain accessories.
        /// </summary>
        public void LogRatatoskAccessoriesPairingTable(EarSide side = EarSide.Both, [CallerMemberName] string caller = "")
        {
            if (side.IsBinaural())
            {
                LogRatatoskAccessoriesPairingTable(EarSide.Left, caller);
                LogRatatoskAccessoriesPairingTable(EarSide.Right, caller);
                return;
            }

            // Uses DeviceConnect.ConnectedSide, so only sides with a live connection are logged.
            var success = DeviceConnect.ConnectedSide.ContainsSide(side);
            if (success)
            {
                // Right is passed as side value 0 and any other side as 1.
                var accessories = HearingInstrument.ReadPairingTable((Ratatosk.Side)(side == EarSide.Right ? 0 : 1));
                CyveZoLogger.Instance.Log($"RATATOSKPairingTable:: RATATOSK Pairing table Accessory values for {side}, caller={caller}", Category.Trace);
                foreach (var acc in accessories)
                {
                    var msg = $"RATATOSKPairingTable:: AccessoryType={acc.AccessoryType}, BleDeviceName={acc.Name}, IsPaired={acc.IsPaired}, PairingAction={acc.PairingAction}, IsEnabled={acc.IsEnabled}";
                    CyveZoLogger.Instance.Log(msg, Category.Trace);
                };
            }

        }
        #endregion
    }
}
