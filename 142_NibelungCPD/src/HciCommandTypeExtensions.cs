/*
 * Translates one HciCommandType into the HCI command opcodes it covers: one opcode per type,
 * except LeSetScanEnable, which stands for three.
 */
using System;
using System.Collections.Generic;
using CyveZo.Nibelung.Communication.Base.HCI;

namespace Nibelung.CPD
{
    internal static class HciCommandTypeExtensions
    {
        /// <summary>
        /// This is an iterator, so the switch runs only when the result is enumerated. An unmapped
        /// type therefore throws at that point, not at the call.
        /// </summary>
        public static IEnumerable<CommandOpcode> ToCommandOpcode(this HciCommandType hciCommandType)
        {
            switch (hciCommandType)
            {
                case HciCommandType.LeCreateConnection:
                    yield return CommandOpcode.LeCreateConnection;
                    break;
                case HciCommandType.LeConnectionUpdate:
                    yield return CommandOpcode.LeConnectionUpdate;
                    break;
                case HciCommandType.LeSetScanEnable:
                    yield return CommandOpcode.LeSetScanEnable;
                    yield return CommandOpcode.JalvivikSetScanEnable;
                    yield return CommandOpcode.LeSetScanParameters;
                    break;
                case HciCommandType.Disconnect:
                    yield return CommandOpcode.Disconnect;
                    break;
                case HciCommandType.ReadRemoteVersionInfo:
                    yield return CommandOpcode.ReadRemoteVersionInfo;
                    break;
                // ControllerOnlyCommands has no opcode mapping and raises
                // InvalidOperationException; any value not listed raises ArgumentException.
                case HciCommandType.ControllerOnlyCommands:
                    throw new InvalidOperationException(
                        $"Cannot map {hciCommandType}");
                default:
                    throw new ArgumentException($"Unsupported HCI command: {hciCommandType}");
            }
        }
    }
}
