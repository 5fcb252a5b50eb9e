/*
 * Starts, stops and locates firmware programs on a device through blackboard commands and storage
 * layout items. Program types are mapped to fast-load preset numbers, preset names and code slot
 * names. StartProgram feeds the preset number into StartFromPreset, which raises a GotoPreset
 * event and, on the RacpGn protocols, polls a firmware boot indicator variable with retries.
 * StartApplicationFirmware writes a firmware entry point into an init pointer variable before
 * raising StartApplication, and it needs direct memory access on the channel.
 * FixupZeroPagePointers rebuilds three pointer tables in the storage layout from the start
 * addresses of named layout items.
 */
using System;
using System.Threading;

using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// Blackboard component whose shared commands act on the channel passed in. Apart from the
    /// do-not-boot flag it holds no per-instance state, and reads everything else from the
    /// Blackboard firmware variables, properties and storage layout.
    /// </summary>
    public class StartHandler : BlackboardComponent
    {
        /// <summary>
        /// Firmware variable polled after a preset switch to see whether the application has
        /// started.
        /// </summary>
        private const string BootIndicatorName = "VX_BootIndicator";
        /// <summary>
        /// Firmware variable that receives the firmware entry point as two 16-bit words before
        /// StartApplication is raised.
        /// </summary>
        private const string InitPtrName = "VY_Init_Ptr";
        /// <summary>
        /// Firmware variable that is read only when boot confirmation fails, so that its value can
        /// go into the exception message.
        /// </summary>
        private const string LastPanicName = "osSystemLastPanic";
        /// <summary>
        /// Storage layout item names of the three pointer tables that FixupZeroPagePointers fills.
        /// A table that is missing from the layout is skipped.
        /// </summary>
        private const string EmbeddedpointerTableName = "PointerTable";
        private const string DfuPointerTableName = "DfuPointerTable";
        private const string ServiceModePointerTableName = "ServiceModePointerTable";
        private const short FitWriteIdDoNoBootFlag = 7;
        /// <summary>
        /// Only SetDoNotBootFlag and GetDoNotBootFlag touch this field, and neither of them writes
        /// it to the device.
        /// </summary>
        private bool _doNotBootFlag;

        /// <summary>
        /// One entry of a pointer table: the layout item to point at, and whether the pointer
        /// targets the item start instead of its start plus its minimum size.
        /// </summary>
        internal struct EmbeddedPointer
        {
            public string Name;
            public bool IgnoreMinSize;
        }

        public void ConnectHearingInstrument(Channel channel)
        {
        }

        public void FinalizeHearingInstrument(Channel channel)
        {
        }

        [SharedCommand]
        public void StartProgram(Channel channel, ProgramType programType)
        {
            // Program1 to Program3 map to presets 13 to 15. Any other type throws here, before any
            // device traffic.
            var presetNumber = ProgramTypeToFastLoadPresetNumber(programType);
            StartFromPreset(channel, presetNumber);
        }

        [SharedCommand]
        public void StartProgram2(Channel channel, ProgramType programType)
        {
        }

        [SharedCommand]
        public void StartFromPreset(Channel channel, int presetNumber)
        {
            // Only presets 0 to 15 pass. The preset is then cast to short for the event parameter.
            if (presetNumber < 0 || presetNumber > 15)
            {
                throw new ArgumentOutOfRangeException(string.Format("presetNumber should be in the range from 0..15, was {0}", presetNumber));
            }

            // The event timeout is taken from the LoadPresetTimeOut blackboard property, the same
            // as for the stop and start events below.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.GotoPreset, (short)presetNumber, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);

            // Only the RacpGn and RacpGn2 protocols get boot confirmation. With any other protocol
            // the method returns right after the first event, without checking.
            if (channel.CurrentProtocol == Protocols.RacpGn || channel.CurrentProtocol == Protocols.RacpGn2)
            {
                var bootindicator = Blackboard.Firmware.Variables[BootIndicatorName];
                var lastpanic = Blackboard.Firmware.Variables[LastPanicName];
                // The loop runs up to four times: wait 10 ms, read the indicator, return if it
                // equals 0x11E2, otherwise resend GotoPreset. Counting the first send, GotoPreset
                // goes out at most five times and about 40 ms of sleep pass before the method
                // gives up.
                var retries = 0;
                do
                {
                    Thread.Sleep(10);
                    bootindicator.Read(channel);
                    if ((short)bootindicator.Value == 0x11E2)
                    {
                        return;
                    }
                    Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.GotoPreset, (short)presetNumber, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
                    retries++;
                } while (retries < 4);
               
                // LastPanic is read only on this failure path. In the message, argument {1} is
                // LastPanic and {2} is the last boot indicator value that was read.
                lastpanic.Read(channel);
                throw new AlgorithmException(string.Format("StartFromPreset: VX_BootIndicator error - application has not changed it to 0x{0:X4} but has 0x{2:X4} - OS LastPanic=0x{1:X4}", (short)0x11E2, lastpanic.Value, bootindicator.Value));
            }
        }

        [SharedCommand]
        public void StopApplicationFirmware(Channel channel)
        {
            // StopApplication is sent with parameter 0 and the preset load timeout.
            try
            {
                Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.StopApplication, 0, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
            }
            catch (CyveZo.Ratatosk.CommunicationException comex)
            {
                // A communication error whose message contains "Result from characteristic" is
                // swallowed and the method returns normally. Any other communication error is
                // thrown again.
                if (!comex.Message.Contains("Result from characteristic"))
                {
                    throw comex;
                }
            }
        }

        [SharedCommand]
        public void StopRunningProgram(Channel channel)
        {
            // Has the same effect as StopApplicationFirmware.
            StopApplicationFirmware(channel);
        }
        [SharedCommand]
        public void StartApplicationFirmware(Channel channel, Firmware applicationfirmware)
        {
            // Writing VY_Init_Ptr needs direct memory access, so without it the method throws
            // before anything reaches the device.
            if (!channel.CanUseDirectMemoryAccess)
            {
                throw new BlackboardException("Direct memory access has not been enabled");
            }
            var varInitptr = Blackboard.Firmware.Variables[InitPtrName];
            // The entry point is split low word first, so 0x00123456 becomes { 0x3456, 0x0012 }.
            varInitptr.Value = new[] { (short)(0xFFFF & applicationfirmware.EntryPoint),
                                       (short)(0xFFFF & (applicationfirmware.EntryPoint >> 16)) };
            // The pointer has to be written before StartApplication is raised, because that event
            // is sent with parameter 0 and carries no address of its own.
            varInitptr.Write(channel);
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.StartApplication, 0, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
        }

        [SharedCommand]
        public short ProgramTypeToFastLoadPresetNumber(ProgramType type)
        {
            // Accepts the same three program types as ProgramTypeToFastLoadPresetName. Program1
            // gives preset 13 there and the name FastLoadPreset0.
            switch (type)
            {
                case ProgramType.Program1:
                    return 13;
                case ProgramType.Program2:
                    return 14;
                case ProgramType.Program3:
                    return 15;
                default:
                    throw new AlgorithmException(string.Format("Can not map ProgramType \"{0}\" to a fastload preset", type));
            }
        }

        [SharedCommand]
        public string ProgramTypeToFastLoadPresetName(ProgramType type)
        {
            // Names count from 0 while preset numbers start at 13, so Program2 gives
            // FastLoadPreset1 here and preset 14 above.
            switch (type)
            {
                case ProgramType.Program1:
                    return "FastLoadPreset0";
                case ProgramType.Program2:
                    return "FastLoadPreset1";
                case ProgramType.Program3:
                    return "FastLoadPreset2";
                default:
                    throw new AlgorithmException(string.Format("Can not map ProgramType \"{0}\" to a fastload preset", type));
            }
        }

        [SharedCommand]
        public int GetApplicationStartAddressInNvRam(ProgramType type)
        {
            // The cast throws InvalidCastException if the layout item for the slot is not a
            // FirmwareItem.
            var codeslot = (FirmwareItem)Blackboard.StorageLayout.LayoutItems[GetCodeSlotNameFromProgramType(type)];
            // The address is the slot start plus the offset to the OS-specific data. For a slot
            // with overlays the signal pattern is ORed in, so start 0x1000, offset 0x20 and
            // pattern 0x10000000 give 0x10001020.
            var result = codeslot.StartAddress + codeslot.OffsetToOsSpecificData;
            var codeslotWithOverlays = codeslot as FirmwareWithOverlaysItem;
            if (codeslotWithOverlays != null)
            {
                result |= codeslotWithOverlays.SignalPattern;
            }
            return result;
        }

        [SharedCommand]
        public FirmwareItem GetFirmwareItemForProgramType(ProgramType type)
        {
            // Uses the same slot lookup and cast as GetApplicationStartAddressInNvRam, but returns
            // the item itself.
            return (FirmwareItem)Blackboard.StorageLayout.LayoutItems[GetCodeSlotNameFromProgramType(type)];
        }

        [SharedCommand]
        public string GetCodeSlotNameFromProgramType(ProgramType type)
        {
            // Os is accepted here but not by the fast-load mappings. Program1 maps to the audio
            // slot, Program2 to the Dfs slot and Program3 to the InSitu slot.
            switch (type)
            {
                case ProgramType.Os:
                    return "OsCodeSlot";
                case ProgramType.Program2:
                    return "DfsCodeSlot";
                case ProgramType.Program1:
                    return "AudioCodeSlot";
                case ProgramType.Program3:
                    return "InSituCodeSlot";
                default:
                    throw new AlgorithmException("Can not map program type to a Code slot name ");
            }
        }

        [SharedCommand]
        public void FixupZeroPagePointers(int realOsPointer)
        {
            // Both layout items must exist. The checks run before anything is changed, so a
            // missing item leaves the layout as it was.
            if (!Blackboard.StorageLayout.LayoutItems.ContainsKey("RelocatedStorageIdentifier"))
            {
                throw new BlackboardException("RelocatedStorageIdentifier was not found in StorageLayout.LayoutItems");
            }
            if (!Blackboard.StorageLayout.LayoutItems.ContainsKey("RelocatedStorageIdentifierPointer"))
            {
                throw new BlackboardException("RelocatedStorageIdentifierPointer was not found in StorageLayout.LayoutItems");
            }
            ((RelocatedStorageIdentifierPointer)Blackboard.StorageLayout.LayoutItems["RelocatedStorageIdentifierPointer"]).Pointer = Blackboard.StorageLayout.LayoutItems["RelocatedStorageIdentifier"].StartAddress;
            // Once the relocated identifier pointer holds the identifier's start address, the
            // three tables are rebuilt. A table that is absent from the layout is skipped inside
            // SetPointersForTableName.
            SetPointersForTableName(EmbeddedpointerTableName , EmbeddedPointers);
            SetPointersForTableName(DfuPointerTableName      , DfuPointers);
            SetPointersForTableName(ServiceModePointerTableName, ServiceModePointers);
        }

        /// <summary>
        /// Entry i is written at byte offset 4*i, so inserting or reordering entries moves every
        /// later pointer. Entries flagged IgnoreMinSize point at the item start; all the others
        /// point past the item's minimum size.
        /// </summary>
        readonly static EmbeddedPointer[] EmbeddedPointers = new[]
                {
                    new EmbeddedPointer { Name = "OsCodeSlot",IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "RadioCodeSlot",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "Radio2ndStageBootloaderCodeSlot",IgnoreMinSize = false } ,
                    new EmbeddedPointer { Name = "RadioMacLow",IgnoreMinSize = false } ,
                    new EmbeddedPointer { Name = "RadioMacHigh" ,IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "ADLShadow",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "DfsInitLayoutItem" ,IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "TeleCoilDfsInitLayoutItem" ,IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "MiniIdentification" ,IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "MiniIdentificationBackup" ,IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "OsPreset", IgnoreMinSize = false },
                    new EmbeddedPointer { Name = "PresetTable", IgnoreMinSize = false },
                    new EmbeddedPointer { Name = "GlobalPreset", IgnoreMinSize = false },
                    new EmbeddedPointer { Name = "CombinedPreset", IgnoreMinSize = false },
                    new EmbeddedPointer { Name = "GattDatabaseStatic", IgnoreMinSize = false },
                    new EmbeddedPointer { Name = "GattDatabase" ,IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "GattDatabaseBackup",IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "SecurityData1" ,IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "SecurityData2" ,IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "MICoilCalibrationData" ,IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "MIConfigurationData" ,IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "DeviceSpecificApplicationCalibration",IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "FeatureDataTable", IgnoreMinSize = false } ,
                    new EmbeddedPointer { Name = "EnvironmentDataTable", IgnoreMinSize = false } ,
                    new EmbeddedPointer { Name = "PricePointCertificate", IgnoreMinSize = false } ,
                    new EmbeddedPointer { Name = "DfsFeatureData" ,IgnoreMinSize =true} ,
                    new EmbeddedPointer { Name = "TeleCoilDfsFeatureData" ,IgnoreMinSize =true} ,
                    new EmbeddedPointer { Name = "HardwareInitData" ,IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "PersistentDataSpace" ,IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "PublicKeys",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "DeviceId",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "BluetoothData",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "MFIData",IgnoreMinSize =false } ,
                    new EmbeddedPointer { Name = "RdCertificate",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "DSPFlashCertificate",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "CalroVoFamilyCertificate",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "Fingerprint",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "DSPFlashCertProtectedPointerTable",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "AudioCodeSlot",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "BatteryVariantIdentification",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "PtsGattDatabase",IgnoreMinSize =false} ,
                    new EmbeddedPointer { Name = "SecuritySettingsCertificate",IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "ConfigurationData",IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "SelfFittingData",IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "RadioODLCodeSlot",IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "FeatureData"                    ,IgnoreMinSize = true },
                    new EmbeddedPointer { Name = "ProductConfigurationVersion"    ,IgnoreMinSize = true },
                    new EmbeddedPointer { Name = "FittingBlockVersion"            ,IgnoreMinSize = true },
                    new EmbeddedPointer { Name = "BondingTable1"                  ,IgnoreMinSize = false },
                    new EmbeddedPointer { Name = "BondingTable2"                  ,IgnoreMinSize = false },
                    new EmbeddedPointer { Name = "BleBondingShadow"               ,IgnoreMinSize = false }
                };

        /// <summary>
        /// Includes DfuPointerTable, so the service mode table also records where that table lies
        /// in the layout.
        /// </summary>
        readonly static EmbeddedPointer[] ServiceModePointers = new[] {
                    new EmbeddedPointer { Name = "DspInit2CodeSlot",IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "ServiceModeDspCodeSlot",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "ServiceModeRadioCodeSlot",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "ServiceModeRadioMacLow",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "ServiceModeRadioMacHigh",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "ServiceModeRadioBootloaderCodeSlot",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "BluetoothData",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "DfcRepairKeys",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "DeviceId",IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "HDIIdentifier",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "CalroVoFamilyCertificate",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "DfuPointerTable",IgnoreMinSize = false} ,
                    new EmbeddedPointer { Name = "DfuFwCertificate",IgnoreMinSize = false},
                    new EmbeddedPointer { Name = "ServiceModeRadioPublicKeys",IgnoreMinSize = false}
                    };

        /// <summary>
        /// Seven entries of four bytes each, written at offsets 0 to 24.
        /// </summary>
        readonly static EmbeddedPointer[] DfuPointers = new[]
                    {
                    new EmbeddedPointer { Name = "DfuDspCodeSlot",                     IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "DfuRadioCodeSlot",                   IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "DfuRadioMacLow",                     IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "DfuRadioMacHigh",                    IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "DfuFwCertificate",                   IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "DfuRadio2ndStageBootloaderCodeSlot", IgnoreMinSize =false},
                    new EmbeddedPointer { Name = "DfuFwCertProtectedPointerTable",     IgnoreMinSize =false},
                    };



        /// <summary>
        /// Fills a table layout item with four-byte pointers, one per entry in array order,
        /// starting at offset 0.
        /// </summary>
        internal void SetPointersForTableName(string tableName, EmbeddedPointer[] pointers)
        {
            if (!Blackboard.StorageLayout.LayoutItems.ContainsKey(tableName))
            {
                return;
            }
            // A variable-size table is cleared before it is filled. Any other table is written
            // over without clearing.
            if (Blackboard.StorageLayout.LayoutItems[tableName] is VariableSizeLayoutItem)
            {
                Blackboard.StorageLayout.LayoutItems[tableName].Clear();
            }
            var offset = 0;
            foreach (var pick in pointers)
            {
                int address;
                // An entry whose layout item is absent still takes its slot and is written as 0,
                // which keeps later offsets in place. For example, an item at 0x2000 with minimum
                // size 0x10 writes 0x2010, or 0x2000 when IgnoreMinSize is set.
                if (Blackboard.StorageLayout.LayoutItems.ContainsKey(pick.Name))
                {
                    address = Blackboard.StorageLayout.LayoutItems[pick.Name].StartAddress;
                    if (!pick.IgnoreMinSize)
                    {
                        address += Blackboard.StorageLayout.LayoutItems[pick.Name].MinimumSize;
                    }
                }
                else
                {
                    address = 0;
                }
                Blackboard.StorageLayout.LayoutItems[tableName].SetData(offset, address);
                offset += 4;
            }
        }

        [SharedCommand]
        public void SetDoNotBootFlag(Channel channel, bool value)
        {
            // Stored only in this instance; the channel is not used.
            _doNotBootFlag = value;
        }

        [SharedCommand]
        public bool GetDoNotBootFlag(Channel channel)
        {
            return _doNotBootFlag;
        }
    }
}
