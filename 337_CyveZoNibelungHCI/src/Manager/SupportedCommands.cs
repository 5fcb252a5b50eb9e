/*
 * Turns the controller's supported-commands bitmap into a set of opcodes that can be checked one
 * at a time. The constructor takes a map of at least 36 bytes, or null to mean every bit is set. A
 * fixed table maps byte and bit positions to known opcodes. Only opcodes named in that table can
 * enter the set, plus two that are added every time. Opcodes whose high byte is 0xFC, 0xFD or 0xFE
 * are reported as supported without looking at the set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.HCI.Manager
{
    internal class SupportedCommands : ISupportedCommands
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly HashSet<CommandOpcode> _supportedCommands;

        public SupportedCommands(byte[] supportedCommandsMap)
        {
            byte[] map;
            if (supportedCommandsMap == null)
            {
                // A null map becomes 36 bytes of 0xFF, so every opcode in the table below is
                // added.
                map = Enumerable.Repeat((byte)0xFF, 0x24).ToArray();
                Logger.Info("Supported Commands : ALL");
            }
            else if (supportedCommandsMap.Length < 0x24)
            {
                // Longer arrays are accepted, but only bytes 0x00 to 0x23 are ever read.
                throw new ArgumentException("Expected 36 byte array", "supportedCommandsMap");
            }
            else
            {
                map = supportedCommandsMap;
                if (Logger.IsInfoEnabled)
                {
                    Logger.Info("Supported Commands :\n{0}", supportedCommandsMap.ToHexString(false));
                }
            }

            _supportedCommands = InitializOpcodeMap(map);
            
            if (Logger.IsInfoEnabled)
            {
                Logger.Info(this);
            }
        }

        public bool IsCommandSupported(CommandOpcode opcode)
        {
            if (opcode == null)
            {
                throw new ArgumentNullException("opcode");
            }
            // This is the whole high byte of the 16-bit opcode value: for example 0xFC01 >> 8
            // gives 0xFC, so that opcode is reported supported without a lookup.
            var ogf = opcode.Value >> 8;
            if (ogf == 0xFC || ogf == 0xFD || ogf == 0xFE)
            {
                return true; // vendor specific commands are always allowed
            }
            // The lookup uses CommandOpcode equality and hashing, so an opcode created elsewhere
            // has to compare equal to the instance used in the table.
            return _supportedCommands.Contains(opcode);
        }

        #region Implementation details

        private static HashSet<CommandOpcode> InitializOpcodeMap(byte[] supportedCommandsMap)
        {
            var set = new HashSet<CommandOpcode>();

            // mandatory commands
            set.Add(CommandOpcode.NOP);
            // These two are added regardless of what the map contains.
            set.Add(CommandOpcode.ReadLocalSupportedCommands);


            // Tests one bit, counted from the least significant: with map[0x05] = 0x80, (0x80 >>
            // 7) & 1 is 1, so Reset is added, while (0x80 >> 6) & 1 is 0, so SetEventMask is not.
            void checkSet(CommandOpcode opcode, int byteIndex, int bitIndex)
            {
                if ((supportedCommandsMap[byteIndex] >> bitIndex & 0x01) == 1)
                {
                    set.Add(opcode);
                }
            }

            // command groups
            checkSet(CommandOpcode.Disconnect, 0x00, 5);
            // Any bit not named in this table is ignored even when set, so the set never holds
            // more than these entries plus the two added above.
            checkSet(CommandOpcode.ReadRemoteVersionInfo, 0x02, 7);
            checkSet(CommandOpcode.SetEventMask, 0x05, 6);
            checkSet(CommandOpcode.Reset, 0x05, 7);
            checkSet(CommandOpcode.ReadTransmitPowerLevel, 0x0A, 2);
            checkSet(CommandOpcode.ReadLocalVersionInfo, 0x0E, 3);
            checkSet(CommandOpcode.ReadLocalSupportedFeatures, 0x0E, 5);
            checkSet(CommandOpcode.ReadBufferSize, 0x0E, 7);
            checkSet(CommandOpcode.ReadBluetoothControllerAddress, 0x0F, 1);
            checkSet(CommandOpcode.ReadRSSI, 0x0F, 5);
            checkSet(CommandOpcode.LeSetEventMask, 0x19, 0);
            checkSet(CommandOpcode.LeReadBufferSize, 0x19, 1);
            checkSet(CommandOpcode.LeReadLocalSupportedFeatures, 0x19, 2);
            checkSet(CommandOpcode.LeSetRandomAddress, 0x19, 4);
            checkSet(CommandOpcode.LeSetAdvertisingParameters, 0x19, 5);
            checkSet(CommandOpcode.LeSetAdvertisingData, 0x19, 7);
            checkSet(CommandOpcode.LeSetScanResponseData, 0x1A, 0);
            checkSet(CommandOpcode.LeSetAdvertiseEnable, 0x1A, 1);
            checkSet(CommandOpcode.LeSetScanParameters, 0x1A, 2);
            checkSet(CommandOpcode.LeSetScanEnable, 0x1A, 3);
            checkSet(CommandOpcode.LeCreateConnection, 0x1A, 4);
            checkSet(CommandOpcode.LeCreateConnectionCancel, 0x1A, 5);
            checkSet(CommandOpcode.LeReadWhiteListSize, 0x1A, 6);
            checkSet(CommandOpcode.LeClearWhiteList, 0x1A, 7);
            checkSet(CommandOpcode.LeAddDeviceToWhiteList, 0x1B, 0);
            checkSet(CommandOpcode.LeRemoveDeviceFromWhiteList, 0x1B, 1);
            checkSet(CommandOpcode.LeConnectionUpdate, 0x1B, 2);
            checkSet(CommandOpcode.LeSetHostChannelClassification, 0x1B, 3);
            checkSet(CommandOpcode.LeReadChannelMap, 0x1B, 4);
            checkSet(CommandOpcode.LeReadRemoteUsedFeatures, 0x1B, 5);
            checkSet(CommandOpcode.LeStartEncryption, 0x1C, 0);
            checkSet(CommandOpcode.LeReadSupportedStates, 0x1C, 3);
            checkSet(CommandOpcode.LeReceiverTest, 0x1C, 4);
            checkSet(CommandOpcode.LeTransmitterTest, 0x1C, 5);
            checkSet(CommandOpcode.LeSetDataLength, 0x21, 6);
            checkSet(CommandOpcode.LeReadDefaultDataLength, 0x21, 7);
            checkSet(CommandOpcode.LeWriteDefaultDataLength, 0x22, 0);
            checkSet(CommandOpcode.LeAddDeviceToResolvingList, 0x22, 3);
            checkSet(CommandOpcode.LeClearResolvingList, 0x22, 5);
            checkSet(CommandOpcode.LeSetAddressResolutionEnable, 0x23, 1);

            return set;
        }


        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // HashSet enumeration order is not defined, so the listed order can vary.
            var commands = String.Join(",\r\n  ", _supportedCommands.Select(c => c.ToString()));
            return "Supported Commands Map:\r\n  " + commands;
        }

        #endregion

    }
}
