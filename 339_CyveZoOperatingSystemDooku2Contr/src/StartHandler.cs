/*
 * Starts and stops application firmware on a hearing instrument and fills pointer tables in the
 * storage layout. StartProgram maps a program type to fast-load preset 13, 14 or 15 and passes it
 * to StartFromPreset. StartFromPreset sends GotoPreset and, on OneWire and Hybrid protocols, polls
 * the boot indicator until it reads 0x11E2, resending the event after each miss and throwing after
 * four misses. FixupZeroPagePointers first writes the relocated storage identifier's address into
 * its pointer item, then fills three pointer tables. Each table entry is 4 bytes and holds a
 * layout item's start address, plus its minimum size unless that entry ignores it.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using System;
    using System.Threading;
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Ratatosk.Product;
    using CyveZo.Ratatosk.Product.Specialized;
    using CyveZo.XPlatform.HardwareExtensions;

    /// <summary>
    /// Each public command carries SharedCommand and works through Blackboard's firmware variables,
    /// properties, commands and storage layout.
    /// </summary>
    public class StartHandler : BlackboardComponent
    {
        // Note: This list must match the layout exactly - also note that the order is the order in which the items appear in the table
        private static readonly EmbeddedPointer[] EmbeddedPointers =
            {
                new EmbeddedPointer { Name = "OsCodeSlot", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "RadioCodeSlot", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "Radio2ndStageBootloaderCodeSlot", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "RadioMacLow", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "RadioMacHigh", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "ADLShadow", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "DfsInitLayoutItem", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "TeleCoilDfsInitLayoutItem", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "MiniIdentification", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "MiniIdentificationBackup", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "OsPreset", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "PresetTable", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "GlobalPreset", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "CombinedPreset", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "GattDatabaseStatic", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "GattDatabase", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "GattDatabaseBackup", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "SecurityData1", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "SecurityData2", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "MICoilCalibrationData", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "MIConfigurationData", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "DeviceSpecificApplicationCalibration", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "FeatureDataTable", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "EnvironmentDataTable", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "PricePointCertificate", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfsFeatureData", IgnoreMinSize = true }, 
                new EmbeddedPointer { Name = "TeleCoilDfsFeatureData", IgnoreMinSize = true },
                new EmbeddedPointer { Name = "HardwareInitData", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "PersistentDataSpace", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "PublicKeys", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "DeviceId", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "BluetoothData", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "MFIData", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "RdCertificate", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DSPFlashCertificate", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "CalroVoFamilyCertificate", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "Fingerprint", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "DSPFlashCertProtectedPointerTable", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "AudioCodeSlot", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "BatteryVariantIdentification", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "PtsGattDatabase", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "SecuritySettingsCertificate", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "ConfigurationData", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "SelfFittingData", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "RadioODLCodeSlot", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "FeatureData", IgnoreMinSize = true },
                new EmbeddedPointer { Name = "ProductConfigurationVersion", IgnoreMinSize = true },
                new EmbeddedPointer { Name = "FittingBlockVersion", IgnoreMinSize = true },
            };

        // Note: This list must match the layout exactly - also note that the order is the order in which the items appear in the table
        private static readonly EmbeddedPointer[] ServiceModePointers =
            {
                new EmbeddedPointer { Name = "DspInit2CodeSlot", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "ServiceModeDspCodeSlot", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "ServiceModeRadioCodeSlot", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "ServiceModeRadioMacLow", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "ServiceModeRadioMacHigh", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "ServiceModeRadioBootloaderCodeSlot", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "BluetoothData", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfcRepairKeys", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DeviceId", IgnoreMinSize = false }, 
                new EmbeddedPointer { Name = "HDIIdentifier", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "CalroVoFamilyCertificate", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfuPointerTable", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfuFwCertificate", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "ServiceModeRadioPublicKeys", IgnoreMinSize = false }
            };

        // Note: This list must match the layout exactly - also note that the order is the order in which the items appear in the table
        private static readonly EmbeddedPointer[] DfuPointers =
            {
                new EmbeddedPointer { Name = "DfuDspCodeSlot", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfuRadioCodeSlot", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfuRadioMacLow", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfuRadioMacHigh", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfuFwCertificate", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfuRadio2ndStageBootloaderCodeSlot", IgnoreMinSize = false },
                new EmbeddedPointer { Name = "DfuFwCertProtectedPointerTable", IgnoreMinSize = false }
            };

        /// <summary>
        /// StartFromPreset polls this firmware variable after GotoPreset and treats 0x11E2 as a
        /// successful start.
        /// </summary>
        private const string BootIndicatorName = "VX_BootIndicator";
        /// <summary>
        /// StartApplicationFirmware writes the application entry point into this firmware variable
        /// as two 16-bit words.
        /// </summary>
        private const string InitPtrName = "VY_Init_Ptr";
        /// <summary>
        /// This variable is read only to put the OS last panic value into the error message when
        /// the boot check fails.
        /// </summary>
        private const string LastPanicName = "osSystemLastPanic";
        /// <summary>
        /// These are the layout item names of the three pointer tables filled by
        /// FixupZeroPagePointers. A table that is not in the layout is skipped, not reported.
        /// </summary>
        private const string EmbeddedpointerTableName = "PointerTable";
        private const string DfuPointerTableName = "DfuPointerTable";
        private const string ServiceModePointerTableName = "ServiceModePointerTable";
        private const Int16 FitWriteIdDoNoBootFlag = 7;

        /// <summary>
        /// This flag is held only in this object's memory. The SetDoNotBootFlag and
        /// GetDoNotBootFlag commands write and read it, and neither uses its channel argument.
        /// </summary>
        private bool _doNotBootFlag;

        /// <summary>
        /// This method has no body.
        /// </summary>
        public void ConnectHearingInstrument(Channel channel)
        {
        }

        /// <summary>
        /// This method has no body. TransducerModule.SetFittedReceiverData names it in a RunBefore
        /// attribute.
        /// </summary>
        public void FinalizeHearingInstrument(Channel channel)
        {
        }

        [SharedCommand()]
        public void StartProgram(Channel channel, ProgramType programType)
        {
            // Only three program types have a preset number. Any other type throws here, before
            // any event reaches the instrument.
            var number = this.ProgramTypeToFastLoadPresetNumber(programType);
            this.StartFromPreset(channel, number);
        }

        /// <summary>
        /// This method takes the same arguments as StartProgram but sends nothing to the
        /// instrument.
        /// </summary>
        [SharedCommand()]
        public void StartProgram2(Channel channel, ProgramType programType)
        {
        }
        
        [SharedCommand()]
        public void StartFromPreset(Channel channel, Int32 presetNumber)
        {
            // Presets outside 0..15 are rejected before anything is sent. For example, 16 or -1
            // throws ArgumentOutOfRangeException.
            if (presetNumber < 0 || presetNumber > 15)
            {
                throw new ArgumentOutOfRangeException(string.Format(@"presetNumber should be in the range from 0..15, was {0}", presetNumber));
            }
            
            // Both event parameters are narrowed to Int16: the preset number and the
            // LoadPresetTimeOut property.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.GotoPreset, (Int16)presetNumber, (Int16)Blackboard.Properties["LoadPresetTimeOut"].Value);

            // Only these two protocols get the boot check. On any other protocol the method
            // returns right after the first GotoPreset.
            if (channel.CurrentProtocol == Ratatosk.Protocols.OneWire || channel.CurrentProtocol == Ratatosk.Protocols.Hybrid)
            {
                // Both variables are looked up once, before the loop. The panic variable is read
                // from the device only if every check fails.
                var bootIndicator = Blackboard.Firmware.Variables[BootIndicatorName];
                var panicCayse = Blackboard.Firmware.Variables[LastPanicName];
                // Counts the retries. The loop does at most four reads, each followed by a resend
                // when the check fails, so up to five GotoPreset events go out in total, and the
                // last resend is never checked.
                int counter = 0;

                do
                {
                    // Sometimes we get the response too fast or something...
                    Thread.Sleep(10);

                    // Reads the variable over the channel, then compares its value with 0x11E2.
                    bootIndicator.Read(channel);
                    if ((Int16)bootIndicator.Value == 0x11E2)
                    {
                        return; // All is well...
                    }

                    // Send the GotoPreset again - there might have been a glitch in the communication...
                    Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.GotoPreset, (Int16)presetNumber, (Int16)Blackboard.Properties["LoadPresetTimeOut"].Value);

                    counter++;
                }
                while (counter < 4);

                // After the fourth failed check, the panic value is read so it can go into the
                // exception message.
                panicCayse.Read(channel);
                // The placeholders are out of order on purpose: {0} is the expected 0x11E2, {1} is
                // the panic value, and {2} is the last boot indicator value read.
                throw new AlgorithmException(string.Format("StartFromPreset: VX_BootIndicator error - application has not changed it to 0x{0:X4} but has 0x{2:X4} - OS LastPanic=0x{1:X4}", (Int16)0x11E2, panicCayse.Value, bootIndicator.Value));
            }
        }

        [SharedCommand()]
        public void StopApplicationFirmware(Channel channel)
        {
            try
            {
                // StopApplication carries a zero parameter and the preset load timeout.
                Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.StopApplication, (Int16)0, (Int16)Blackboard.Properties["LoadPresetTimeOut"].Value);
            }
            catch (CyveZo.Ratatosk.CommunicationException e)
            {
                // We ignore any error that claims there is no response from the 
                // library - as this is what happens when we ask the instrument 
                // to stop to reply
                if (!e.Message.Contains("Result from characteristic"))
                {
                    // A communication error without that text is rethrown. Exceptions of other
                    // types are not caught here.
                    throw e;
                }

                // Continue...
            }
        }

        [SharedCommand()]
        public void StopRunningProgram(Channel channel)
        {
            // Stopping the running program is done the same way as stopping the application
            // firmware.
            this.StopApplicationFirmware(channel);
        }

        [SharedCommand()]
        public void StartApplicationFirmware(Channel channel, Firmware applicationfirmware)
        {
            // Writing the init pointer needs direct memory access on the channel, so this check
            // comes before any write.
            if (!channel.CanUseDirectMemoryAccess)
            {
                throw new BlackboardException(@"Direct memory access has not been enabled");
            }

            var initPtr = Blackboard.Firmware.Variables[InitPtrName];
            // The entry point is split into low and high 16-bit words, low word first. For
            // example, 0x00012345 gives {0x2345, 0x0001}.
            initPtr.Value = new[]
                            {
                                (Int16)(0xFFFF & (applicationfirmware.EntryPoint)), 
                                (Int16)(0xFFFF & (applicationfirmware.EntryPoint >> 16))
                            };

            // The pointer is written to the instrument before the StartApplication event is sent.
            initPtr.Write(channel);

            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.StartApplication, (Int16)0, (Int16)Blackboard.Properties["LoadPresetTimeOut"].Value);
        }

        [SharedCommand()]
        public short ProgramTypeToFastLoadPresetNumber(ProgramType type)
        {
            // Only these three program types have a fast-load preset. OperatingSystem, or any
            // other value, throws AlgorithmException.
            switch (type)
            {
                case ProgramType.HearingInstrumentApplicationProgram:
                    return 13;
                case ProgramType.DiagnosticSelfFittingProgram:
                    return 14;
                case ProgramType.InSituSelfFittingProgram:
                    return 15;
                default:
                    throw new AlgorithmException(string.Format(@"Can not map ProgramType ""{0}"" to a fastload preset", type));
            }
        }

        [SharedCommand()]
        public string ProgramTypeToFastLoadPresetName(ProgramType type)
        {
            // This covers the same three types as ProgramTypeToFastLoadPresetNumber, which pairs
            // 13 with FastLoadPreset0, 14 with FastLoadPreset1 and 15 with FastLoadPreset2.
            switch (type)
            {
                case ProgramType.HearingInstrumentApplicationProgram:
                    return "FastLoadPreset0";
                case ProgramType.DiagnosticSelfFittingProgram:
                    return "FastLoadPreset1";
                case ProgramType.InSituSelfFittingProgram:
                    return "FastLoadPreset2";
                default:
                    throw new AlgorithmException(string.Format(@"Can not map ProgramType ""{0}"" to a fastload preset", type));
            }
        }

        [SharedCommand()]
        public int GetApplicationStartAddressInNvRam(ProgramType type)
        {
            // A type with no code slot throws from the name lookup, and an item that is not a
            // FirmwareItem throws on the cast.
            FirmwareItem lastItem = (FirmwareItem)Blackboard.StorageLayout.LayoutItems[this.GetCodeSlotNameFromProgramType(type)];

            // The base address is the slot's start address plus the offset to its OS-specific
            // data.
            Int32 address = lastItem.StartAddress + lastItem.OffsetToOsSpecificData;

            var overlayItem = lastItem as FirmwareWithOverlaysItem;
            if (overlayItem != null)
            {
                // For slots with overlays, the signal pattern is ORed into the address. For
                // example, start 0x1000 plus offset 0x20 with pattern 0x100000 gives 0x101020.
                address |= overlayItem.SignalPattern;
            }

            return address;
        }

        [SharedCommand()]
        public FirmwareItem GetFirmwareItemForProgramType(ProgramType type)
        {
            // This is the same lookup as GetApplicationStartAddressInNvRam, but it returns the
            // layout item itself.
            return (FirmwareItem)Blackboard.StorageLayout.LayoutItems[this.GetCodeSlotNameFromProgramType(type)];
        }

        [SharedCommand()]
        public string GetCodeSlotNameFromProgramType(ProgramType type)
        {
            // Four program types map to a code slot, including OperatingSystem, which has no
            // fast-load preset. Any other value throws AlgorithmException.
            switch (type)
            {
                case ProgramType.OperatingSystem:
                    return "OsCodeSlot";
                case ProgramType.DiagnosticSelfFittingProgram:
                    return "DfsCodeSlot";
                case ProgramType.HearingInstrumentApplicationProgram:
                    return "AudioCodeSlot";
                case ProgramType.InSituSelfFittingProgram:
                    return "InSituCodeSlot";
                default:
                    throw new AlgorithmException(@"Can not map program type to a Code slot name ");
            }
        }

        [SharedCommand()]
        public void FixupZeroPagePointers(Int32 realOsPointer)
        {
            // Both relocated storage items are checked before anything is written. A missing one
            // throws and leaves the layout unchanged.
            if (!Blackboard.StorageLayout.LayoutItems.ContainsKey(@"RelocatedStorageIdentifier"))
            {
                throw new BlackboardException(@"RelocatedStorageIdentifier was not found in StorageLayout.LayoutItems");
            }

            if (!Blackboard.StorageLayout.LayoutItems.ContainsKey(@"RelocatedStorageIdentifierPointer"))
            {
                throw new BlackboardException(@"RelocatedStorageIdentifierPointer was not found in StorageLayout.LayoutItems");
            }

            ((RelocatedStorageIdentifierPointer) Blackboard.StorageLayout.LayoutItems[@"RelocatedStorageIdentifierPointer"]).Pointer = Blackboard.StorageLayout.LayoutItems["RelocatedStorageIdentifier"].StartAddress;

            // The three tables are then filled in turn from their matching pointer lists.
            this.SetPointersForTableName(EmbeddedpointerTableName, EmbeddedPointers);
            this.SetPointersForTableName(DfuPointerTableName, DfuPointers);
            this.SetPointersForTableName(ServiceModePointerTableName, ServiceModePointers);
        }

        /// <summary>
        /// Writes one 4-byte entry per list element into the named table, in list order. This is
        /// why each pointer array must follow its table's layout exactly.
        /// </summary>
        internal void SetPointersForTableName(String tableName, EmbeddedPointer[] pointers)
        {
            // A layout without this table is left alone and no exception is thrown.
            if (!Blackboard.StorageLayout.LayoutItems.ContainsKey(tableName))
            {
                return;
            }

            // Variable-size tables are cleared before the entries are written.
            if (Blackboard.StorageLayout.LayoutItems[tableName] is VariableSizeLayoutItem)
            {
                Blackboard.StorageLayout.LayoutItems[tableName].Clear();
            }

            // Entry n lands at offset 4*n. For example, the third pointer in a list is written at
            // offset 8.
            int offsetInTable = 0;
            foreach (var embeddedPointer in pointers)
            {
                int value;
                if (Blackboard.StorageLayout.LayoutItems.ContainsKey(embeddedPointer.Name))
                {
                    // The pointer value starts from the named item's start address.
                    value = Blackboard.StorageLayout.LayoutItems[embeddedPointer.Name].StartAddress;

                    // If we are running a programming simulation, the current min sizes for the layout items will bee wrong, because the file size was probably different
                    if (!embeddedPointer.IgnoreMinSize)
                    {
                        // For example, start 0x2000 with minimum size 0x100 gives 0x2100. Entries
                        // with IgnoreMinSize keep the plain start address 0x2000.
                        value += Blackboard.StorageLayout.LayoutItems[embeddedPointer.Name].MinimumSize;
                    }
                }
                else
                {
                    // A named item missing from the layout still takes its slot, written as zero,
                    // so the entries after it keep their offsets.
                    value = 0;
                }

                // The offset is advanced whether the value is real or zero.
                Blackboard.StorageLayout.LayoutItems[tableName].SetData(offsetInTable, value);
                offsetInTable += 4;
            }
        }

        [SharedCommand()]
        public void SetDoNotBootFlag(Channel channel, bool value)
        {
            this._doNotBootFlag = value;
        }

        [SharedCommand()]
        public bool GetDoNotBootFlag(Channel channel)
        {
            return this._doNotBootFlag;
        }

        /// <summary>
        /// Pairs a layout item name with whether its minimum size is left out of the pointer value.
        /// </summary>
        internal struct EmbeddedPointer
        {
            public string Name;
            public bool IgnoreMinSize;
        }
    }
}
