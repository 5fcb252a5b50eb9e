/*
 * Starts, stops and checks programs on an instrument, and fills pointer tables in its storage
 * layout, all through the shared Blackboard. To start a program, its ProgramType is mapped to a
 * fast-load preset number and a GotoPreset event is sent. On I2C and BLE a firmware variable is
 * then polled until the application reports that it has booted. Application firmware is started by
 * writing its entry point into an init-pointer variable and then sending a StartApplication event;
 * only I2C and BLE allow this. FixupZeroPagePointers writes layout addresses into the embedded and
 * DFU pointer tables, and a do-not-boot flag is written and read at an Nvram address taken from
 * Blackboard properties.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using CyveZo.Algorithm.Dooku1;
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Ratatosk.Product;
    using CyveZo.Ratatosk.Product.Specialized;
    using System;
    using System.Linq;
    using System.Threading;

    public class StartHandler : BlackboardComponent
    {
        /// <summary>
        /// One slot of a pointer table: the layout item it points at, and how the address stored
        /// for that item is chosen.
        /// </summary>
        internal struct EmbeddedPointer
        {
            /// <summary>
            /// Key looked up in StorageLayout.LayoutItems; a name that is not in the layout yields
            /// a zero pointer rather than an error.
            /// </summary>
            public string Name;
            /// <summary>
            /// When false, the stored address is the item's StartAddress plus its MinimumSize; when
            /// true, it is the StartAddress alone. Only DfsFeatureData and TeleCoilDfsFeatureData
            /// set it in the tables below.
            /// </summary>
            public bool IgnoreMinSize;
        }

        /// <summary>
        /// Table of pointers embedded in Storage/Nvram.
        /// 
        /// This table must be sorted on address
        /// and all stored sections before SecuritySettingsCertificate
        /// must be listed to make sure no pointers points to 
        /// locations outside stored sections
        /// </summary>
        private static readonly EmbeddedPointer[] EmbeddedPointers = {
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
                                                                new EmbeddedPointer { Name = "MICalibrationData", IgnoreMinSize = false },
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
																new EmbeddedPointer { Name = "SecuritySettingsCertificate", IgnoreMinSize = false } 
                                                            };

        /// <summary>
        /// Entries for the DFU pointer table, written the same way as EmbeddedPointers: one 4-byte
        /// slot per entry in this order, so the seven entries fill 28 bytes. If the storage layout
        /// has no DfuPointerTable item, this list is skipped.
        /// </summary>
        private static readonly EmbeddedPointer[] DfuPointers = { new EmbeddedPointer { Name = "DfuDspCodeSlot", IgnoreMinSize = false }, 
                                                                   new EmbeddedPointer { Name = "DfuRadioCodeSlot", IgnoreMinSize = false },
                                                                   new EmbeddedPointer { Name = "DfuRadioMacLow", IgnoreMinSize = false },
                                                                   new EmbeddedPointer { Name = "DfuRadioMacHigh", IgnoreMinSize = false },
                                                                   new EmbeddedPointer { Name = "DfuFwCertificate", IgnoreMinSize = false },
                                                                   new EmbeddedPointer { Name = "DfuRadio2ndStageBootloaderCodeSlot", IgnoreMinSize = false },
                                                                   new EmbeddedPointer { Name = "DfuFwCertProtectedPointerTable", IgnoreMinSize = false }
                                                             };

        /// <summary>
        /// Names looked up on the Blackboard; the boot indicator, init pointer and last panic are
        /// read or written through Blackboard.Firmware.Variables, and the two table names through
        /// StorageLayout.LayoutItems.
        /// </summary>
        private const string BootIndicatorName = "VX_BootIndicator";
        private const string InitPtrName = "VY_Init_Ptr";
        private const string LastPanicName = "osSystemLastPanic";
        private const string EmbeddedpointerTableName = "PointerTable";
        private const string DfuPointerTableName = "DfuPointerTable";
        private const string OsAppAllowanceStatusName = "osAppStartAllowanceStatus";

        /// <summary>
        /// Buffer id passed to WriteGattLargeBuffer when the do-not-boot flag is set over BLE.
        /// </summary>
        private const short FitWriteIdDoNoBootFlag = 7;

        private const int IGNORE_CRC = -2;

        public void ConnectHearingInstrument(Channel channel)
        {
        }

        public void FinalizeHearingInstrument(Channel channel)
        {
        }

        [SharedCommand]
        public void StartProgram(Channel channel, ProgramType programType)
        {
            // Only SoundProcessing, DfsInitialization and InSituAudiometry map to a preset (13, 14, 15).
            // Other types throw before any event is sent.
            var fastLoadPresetNumber = ProgramTypeToFastLoadPresetNumber(programType);
            // Goes through the same range check, GotoPreset event and boot polling as a direct
            // preset start.
            StartFromPreset(channel, fastLoadPresetNumber);
        }

        [SharedCommand]
        public void StartProgram2(Channel channel, ProgramType programType)
        {
        }

        /// <summary>
        ///     Goes to the given preset. On I2C and BLE VX_BootIndicator is then read up to 4 times;
        ///     if it never holds 0x11E2 the last panic value is read and an exception is thrown.
        /// </summary>
        /// <param name="channel">
        ///     The channel.
        /// </param>
        /// <param name="presetNumber">
        ///     The numeric identifier for the preset.
        /// </param>
        /// <exception cref="AlgorithmException">
        ///     Error reported in VX_BootIndicator is not expected value, inspect VX_BootIndicator and the LastPanicName for clues
        /// </exception>
        [SharedCommand]
        public void StartFromPreset(Channel channel, int presetNumber)
        {
            // Value the application is expected to leave in VX_BootIndicator once it has booted;
            // it is compared as a signed 16-bit value after each read.
            var bootIndicatorValue = (short)0x11E2;

            // Presets 0 to 15 are accepted; anything else throws before any event is sent,
            // whatever the protocol.
            if ((presetNumber < 0) || (presetNumber > 15))
            {
                throw new ArgumentOutOfRangeException(string.Format("presetNumber should be in the range from 0..15, was {0}", presetNumber));
            }

            // The first GotoPreset is sent for every protocol. Only I2C and BLE go on to
            // check whether the application actually booted.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.GotoPreset, (short)presetNumber, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);

            // Every other protocol returns right after the first event, without any boot check.
            if (channel.CurrentProtocol == Protocols.I2C || channel.CurrentProtocol == Protocols.Ble)
            {
                // Both symbols are fetched up front so that the panic value can be read after the
                // last attempt.
                var bootIndicator = Blackboard.Firmware.Variables[BootIndicatorName] as VariableSymbol;
                var lastPanic = Blackboard.Firmware.Variables[LastPanicName] as VariableSymbol;

                // Up to four polls, each preceded by a 10 ms wait. A failed poll sends GotoPreset
                // again, so a start that never succeeds sends the event five times in all (one
                // before the loop, four inside it) and reads the indicator four times before
                // giving up.
                for (var i = 0; i < 4; i++)
                {
                    Thread.Sleep(10);

                    bootIndicator.Read(channel);

                    if ((short)bootIndicator.Value == bootIndicatorValue)
                    {
                        // On success the last panic value is never read.
                        return;
                    }

                    Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.GotoPreset, (short)presetNumber, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
                }

                // Read only after all four polls have failed, so that its value can go into the
                // exception text.
                lastPanic.Read(channel);

                // The format indexes are not in argument order: {0} is the expected value, {2} the
                // value read back and {1} the last panic value.
                throw new AlgorithmException(string.Format("StartFromPreset: VX_BootIndicator error - application has not changed it to 0x{0:X4} but has 0x{2:X4} - OS LastPanic=0x{1:X4}", bootIndicatorValue, lastPanic.Value, bootIndicator.Value));
            }
        }

        [SharedCommand]
        public void StopApplicationFirmware(Channel channel)
        {
            try
            {
                // The event parameter is 0, and the timeout is the same LoadPresetTimeOut property
                // used for preset starts.
                Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.StopApplication, 0, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
            }
            catch (CommunicationException e)
            {
                // A CommunicationException whose message contains this text is swallowed and the
                // stop counts as done. Any other CommunicationException goes back to the caller,
                // and other exception types are not caught at all.
                if (!e.Message.Contains("Result from characteristic"))
                {
                    throw e;
                }
            }
        }

        [SharedCommand]
        public void StopRunningProgram(Channel channel)
        {
            // Sends the same event as StopApplicationFirmware, with the same handling of the
            // characteristic result message.
            StopApplicationFirmware(channel);
        }

        [SharedCommand]
        public void StartApplicationFirmware(Channel channel, Firmware applicationfirmware)
        {
            // Only I2C and BLE can start application firmware. Every other protocol throws
            // before any write.
            if (!(channel.CurrentProtocol == Protocols.I2C || channel.CurrentProtocol == Protocols.Ble))
            {
                throw new NotSupportedException("StartApplicationFirmware() is not supported for protocol " + channel.CurrentProtocol.ToString());
            }

            // The init-pointer variable takes the 32-bit entry point as two 16-bit words, low word
            // first. For EntryPoint 0x00123456 the words are 0x3456 then 0x0012; a word of 0x8000
            // or above becomes a negative short but keeps its bits.
            var variables = Blackboard.Firmware.Variables[InitPtrName] as VariableSymbol;
            variables.Value = new[] { (short)((applicationfirmware.EntryPoint) & 0xFFFF), (short)((applicationfirmware.EntryPoint >> 16) & 0xFFFF) }; //These are set by platformhearinginstrument instance

            // Written before the StartApplication event is sent, so the instrument holds the new
            // entry point when the event runs.
            variables.Write(channel);

            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.StartApplication, 0, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
        }

        [SharedCommand]
        public short ProgramTypeToFastLoadPresetNumber(ProgramType type)
        {
            // Presets 13 to 15 line up with the names FastLoadPreset0 to FastLoadPreset2 in
            // ProgramTypeToFastLoadPresetName. OperatingSystem and any type not listed have no
            // fast-load preset and throw, so both switches must change together.
            switch (type)
            {
                case ProgramType.SoundProcessing: return 13;
                case ProgramType.DfsInitialization: return 14;
                case ProgramType.InSituAudiometry: return 15;
                default: throw new AlgorithmException(string.Format("Can not map ProgramType \"{0}\" to a fastload preset", type));
            }
        }

        [SharedCommand]
        public string ProgramTypeToFastLoadPresetName(ProgramType type)
        {
            // Must stay in step with ProgramTypeToFastLoadPresetNumber: SoundProcessing is preset
            // 13 and FastLoadPreset0, DfsInitialization is 14 and FastLoadPreset1, and so on.
            switch (type)
            {
                case ProgramType.SoundProcessing: return "FastLoadPreset0";
                case ProgramType.DfsInitialization: return "FastLoadPreset1";
                case ProgramType.InSituAudiometry: return "FastLoadPreset2";
                default: throw new AlgorithmException(string.Format("Can not map ProgramType \"{0}\" to a fastload preset", type));
            }
        }

        [SharedCommand]
        public int GetApplicationStartAddressInNvRam(ProgramType type)
        {
            // The code slot is chosen by GetCodeSlotNameFromProgramType, so an unmapped type
            // throws there; a layout item that is not a FirmwareItem fails the cast.
            var firmwareItem = (FirmwareItem)this.Blackboard.StorageLayout.LayoutItems[GetCodeSlotNameFromProgramType(type)];

            // The entry address in Nvram is the slot start plus the offset to its OS-specific
            // data; for example, a slot at 0x10000 with offset 0x40 gives 0x10040.
            var entryoffset = firmwareItem.StartAddress + firmwareItem.OffsetToOsSpecificData;

            if (firmwareItem is FirmwareWithOverlaysItem)
            {
                // For overlay firmware the signal pattern is OR-ed in rather than added, so bits
                // already set in the address stay set. With a pattern of 0x1000000, the example
                // above becomes 0x1010040.
                entryoffset |= (firmwareItem as FirmwareWithOverlaysItem).SignalPattern;
            }

            return entryoffset;
        }

        [SharedCommand]
        public FirmwareItem GetFirmwareItemForProgramType(ProgramType type)
        {
            // Same slot lookup as GetApplicationStartAddressInNvRam, without computing an address.
            return (FirmwareItem)this.Blackboard.StorageLayout.LayoutItems[GetCodeSlotNameFromProgramType(type)];
        }

        [SharedCommand]
        public string GetCodeSlotNameFromProgramType(ProgramType type)
        {
            // Unlike the fast-load mappings, this one covers OperatingSystem; any type not listed
            // throws.
            switch (type)
            {
                case ProgramType.OperatingSystem: return "OsCodeSlot";
                case ProgramType.DfsInitialization: return "DfsCodeSlot";
                case ProgramType.SoundProcessing: return "AudioCodeSlot";
                case ProgramType.InSituAudiometry: return "InSituCodeSlot";
                default: throw new AlgorithmException("Can not map program type to a Code slot name ");
            }
        }

        /// <summary>
        ///     Points the relocated storage identifier pointer at the relocated storage identifier
        ///     and fills the embedded and DFU pointer tables.
        /// </summary>
        /// <param name="realOsPointer">
        ///     The address of the operating system in flash
        /// </param>
        [SharedCommand]
        public void FixupZeroPagePointers(int realOsPointer)
        {
            // Both relocated storage items must exist; if either is missing, this throws before
            // any pointer or table is changed.
            if (!Blackboard.StorageLayout.LayoutItems.ContainsKey("RelocatedStorageIdentifier"))
            {
                throw new BlackboardException("RelocatedStorageIdentifier was not found in StorageLayout.LayoutItems");
            }

            if (!Blackboard.StorageLayout.LayoutItems.ContainsKey("RelocatedStorageIdentifierPointer"))
            {
                throw new BlackboardException("RelocatedStorageIdentifierPointer was not found in StorageLayout.LayoutItems");
            }

            var pointer = (RelocatedStorageIdentifierPointer)Blackboard.StorageLayout.LayoutItems["RelocatedStorageIdentifierPointer"];
            // The pointer takes the identifier's StartAddress as it is at the time of this call.
            pointer.Pointer = Blackboard.StorageLayout.LayoutItems["RelocatedStorageIdentifier"].StartAddress;

            // The embedded table is filled before the DFU table; each call returns without changes
            // if its table item is absent.
            SetPointersForTableName(EmbeddedpointerTableName, EmbeddedPointers);
            SetPointersForTableName(DfuPointerTableName, DfuPointers);
        }

        internal void SetPointersForTableName(string tableName, EmbeddedPointer[] pointers)
        {
            // A layout without this table is left as it is, with no error.
            if (!Blackboard.StorageLayout.LayoutItems.ContainsKey(tableName))
            {
                return;
            }

            // Byte offset into the table. Each entry takes 4 bytes, so entry n is written at 4*n,
            // and the 42 EmbeddedPointers fill 168 bytes.
            var pointerTableOffset = 0;

            foreach (var entry in pointers)
            {
                int pointerAddress;

                // An entry whose item is absent still gets its slot, holding address 0, so later
                // entries keep their offsets.
                if (Blackboard.StorageLayout.LayoutItems.ContainsKey(entry.Name))
                {
                    pointerAddress = Blackboard.StorageLayout.LayoutItems[entry.Name].StartAddress;

                    if (!entry.IgnoreMinSize)
                    {
                        // By default the pointer lands MinimumSize bytes past the item start. An
                        // item at 0x2000 with MinimumSize 0x100 gives 0x2100, while an
                        // IgnoreMinSize entry at the same place gives 0x2000.
                        pointerAddress += Blackboard.StorageLayout.LayoutItems[entry.Name].MinimumSize;
                    }
                }
                else
                {
                    pointerAddress = 0;
                }

                // SetData writes the address at the current offset in the table item.
                Blackboard.StorageLayout.LayoutItems[tableName].SetData(pointerTableOffset, pointerAddress);

                pointerTableOffset += 4;
            }
        }

        /// <summary>
        ///     This command writes the value of the DoNotBoot Flag in the NvRam.
        ///     We have two methods to write the flag.
        ///     If we are communicating via BLE we don't have FIT write unlock.
        ///     In this case we use FIT write id range (101-128) intended for writes even when FIT write unlock is locked and use this to write to some NvRam position used as DoNotBoot flag
        ///     the setting of correct postion to use as DoNotBoot flag must be done in the Blackboard as the OS baseline is not in control of this NvRam address
        ///     If we have FIT write unlock we can do it via FitReadWrite.
        /// </summary>
        /// <param name="channel">
        /// 	The channel.
        /// </param>
        /// <param name="value">
        /// 	The value to write to the flag, true or false.
        /// </param>
        [SharedCommand]
        public void SetDoNotBootFlag(Channel channel, bool value)
        {
            if (channel.CurrentProtocol == Protocols.Ble)
            {
                // Two words are sent: the flag value followed by 0.
                channel.WriteGattLargeBuffer(FitWriteIdDoNoBootFlag, new short[] { value.ToBool(), 0x00 }, true);
            }
            else
            {
                // Every protocol other than BLE writes straight to Nvram at the address held in
                // the DoNotBootFlagAddress property, so that property must be present and hold an
                // int.
                var address = (int)Blackboard.Properties["DoNotBootFlagAddress"].Value;
                // BitConverter lays the value out in the machine's byte order.
                var data = BitConverter.GetBytes(value.ToBool());

                new MemoryBlock8(new MemorySpace("Nvram", 1), address, data).Write(channel);
            }
        }

        /// <summary>
        ///     This command reads the value of the DoNotBoot Flag in the NvRam.
        /// </summary>
        /// <param name="channel">
        /// 	The channel.
        /// </param>
        /// <returns>
        /// 	Boolean value of the DoNotBoot flag
        /// </returns>
        [SharedCommand]
        public bool GetDoNotBootFlag(Channel channel)
        {
            // Reading always uses the Nvram path, on BLE as well, at the same property address the
            // non-BLE write uses.
            var address = (int)Blackboard.Properties["DoNotBootFlagAddress"].Value;
            // Four bytes are read, and the cast to short keeps only the low 16 bits of the
            // resulting Int32 before FromBool converts them. For example, bytes 01 00 00 00 on a
            // little-endian machine give the short 1.
            var data = new byte[4];

            new MemoryBlock8(new MemorySpace("Nvram", 1), address, data).Read(channel);

            return ((short)BitConverter.ToInt32(data, 0)).FromBool();
        }
    }
}
