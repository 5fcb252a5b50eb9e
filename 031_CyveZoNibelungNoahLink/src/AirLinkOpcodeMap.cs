/*
 * Turns AirLink opcode bytes into readable names. GetOpcodeTextReceived is a plain lookup in the
 * main table. GetOpcodeTextSend first handles opcodes whose name depends on the following bytes or
 * differs in the send direction. It then falls back to the same table and finally to the opcode in
 * hex, so it never returns null.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Nibelung.NoahLink
{
    internal static class AirLinkOpcodeMap
    {
        /// <summary>
        /// Where a byte has a second meaning, the text gives both names, the second after "or bl:".
        /// </summary>
        private static readonly IReadOnlyDictionary<byte, string> OpcodeTextMap = new Dictionary<byte, string>
        {
            { 1, "GetHugeTxBuffer" },
            { 2, "SetHugeTxBuffer (or bl: QueryDevice)" },
            { 3, "GetLargeRxBuffer (or bl: CommandGeneralTest)" },
            { 4, "SetExternalRxBuffer (or bl: EraseDevice)" },
            { 5, "SetInternalRxBuffer (or bl: WriteProgramData)" },
            { 6, "GetTxBuffer" },
            { 7, "SendBuffer1 (or bl: ReadProgramData)" },
            { 8, "SendBuffer2 (or bl: ResetBootloader)" },
            { 9, "GetInternalTxBuffer" },
            { 18, "SetBuffer" },
            { 20, "CommandAirLink2Specials" },
            { 32, "JallerixConnected" },
            { 33, "JallerixDisconnected" },
            { 34, "GetBuffer" },
            { 50, "Connected" },
            { 51, "ConnectedDone" },
            { 52, "TransmitClear" },
            { 53, "TransmitDoneDebug" },
            { 82, "Write" },
            { 112, "SoftReset" },
            { 114, "GotoFittingMode" },
            { 130, "LowLevelCommand" },
            { 131, "LowLevelRequest" },
            { 132, "SearchOtherHi" },
            { 133, "FittingMode" },
            { 135, "Beep" },
            { 137, "ExtendedInfo" },
            { 144, "CommandConfigurationGetInfo" },
            { 146, "DiscoverStop" },
            { 162, "GetBcInfo" },
            { 192, "PicLoopback" },
            { 193, "NrfLoopback" },
            { 194, "NrfFlushUart" },
            { 195, "NrfGetVersion" },
            { 210, "Unconnected" },
            { 211, "UnconnectedDone" },
            { 212, "UnconnectedClear" },
            { 220, "PicDiagnostics" },
            { 221, "NrfDiagnostics" },
            { 241, "JumpToFu" },
            { 242, "CommandPicBootloader" },
            { 243, "GetRssiInformation" },
            { 244, "NrfForceBootloader" },
            { 245, "NrfReboot" },
            { 246, "CommandNrfBootloader" },
            { 247, "RfuTests" },
            { 248, "RadioRxCountTest" },
            { 249, "TestMode" },
            { 250, "NrfAdSet" },
            { 251, "RadioRssiGet" },
            { 252, "DbgWriteSpiCmd" },
            { 254, "DbgReadSpiCmd" },
            { 255, "GetFirmwareVersion" }
        };

        /// <summary>
        /// Sub-opcodes that follow opcode 130 in a sent buffer; only GetOpcodeTextSend consults
        /// this table.
        /// </summary>
        private static readonly IReadOnlyDictionary<byte, string> LowLevelCommandOpcodeTextMap = new Dictionary<byte, string>
        { 
            { 1, "ClearFifo" },
            { 2, "SubPower" },
            { 3, "BcAddress" },
            { 4, "EnableBc" },
            { 5, "HighPower" },
            { 6, "FdAddress" },
            { 7, "EnableFd" },
            { 8, "DisableBoth" },
            { 9, "ResponseGetInfo" },
            { 10, "LockFrequency" },
            { 11, "UnlockFrequency" },
            { 12, "GetFrequency" },
            { 13, "LeftAddress" },
            { 14, "RightAddress" },
            { 15, "FittingTiming" },
            { 16, "UnconnectedTiming" },
            { 17, "GetWirelessStatus" },
            { 18, "UseFixedFreqNotAlSubed" },
            { 19, "UseFixedFreqAlSubed" },
            { 20, "MultiplyFactor" },
            { 21, "TimeoutFactor" },
            { 22, "TransmitOnlyOnce" },
            { 23, "TransmitNormally" },
            { 24, "TransmitManually" },
            { 25, "TransmitClear" },
            { 26, "TransmitDone" },
        };

        public static string GetOpcodeTextReceived(byte opcode)
        {
            string opcodeText;
            // Unknown opcodes give null rather than a fallback text, so callers must handle null.
            return OpcodeTextMap.TryGetValue(opcode, out opcodeText) ? opcodeText : null;
        }

        /// <summary>
        /// index is the position in bufferAfterOpcode where the special cases start reading. The
        /// sub-opcode cases read the byte at index, while the flash read takes its fields from the
        /// bytes after it.
        /// </summary>
        public static string GetOpcodeTextSend(byte opcode, byte[] bufferAfterOpcode, int index)
        {
            switch (opcode)
            {
                //
                // Special commands that can't be fully resolved in table
                //

                case 195:
                    // These four send-direction names match the table, while 254 and 255 below are
                    // named differently from their table entries.
                    return "NrfGetVersion";
                case 245:
                    return "NrfReboot";
                case 144:
                    return "CommandConfigurationGetInfo";
                case 112:
                    return "SoftReset";
                case 254:
                    return "GetHardwareVersion";
                case 255:
                    return "GetPicFirmwareVersion";

                case 160:
                    // Needs at least four bytes from index on. The address is read from index+1
                    // and index+2 in the machine's byte order, and the length from index+3.
                    // Example: index 0 and bytes {0, 0x34, 0x12, 16} on a little-endian machine
                    // give "CommandFlashRead(0x1234, length: 16)".
                    if (bufferAfterOpcode.Length - index > 3)
                    {
                        ushort readAddress = BitConverter.ToUInt16(bufferAfterOpcode, index + 1);
                        byte readLength = bufferAfterOpcode[index + 3];
                        return $"CommandFlashRead(0x{readAddress:X}, length: {readLength})";
                    }
                    return $"CommandFlashRead [after opcode: {bufferAfterOpcode}]";

                case 20:
                    // Needs at least two bytes from index. A sub-opcode other than 1 or 3 breaks
                    // out to the table entry for 20, "CommandAirLink2Specials".
                    if (bufferAfterOpcode.Length - index > 1)
                    {
                        var subOpcode = bufferAfterOpcode[index];
                        if (subOpcode == 0x01)
                        {
                            return "SetLedPattern(test)";
                        }
                        if (subOpcode == 0x03)
                        {
                            return "SetLedPattern";
                        }
                    }
                    break;

                case 237:
                    // Opcode 237 has no table entry, so a short buffer or another sub-opcode ends
                    // in the hex fallback "Opcode: 0xED".
                    if (bufferAfterOpcode.Length - index > 1)
                    {
                        var subOpcode = bufferAfterOpcode[index];
                        if (subOpcode == 0x03)
                        {
                            return "SetLed(test)";
                        }
                    }
                    break;

                case 130:
                    // With no byte left, the table entry "LowLevelCommand" is used. Sub-opcode 17
                    // gives "LowLevelCommand: GetWirelessStatus", and an unlisted one such as 99
                    // is shown in decimal as "LowLevelCommand: Sub-Opcode: 99".
                    if (bufferAfterOpcode.Length - index > 0)
                    {
                        byte subOpcode = bufferAfterOpcode[index];
                        string commandName;
                        if (LowLevelCommandOpcodeTextMap.TryGetValue(subOpcode, out commandName))
                        {
                            return "LowLevelCommand: " + commandName;
                        }
                        return $"LowLevelCommand: Sub-Opcode: {subOpcode}";
                    }
                    break;
            }

            string opcodeText;
            // Reached by opcodes without a special case and by special cases that broke out of the
            // switch.
            if (OpcodeTextMap.TryGetValue(opcode, out opcodeText))
            {
                return opcodeText;
            }

            // Uppercase hex without padding, so opcode 200 gives "Opcode: 0xC8".
            return string.Format($"Opcode: 0x{opcode:X}");
        }
    }
}
