/*
 * Starts, stops and checks application firmware on the device through the blackboard. Start and
 * stop requests go out as events through the OsEventHandler.ExecuteEventWithParameter command. The
 * main path is StartFromPreset: on IPv4A it first enforces the app start allowance variable, then
 * sends the StartFromPreset event, and on IPv4A or AlleRenDevelopment it polls the boot indicator,
 * resending the event, until the application confirms the start. Program types map to fastload
 * presets, code slots and NVRAM addresses. FixupZeroPagePointers rewrites pointer items in the
 * storage layout to point at their target items, and the do-not-boot flag is written and read over
 * GATT or at an NVRAM address.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Exceptions;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    public class StartHandler : BlackboardComponent
    {

        /// <summary>
        /// Firmware variable names looked up in Blackboard.Firmware.Variables: the boot indicator,
        /// last panic and allowance status by StartFromPreset, and the init pointer by
        /// StartApplicationFirmware.
        /// </summary>
        private const string BootIndicatorName = "VX_BootIndicator";
        private const string InitPtrName = "VY_Init_Ptr";
        private const string LastPanicName = "VY_LastPanic";
        private const string OsAppAllowanceStatusName = "osAppStartAllowanceStatus";

        private readonly static Logger Logger = LogManager.GetLogger("Ratatosk.Communication");

        public void ConnectHearingInstrument(Channel channel)
        {
        }

        public void FinalizeHearingInstrument(Channel channel)
        {
        }

        /// <summary>Signal the CS app to load the specified program.</summary>
        [SharedCommand]
        public void StartProgram(Channel channel, ProgramType programType)
        {
            // Only Diagnostic, AbsoluteMinimum and Minimum map to a preset (13, 14, 15); any other
            // program type throws before anything is sent to the device.
            int presetnumber = ProgramTypeToFastLoadPresetNumber(programType);
            StartFromPreset(channel, presetnumber);
        }

        [SharedCommand]
        public void StartProgram2(Channel channel, ProgramType programType)
        {
        }

        [SharedCommand]
        public void StartFromPreset(Channel channel, int presetNumber)
        {
            // Accepts 0 through 15 inclusive and checks before any device access, so an
            // out-of-range number leaves the device untouched.
            if (presetNumber < 0 || presetNumber > 15)
            {
                throw new ArgumentOutOfRangeException(string.Format("presetNumber should be in the range from 0..15, was {0}", presetNumber));
            }

            if (channel.CurrentProtocol == Protocols.IPv4A)
            {
                var appAllowedVar = Blackboard.Firmware.Variables[OsAppAllowanceStatusName];
                appAllowedVar.Read(channel);
                // This check runs only on IPv4A. Pass continues, Unchanged is overwritten with
                // Pass on the device and then continues, and CertificateFail, RadioIDFail or any
                // other value throws, so no start event is sent.
                short appAllowed = (short)(appAllowedVar.Value);
                switch (appAllowed)
                {
                    case (short)PCAppAllowanceCheckResult.Pass:
                        break;
                    case (short)PCAppAllowanceCheckResult.CertificateFail:
                        throw new CyveZo.Ratatosk.Product.BlackboardException("Not allowed to start application due to pricepoint certificate check fail!");
                    case (short)PCAppAllowanceCheckResult.Unchanged:
                        Logger.Warn("W appAllowed is 2 so PC should overwrite it");
                        appAllowedVar.Value = (short)PCAppAllowanceCheckResult.Pass;
                        appAllowedVar.Write(channel);
                        break;
                    case (short)PCAppAllowanceCheckResult.RadioIDFail:
                        throw new CyveZo.Ratatosk.Product.BlackboardException("Not allowed to start application due to radio ID check fail");
                    default:
                        throw new CyveZo.Ratatosk.Product.BlackboardException("Not allowed to start application due to the unknown value:" + (short)(appAllowedVar.Value));
                }
            }

            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"](channel, (short)OsEventHandler.Events.StartFromPreset, (short)presetNumber, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);

            // Only IPv4A and AlleRenDevelopment confirm the start; on other protocols the method
            // returns as soon as the event has been sent.
            if (channel.CurrentProtocol == Protocols.IPv4A || channel.CurrentProtocol == Protocols.AlleRenDevelopment)
            {
                VariableSymbol bootIndicatorVariable = Blackboard.Firmware.Variables[BootIndicatorName];
                VariableSymbol lastPanicVariable = Blackboard.Firmware.Variables[LastPanicName];

                // Each pass waits 10 ms, reads VX_BootIndicator and returns once it equals 0x11E2,
                // otherwise resends the event; with cnt counting to 4 that is at most four reads
                // and four resends after the first send.
                int cnt = 0;
                do
                {
                    Thread.Sleep(10);
                    bootIndicatorVariable.Read(channel);
                    if ((short)bootIndicatorVariable.Value == 0x11E2)
                    {
                        // Everything seems fine, return
                        return;
                    }
                    Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"](channel, (short)OsEventHandler.Events.StartFromPreset, (short)presetNumber, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
                    cnt++;
                }
                while (cnt < 4);

                // LastPanic is read only on failure; the format string puts it in {1} and the last
                // read boot indicator in {2}.
                lastPanicVariable.Read(channel);
                throw new AlgorithmException(string.Format("StartFromPreset: VX_BootIndicator error - application has not changed it to 0x{0:X4} but has 0x{2:X4} - OS LastPanic=0x{1:X4}", (short)0x11E2, lastPanicVariable.Value, bootIndicatorVariable.Value));
            }
        }

        [SharedCommand]
        public void StopApplicationFirmware(Channel channel)
        {
            // The swallowed exception is matched on its message text, so a change in that wording
            // makes the stop throw; every other CommunicationException propagates.
            try
            {
                Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"](channel, (short)OsEventHandler.Events.StopApplicationFirmware, (short)0, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
            }
            catch (CommunicationException e)
            {
                //predictable transport protocol exception when channel switches to boot-loader
                if (!e.Message.Contains("Result from characteristic")) throw e;
            }
        }

        [SharedCommand]
        public void StopRunningProgram(Channel channel)
        {
            // Delegates to StopApplicationFirmware, so it shares its exception handling.
            StopApplicationFirmware(channel);
        }

        [SharedCommand]
        public void StartApplicationFirmware(Channel channel, Firmware applicationfirmware)
        {
            if (channel.CurrentProtocol != Protocols.IPv4A && channel.CurrentProtocol != Protocols.AlleRenDevelopment)
            {
                throw new NotSupportedException("StartApplicationFirmware() is not supported for protocol " + channel.CurrentProtocol);
            }

            VariableSymbol initPtr = Blackboard.Firmware.Variables[InitPtrName];
            // The entry point is cast to short and written before the LoadAppFromSource event is
            // sent, so the pointer is already on the device when the event runs.
            initPtr.Value = (short)applicationfirmware.EntryPoint;
            initPtr.Write(channel);

            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"](channel, (short)OsEventHandler.Events.LoadAppFromSource, (short)0, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
        }

        /// <summary>Map ProgramType to presetnumber for fastload.</summary>
        [SharedCommand]
        public short ProgramTypeToFastLoadPresetNumber(ProgramType type)
        {
            // Covers the same three program types as ProgramTypeToFastLoadPresetName: Diagnostic
            // gives 13 and FastLoadPreset0, AbsoluteMinimum 14 and FastLoadPreset1, Minimum 15 and
            // FastLoadPreset2; all lie inside the 0..15 range StartFromPreset accepts.
            switch (type)
            {
                case ProgramType.Diagnostic:
                    return 13;
                case ProgramType.AbsoluteMinimum:
                    return 14;
                case ProgramType.Minimum:
                    return 15;
                default:
                    throw new AlgorithmException(string.Format("Can not map ProgramType \"{0}\" to a fastload preset", type));
            }
        }

        /// <summary>Map ProgramType to Fastload preset name.</summary>
        [SharedCommand]
        public string ProgramTypeToFastLoadPresetName(ProgramType type)
        {
            switch (type)
            {
                case ProgramType.Diagnostic:
                    return "FastLoadPreset0";
                case ProgramType.AbsoluteMinimum:
                    return "FastLoadPreset1";
                case ProgramType.Minimum:
                    return "FastLoadPreset2";
                default:
                    throw new AlgorithmException(string.Format("Can not map ProgramType \"{0}\" to a fastload preset", type));
            }
        }

        [SharedCommand]
        public int GetApplicationStartAddressInNvRam(ProgramType type)
        {
            // The cast requires the slot's layout item to be a FirmwareItem; Minimum has no code
            // slot, so it throws in GetCodeSlotNameFromProgramType.
            FirmwareItem firmwareItem = (FirmwareItem)Blackboard.StorageLayout.LayoutItems[GetCodeSlotNameFromProgramType(type)];
            // Example: StartAddress 0x1000 plus OffsetToOsSpecificData 0x20 gives 0x1020, and with
            // SignalPattern 0x800000 it becomes 0x801020; the pattern is ORed, not added, so no
            // carry occurs.
            int startAdress = firmwareItem.StartAddress + firmwareItem.OffsetToOsSpecificData;
            if (firmwareItem is FirmwareWithOverlaysItem)
            {
                startAdress |= (firmwareItem as FirmwareWithOverlaysItem).SignalPattern;
            }

            return startAdress;
        }

        [SharedCommand]
        public FirmwareItem GetFirmwareItemForProgramType(ProgramType type)
        {
            return (FirmwareItem)Blackboard.StorageLayout.LayoutItems[GetCodeSlotNameFromProgramType(type)];
        }

        [SharedCommand]
        public string GetCodeSlotNameFromProgramType(ProgramType type)
        {
            switch (type)
            {
                case ProgramType.OS:
                    return "OsCodeSlot";
                case ProgramType.AbsoluteMinimum:
                    return "DfsCodeSlot";
                case ProgramType.Diagnostic:
                    return "AudioCodeSlot";
                case ProgramType.InSitu:
                    return "InSituCodeSlot";
                default:
                    throw new AlgorithmException("Can not map program type to a Code slot name ");
            }
        }

        /// <summary>
        /// Writes into item to, at data offset 0, the end of from's minimum size plus offset with
        /// its 16-bit halves swapped: StartAddress 0x00012000, MinimumSize 0x100 and offset 0 give
        /// 0x00012100, stored as 0x21000001. If from is missing, to gets 0; if to is missing,
        /// nothing is written.
        /// </summary>
        private void SetIndirect(string from, string to, int offset)
        {
            if (Blackboard.StorageLayout.LayoutItems.ContainsKey(from))
            {
                if (Blackboard.StorageLayout.LayoutItems.ContainsKey(to))
                {
                    var fromItem = Blackboard.StorageLayout.LayoutItems[from];
                    int fromAddress = fromItem.StartAddress + fromItem.MinimumSize + offset;
                    Blackboard.StorageLayout.LayoutItems[to].SetData(0, fromAddress.SwapUpperAndLower16Bits());
                }
            }
            else
            {
                if (Blackboard.StorageLayout.LayoutItems.ContainsKey(to))
                {
                    int fromAddress = 0;
                    Blackboard.StorageLayout.LayoutItems[to].SetData(0, fromAddress);
                }
            }
        }

        [SharedCommand]
        public void FixupZeroPagePointers(int realOsPointer)
        {
            // Pairs missing from this layout write 0 or nothing, so the same sequence runs on
            // layouts that lack some of these items.
            SetIndirect("FeatureDataTable", "FeatureDataPointer", 0);
            SetIndirect("PersistentDataSpace", "PersistentDataSpacePointer", 0);
            SetIndirect("DeviceSpecificApplicationCalibration", "ApplicationCalibrationPointer", 0);
            SetIndirect("HardwareInitData", "HardwareInitPointer", 0);
            SetIndirect("HardwareCalibrationData", "HardwareCalibrationPointer", 0);
            // The only non-zero offset: Preset.SizeOfHeader - 4 is added past the end of
            // OsPreset's minimum size.
            SetIndirect("OsPreset", "OsPresetTablePointer", Preset.SizeOfHeader - 4);
            SetIndirect("PresetTable", "PresetTablePointer", 0);
            SetIndirect("MiniIdentification", "ProductIdentificationPointer", 0);
            SetIndirect("OsCodeSlot", "OsMainCodeSlotPointer", 0);
            SetIndirect("NetworkTable", "NetworkTablePointer", 0);
            if (Blackboard.StorageLayout.LayoutItems.ContainsKey("NetworkTableBackupPointer"))
            {
                SetIndirect("NetworkTableBackup", "NetworkTableBackupPointer", 0);
            }
            SetIndirect("LedSequences", "LedSequencesPointer", 0);
            SetIndirect("GattDatabase", "GattDatabasePointer", 0);
            SetIndirect("EnvironmentTable", "EnvironmentTablePointer", 0);
            SetIndirect("GattDatabaseStatic", "GattDatabaseStaticPointer", 0);
            SetIndirect("GlobalPreset", "GlobalPresetPointer", 0);
            SetIndirect("SecurityDataArea", "SecurityDataAreaPointer", 0);
            SetIndirect("DSPFlashCertificate", "DSPFlashCertificatePointer", 0);
            SetIndirect("DSPRDCertificate", "DSPRDCertificatePointer", 0);
            SetIndirect("HIConfigureSecureItem", "HIConfigureSecureItemPointer", 0);
            // Protected pointer entries get the target's plain StartAddress, with no size, offset
            // or halfword swap as in SetIndirect.
            if (Blackboard.StorageLayout.LayoutItems.ContainsKey("ProtectedPointerTable"))
            {
                ProtectedPointerTable protectedPointerTable = Blackboard.StorageLayout.LayoutItems["ProtectedPointerTable"] as ProtectedPointerTable;
                // Throws after all pointer writes above have already been made.
                if (protectedPointerTable == null)
                {
                    throw new CyveZo.Ratatosk.Product.Specialized.AlgorithmException("The pointer table was not of type ProtectedPointerTable");
                }
                foreach (ProtectedPointerTableEntry protectedPointer in protectedPointerTable.Table)
                {
                    if (Blackboard.StorageLayout.LayoutItems.ContainsKey(protectedPointer.Name))
                    {
                        LayoutItem itemToPointAt = Blackboard.StorageLayout.LayoutItems[protectedPointer.Name];
                        protectedPointer.Address = itemToPointAt.StartAddress;
                    }
                    else
                    {
                        // Throws midway through the table; earlier entries stay updated.
                        throw new CyveZo.Ratatosk.Product.Specialized.AlgorithmException("The pointer table refers to a layout item name that does not appear in this layout.");
                    }
                }
            }
        }

        [SharedCommand]
        public void SetDoNotBootFlag(Channel channel, bool Value)
        {
            // On GnEnvironment the flag goes out as a GATT large buffer write with operation code
            // 0x07 and payload {1 or 0, 0}, skipping the NVRAM path.
            if (channel.CurrentProtocol == Protocols.GnEnvironment)
            {
                short operation = 0x07;
                channel.WriteGattLargeBuffer(operation, new short[] {Value ? (short)1 : (short)0, 0}, true);
                return;
            }

            int address = (int)Blackboard.Properties["DoNotBootFlagAddress"].Value;
            byte[] bytes = new byte[4] { 0x00, 0x00, 0x00, 0x00 };
            // The four zero bytes are replaced by BitConverter's bytes for the converted value, so
            // the write length follows that value's type.
            bytes = BitConverter.GetBytes(Value.CsBool2DspSInt16());
            MemoryBlock mem = new MemoryBlock8(new MemorySpace("Nvram", 1), address, bytes);
            mem.Write(channel);
        }

        [SharedCommand]
        public bool GetDoNotBootFlag(Channel channel)
        {
            int address = (int)Blackboard.Properties["DoNotBootFlagAddress"].Value;
            byte[] bytes = new byte[4] { 0x00, 0x00, 0x00, 0x00 };
            MemoryBlock mem = new MemoryBlock8(new MemorySpace("Nvram", 1), address, bytes);
            mem.Read(channel);
            // The four bytes become an Int32 in BitConverter's byte order and only the low 16 bits
            // are kept; bytes 01 00 00 00 on a little-endian host give 1.
            return ((short)BitConverter.ToInt32(bytes, 0)).DspSInt162CsBool();
        }
    }
}
