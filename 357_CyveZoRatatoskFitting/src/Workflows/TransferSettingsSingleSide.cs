/*
 * Moves one side's hearing instrument settings onto a newly built instrument model that matches
 * the device's current name. TransferSettings builds a source instrument from a name rebuilt out
 * of the node's BLE identifier and fitting block version, and reads the device's fitting block
 * into it. It then builds a target from the node's plain device name and finalizes it. Fitting
 * block items are copied either through a blackboard command on the target or through a per-item
 * fallback. The target is then connected over a new channel, receives the source's programs, and
 * replaces the session's instrument for that side. Progress is reported at steps 0 to 6 through
 * OnProgressChanged.
 */
using NLog;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class TransferSettingsSingleSide : IReportProgress
    {
        private readonly FittingNetworkNode _node;
        private readonly Side _side;
        /// <summary>
        /// Denominator for progress, since steps run from 0 to 6: step 2 gives (int)(2/6.0*100) =
        /// 33 percent, and step 6 gives 100.
        /// </summary>
        private const int TotalSteps = 6;

        /// <summary>
        /// Set by TransferSettings from the target instrument and read later by
        /// TransferSettingsBetweenHearingInstruments to choose between the command path and the
        /// fallback, so it must be assigned before that call.
        /// </summary>
        private BlackboardCommand _transferSettingsBlackboardCommand;

        #region CONSTRUCTORS
        public TransferSettingsSingleSide(FittingSession fittingSession, FittingSessionTransferSettingsOptions options, Side side)
        {
            FittingSession = fittingSession;
            Options = options;
            _side = side;

            // The node is captured once here for progress messages; TransferSettings looks the
            // node up again for the actual work.
            _node = FittingSession.GetFittingNetworkNode(side);
        }

        #endregion

        internal static readonly Logger Logger = LogManager.GetLogger("Ratatosk.WorkFlow");
        private FittingSession FittingSession { get; }

        private FittingSessionTransferSettingsOptions Options { get; }

        /// <summary>
        /// Display name matched in the fallback switch, and reported when the target lacks a GATT
        /// database item.
        /// </summary>
        private const string GattDatabaseLayoutName = "GattDatabase";

        public event EventHandler<OperationProgressEventArgs> OnProgressChanged;
        
        /// <summary>
        /// Returns early without error when no transfer is required and none is forced. It also
        /// returns early when the target lacks the import command and force is off, by which point
        /// the source has already been read and the target finalized.
        /// </summary>
        public void TransferSettings()
        {
            try
            {
                var node = FittingSession.GetFittingNetworkNode(_side);
                var step = 0;
                RaiseProgressChanged(step++);
                // ForceSettingsTransfer overrides the node's own IsSettingsTransferRequired flag.
                if (!Options.ForceSettingsTransfer && !node.IsSettingsTransferRequired)
                {
                    Logger.Debug($"TransferSettings: SettingsTransfer is not required for node={node}");
                    return;
                }

                // Checked up front because both source and target creation invoke the mapping
                // function.
                if (Options.DeviceNameToXdiNameMappingFunction == null)
                {
                    throw new TransferSettingsException("FittingSessionTransferSettingsOptions does not contain valid DeviceNameToXdiNameMappingFunction",
                        _side, TransferSettingsErrorCode.ValidateException);
                }
                var sourceHearingInstrument = CreateSourceHearingInstrumentFromNode(node);
                RaiseProgressChanged(step++);
                SwitchToFittingModeAndReadFittingBlockFromSide(sourceHearingInstrument, _side);
                RaiseProgressChanged(step++);

                // The target is built from the node's plain DeviceName, while the source uses a
                // name rebuilt with brand and version info, so the two can map to different XDI
                // models.
                var targetHearingInstrument = CreateHearingInstrumentFromDeviceName(node.DeviceName);
                try
                {
                    targetHearingInstrument.FinalProgramming();
                }
                catch (Exception e)
                {
                    throw new TransferSettingsException("Unable to do finalProgramming",
                        _side, TransferSettingsErrorCode.FinalProgrammingException, e);
                }
                
                RaiseProgressChanged(step++);
                _transferSettingsBlackboardCommand = QueryBlackboardCommand(targetHearingInstrument);
                // When forced, a missing command does not stop the transfer;
                // TransferSettingsBetweenHearingInstruments then takes the fallback path.
                if (_transferSettingsBlackboardCommand == null && !Options.ForceSettingsTransfer)
                {
                    Logger.Debug($"SettingsTransfer is not supported by {node}. Exiting");
                    return;
                }
                
                TransferSettingsBetweenHearingInstruments(sourceHearingInstrument, targetHearingInstrument, node.FittingBlockVersion);
                RaiseProgressChanged(step++);

                Channel targetChannel;
                try
                {
                    targetChannel = Channel.CreateChannel(FittingSession.CommunicationDevice, _side);
                }
                catch (Exception e)
                {
                    throw new TransferSettingsException("Unable to create Channel",
                        _side, TransferSettingsErrorCode.CreateChannelException, e);
                }

                try
                {
                    targetHearingInstrument.Connect(targetChannel, true, true, false);
                }
                catch (Exception e)
                {
                    throw new TransferSettingsException("Unable to connect",
                        _side, TransferSettingsErrorCode.ConnectException, e);
                }
                
                RaiseProgressChanged(step++);
                // Programs are aligned only after the target connects, and the session's
                // instrument is replaced only after alignment succeeds, so an earlier failure
                // leaves the session's current instrument in place.
                TransferProgramsBetweenHearingInstruments(sourceHearingInstrument, targetHearingInstrument);
                UpdateFittingSessionHearingInstrument(targetHearingInstrument);
                RaiseProgressChanged(step);
            }
            catch (Exception e)
            {
                // TransferSettingsExceptions thrown by the helpers pass through with their
                // specific error code; anything else is wrapped with the Unknown code.
                if (e is TransferSettingsException)
                {
                    throw;
                }
                throw new TransferSettingsException("Unknown exception is throw in TransferSettings",
                    _side, TransferSettingsErrorCode.Unknown, e);
            }
        }

        #region PRIVATE HELPERS
        /// <summary>
        /// Any side other than Left or Right, such as Both, leaves the session unchanged.
        /// </summary>
        private void UpdateFittingSessionHearingInstrument(HearingInstrument targetHearingInstrument)
        {
            if (_side == Side.Left)
            {
                FittingSession.LeftInstrument = targetHearingInstrument;
                FittingSession.LeftInstrument.IsConnected = true;
                if (Logger.IsTraceEnabled)
                    Logger.Trace("Updated FittingSession.LeftInstrument with " + targetHearingInstrument.Name);
            }
            else if (_side == Side.Right)
            {
                FittingSession.RightInstrument = targetHearingInstrument;
                FittingSession.RightInstrument.IsConnected = true;
                if (Logger.IsTraceEnabled)
                    Logger.Trace("Updated FittingSession.RightInstrument with " + targetHearingInstrument.Name);
            }
        }

        private void TransferProgramsBetweenHearingInstruments(HearingInstrument sourceHearingInstrument, HearingInstrument targetHearingInstrument)
        {
            // Default options: missing properties are ignored, and neither an issue callback nor
            // an instrument creator is set.
            var alignOptions = new AlialleRenInstrumentsOptions();
            try
            {
                // The source is passed by ref, so the callee may replace the local reference; the
                // error message below names whatever the reference points to at that point.
                targetHearingInstrument.TransferProgramsFromHearingInstrument(ref sourceHearingInstrument, alignOptions);
            }
            catch (Exception e)
            {
                throw new TransferSettingsException($"Unable to align programs from source={sourceHearingInstrument.Name}, target={targetHearingInstrument.Name}",
                    _side, TransferSettingsErrorCode.UnableToAlignPrograms, e);
            }
        }

        private static BlackboardCommand QueryBlackboardCommand(HearingInstrument hearingInstrument)
        {
            // Returns null when the target program's blackboard has no such command, which the
            // caller treats as "not supported" unless the transfer is forced.
            if (hearingInstrument.Program.Blackboard.Commands.ContainsKey("SettingsTransferHandler.ImportLegacyFittingBlockData"))
            {
                return hearingInstrument.Program.Blackboard.Commands["SettingsTransferHandler.ImportLegacyFittingBlockData"];
            }
            return null;
        }

        private void TransferSettingsBetweenHearingInstruments(HearingInstrument sourceHearingInstrument, HearingInstrument targetHearingInstrument, Version sourceVersion)
        {
            // Items come from the source fitting block after the device read, in sorted order. The
            // list is materialized so it can be both logged and passed on.
            var layoutItems = sourceHearingInstrument.StorageLayout.FittingBlock.SortedLayoutItems.ToList();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"Identified writable layoutitems in FittingBlock={string.Join(",", layoutItems.Select(item => { return item.DisplayName; }))}");
            }
            if (_transferSettingsBlackboardCommand != null)
            {
                try
                {
                    // The command receives the source items and the node's fitting block version
                    // as its two arguments; the fallback and the GATT page-version step are then
                    // skipped.
                    _transferSettingsBlackboardCommand.Invoke(new object[] { layoutItems, sourceVersion });
                }
                catch (Exception e)
                {
                    throw new TransferSettingsException("Error occurs in invoking blackboardCommand",
                        _side, TransferSettingsErrorCode.BlackboardException, e);
                }

            }
            else
            {
                TransferSettingsFallback(layoutItems, targetHearingInstrument);
                //Update targethearing instrument gattpageversion in fitting block to match with the Target Instrument.
                UpdateTheGattPageVersion(layoutItems.FirstOrDefault(i => (i is GattDatabaseLayoutItem) && i.IsInFittingBlock) as GattDatabaseLayoutItem,
                targetHearingInstrument.StorageLayout.FittingBlock.SortedLayoutItems.FirstOrDefault(i => (i is GattDatabaseLayoutItem) && i.IsInFittingBlock) as GattDatabaseLayoutItem,
                targetHearingInstrument);
            }
        }

        private void UpdateTheGattPageVersion(GattDatabaseLayoutItem sourceGatt, GattDatabaseLayoutItem targetGatt, HearingInstrument targetHearingInstrument)
        {
            try
            {
                if (sourceGatt == null || targetGatt == null) return;
                // Only the first page of each GATT item is examined and written.
                var version = sourceGatt.Pages.First().Version;
                Logger.Trace("Source Gatt Page version:" + version.ToString());
                Logger.Trace("Source Gatt Page is used:" + sourceGatt.Pages.First().IsUsed.ToString());
                Logger.Trace("Source Gatt Raw data\n" + sourceGatt.RawData.ToHexString());
                // Odd versions are rounded up to the next even number and even ones are copied as
                // they are: 3 becomes 4 and 4 stays 4. The unchecked byte cast turns 255 into 0.
                if (version % 2 != 0)
                {
                    targetGatt.Pages.First().Version = (byte)(version + 1);
                }
                else
                {
                    targetGatt.Pages.First().Version = version;
                }
                Logger.Trace("Target Gatt Page version:" + targetGatt.Pages.First().Version.ToString());
                Logger.Trace("Target Gatt Page is used:" + targetGatt.Pages.First().IsUsed.ToString());
                Logger.Trace("Target Gatt Raw data\n" + targetGatt.RawData.ToHexString());
                // The edited target item is written back into the target's fitting block.
                targetHearingInstrument.FittingBlock.CopyDataFrom(targetGatt);
            }
            catch (Exception e)
            {
                throw new TransferSettingsException("Error occurs in UpdateTheGattPageVersion",
                    _side, TransferSettingsErrorCode.UpdateTheGattPageVersionException, e);
            }
        }

        private void TransferSettingsFallback(IEnumerable<LayoutItem> layoutItems, HearingInstrument targetHearingInstrument)
        {
            try
            {
                // Each source item is matched to a target item by DisplayName. Any exception from
                // that lookup or from a copy is wrapped below as
                // TransferSettingsFallbackException.
                foreach (LayoutItem layoutItem in layoutItems)
                {
                    var targetLayoutItem = targetHearingInstrument.StorageLayout.LayoutItems[layoutItem.DisplayName];
                    switch (layoutItem.DisplayName)
                    {
                        // Preset items take nothing from the source; the target's own item data is
                        // written into its fitting block.
                        case "OsPreset":
                        case "PresetTable":
                        case "CombinedPreset":
                        case "GlobalPreset":
                            targetHearingInstrument.FittingBlock.CopyDataFrom(targetLayoutItem);
                            break;
                        case GattDatabaseLayoutName:
                            // Copies matching entries into the target item before it is written to
                            // the fitting block. If the target item is not a
                            // GattDatabaseLayoutItem, the cast yields null and CopyGattDatabase
                            // throws.
                            CopyGattDatabase(layoutItem as GattDatabaseLayoutItem, targetLayoutItem as GattDatabaseLayoutItem);
                            // when there are two version of the same item, for instance GattDatabase does, targetLayoutItem.CopyDataFromLayouItem doesn't work
                            // In these cased we need to CopyDataFrom with LayoutItem object instead of LayoutItem.Name. The overload method chosed depends on the type of the parameter.
                            targetHearingInstrument.FittingBlock.CopyDataFrom(targetLayoutItem);
                            break;
                        // Other items copy the first Size − MinimumSize bytes of the source
                        // starting at offset 0; for example, Size 20 with MinimumSize 4 copies 16
                        // bytes.
                        default:
                            // Correct for potentially different sizes of source and destination items.
                            byte[] range = layoutItem.GetRange(0, layoutItem.Size - layoutItem.MinimumSize);
                            targetLayoutItem.SetRange(0, range);
                            // This AfterRead might break some items, but it only seems to affect HearingInstrumentName
                            // which doesn't suffer from not being updated.
                            if (!(targetLayoutItem is GattDatabaseWithNoBackupItem))
                                targetLayoutItem.AfterRead();
                            // some targetLayoutItem do not precisely match sourceLayoutItem. Instead of copying from the source, copy from the target.
                            targetHearingInstrument.FittingBlock.CopyDataFrom(targetLayoutItem);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                throw new TransferSettingsException("Error occurs in TransferSettingsFallback",
                    _side, TransferSettingsErrorCode.TransferSettingsFallbackException, e);
            }
            
        }

        /// <summary>
        /// Only entries that exist in both databases with the same value type and the same size are
        /// copied; all other target entries keep their values.
        /// </summary>
        private void CopyGattDatabase(GattDatabaseLayoutItem sourceGattdatabase, GattDatabaseLayoutItem targetGattDatabaseLayout)
        {
            if (targetGattDatabaseLayout == null)
            {
                throw new TransferSettingsException($"Could not find layoutItem: {GattDatabaseLayoutName}.",
                    _side, TransferSettingsErrorCode.ValidateException);
            }

            foreach (var targetGattEntry in targetGattDatabaseLayout.Entries)
            {
                if (sourceGattdatabase.ContainsEntry(targetGattEntry.Name))
                {
                    var sourceGattEntry = sourceGattdatabase.Entries.FirstOrDefault(p => p.Name.Equals(targetGattEntry.Name));
                    if (sourceGattEntry != null
                        && targetGattEntry.Value.GetType() == sourceGattEntry.Value.GetType()
                        && targetGattEntry.Size == sourceGattEntry.Size)
                    {
                        targetGattDatabaseLayout[targetGattEntry.Name] = sourceGattEntry.Value;
                    }
                }
            }
        }

        private HearingInstrument CreateHearingInstrumentFromDeviceName(string deviceName)
        {
            // A null or empty mapping result is an error, and the message repeats the device name
            // for diagnosis.
            var xdi = Options.DeviceNameToXdiNameMappingFunction.Invoke(deviceName);
            if (string.IsNullOrEmpty(xdi))
            {
                throw new TransferSettingsException(
                    $"Unable to map DeviceName to XDI: DeviceName={deviceName}, XDI Source={xdi}",
                    _side, TransferSettingsErrorCode.UnableToMapDeviceNameToXdi);
            }
            return CreateHearingInstrument(xdi);
        }

        private void SwitchToFittingModeAndReadFittingBlockFromSide(HearingInstrument hi, Side side)
        {
            try
            {
                // This is a separate channel from the one TransferSettings later creates to
                // connect the target.
                var channel = Channel.CreateChannel(FittingSession.CommunicationDevice, side);

                // BLE channels use a different read command with an extra true argument; other
                // protocols use the standard read command.
                if (channel.CurrentProtocol == Protocols.Ble)
                {
                    hi.Commands["FittingBlockHandler.BleReadFittingBlock"].Execute(channel, true);
                }
                else
                {
                    hi.Commands["FittingBlockHandler.ReadFittingBlock"].Execute(channel);
                }

                hi.Connect(channel);
                //Check if any space is reserved for FittingSoftwareInfoSpace and update the memory with FittingSoftwareInfoSpace postion if present.
                var fittingInfopage = hi.FittingBlock.SortedLayoutItems.FirstOrDefault(it => it.DisplayName == "FittingSoftwareInfoSpace");
                if (fittingInfopage != null)
                {
                    hi.FittingBlock.CopyDataInto(fittingInfopage);
                }
                hi.Read(channel);   // Sets the device to Fitting Mode and reads the Fitting Block from device
            }
            catch (Exception e)
            {
                throw new TransferSettingsException($"Unable to read fittingblock and connect to device={_node}",
                    _side, TransferSettingsErrorCode.UnableToReadFittingBlock, e);
            }
        }

        /// <summary>
        /// The instance type is looked up by XDI name through Configuration, and any failure is
        /// reported as UnableToCreateHearingInstrument.
        /// </summary>
        private HearingInstrument CreateHearingInstrument(string name)
        {
            try
            {
                return Configuration.CreateInstance<HearingInstrument>(name);
            }
            catch (Exception e)
            {
                throw new TransferSettingsException($"Unable to create HearingInstrument from name={name}",
                    _side, TransferSettingsErrorCode.UnableToCreateHearingInstrument, e);
            }
        }

        /// <summary>
        /// Builds the source device name from the node's stored BleIdentifier when one exists.
        /// Otherwise it parses DeviceName and fills in brand and calibration power level from the
        /// node.
        /// </summary>
        private string GenerateSourceDeviceNameFromFittingNetworkNode(FittingNetworkNode node)
        {
            CyveZo.XPlatform.BleIdentifier.BleIdentifier bleIdentifier;

            if (node.BleIdentifier != null)
            {
                try
                {
                    bleIdentifier = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(node.BleIdentifier);
                }
                catch (Exception e)
                {
                    throw new TransferSettingsException($"Unable to create BleIdentifier from {node.BleIdentifier}",
                        _side, TransferSettingsErrorCode.UnableToCreateBleIdentifier, e);
                }
            }
            else
            {
                try
                {
                    bleIdentifier = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(node.DeviceName)
                    {
                        Brand = node.BrandInfo,
                        CalibrationPowerlevel = node.DeviceConfiguration
                    };
                }
                catch (Exception e)
                {
                    throw new TransferSettingsException("Unable to create BleIdentifier from " + node.DeviceName,
                        _side, TransferSettingsErrorCode.UnableToCreateBleIdentifier, e);
                }
            }

            // Version parts map Major to TDI major, Minor to TDI minor, Build to CDI and Revision
            // to FDI, each truncated to a byte. An undefined Build or Revision of -1 becomes 255.
            if (node.FittingBlockVersion != null)
            {
                bleIdentifier.VersionTdiMajor = (byte)node.FittingBlockVersion.Major;
                bleIdentifier.VersionTdiMinor = (byte)node.FittingBlockVersion.Minor;
                bleIdentifier.VersionCdi = (byte)node.FittingBlockVersion.Build;
                bleIdentifier.VersionFdi = (byte)node.FittingBlockVersion.Revision;
            }
            try
            {
                return bleIdentifier.ToDeviceNameWithBrandAndVersionInfo();
            }
            catch (Exception e)
            {
                throw new TransferSettingsException($"Unable to convert BleIdentifier ToDeviceNameWithBrandAndVersionInfo, bleIdentifier={bleIdentifier}",
                    _side, TransferSettingsErrorCode.UnableToConvertBleIdentifier, e);
            }
        }

        private HearingInstrument CreateSourceHearingInstrumentFromNode(FittingNetworkNode node)
        {
            var deviceName = GenerateSourceDeviceNameFromFittingNetworkNode(node);
            // The source XDI is looked up with the rebuilt name that includes brand and version
            // info.
            var xdi = Options.DeviceNameToXdiNameMappingFunction.Invoke(deviceName);
            if (string.IsNullOrEmpty(xdi))
            {
                throw new TransferSettingsException(
                    $"Unable to map DeviceName to XDI: DeviceName={node.DeviceName}, XDI Source={xdi}",
                    _side, TransferSettingsErrorCode.UnableToMapDeviceNameToXdi);
            }
            return CreateHearingInstrument(xdi);
        }
        #endregion
        /// <summary>
        /// The handler is copied to a local before the null check so that a concurrent unsubscribe
        /// cannot clear it between the check and the call. For example, step 5 gives
        /// (int)(5/6.0*100) = 83 percent, and the message carries the serial number of the node
        /// captured in the constructor.
        /// </summary>
        private void RaiseProgressChanged(int step)
        {
            var onProgressChanged = OnProgressChanged;
            if (onProgressChanged != null)
            {
                var percentage = (int)(step / (double)TotalSteps * 100);
                onProgressChanged.Invoke(this, new OperationProgressEventArgs(percentage, "TransferSetting.Serial=" + _node?.SerialNumber));
            }
        }
    }
}
