/*
 * Builds five-byte LED commands with opcode 20 and a length byte of 3 for the three data bytes
 * that follow, translating LedPattern values through a fixed table. One form sets one side using
 * sub-value SetLedTest and a side byte. The other sets both sides at once using sub-value
 * UseRealLedSubValue.
 */
using System.Collections.Generic;
using CyveZo.Nibelung.Core;
using Nibelung.CPD;

namespace CyveZo.Nibelung.NoahLink
{
    internal static class AirLinkLedHelpers
    {
        private const byte SetLedPatternOpcode = 20;
        private const byte LedCommandDataLength = 3;
        private const byte SetLedTest = 3;
        private const byte UseRealLedSubValue = 1;

        private static readonly Dictionary<LedPattern, byte> PatternValueMap = new Dictionary<LedPattern, byte>
        {
            { LedPattern.None,          0 },
            { LedPattern.PowerOff,      1 },
            { LedPattern.NotLaunched,   2 },
            { LedPattern.Launched,      3 },
            { LedPattern.Connected,     4 },
            { LedPattern.DataTransfer,  5 },
            { LedPattern.LostConnection,6 },
            { LedPattern.FirmwareUpdate,7 },
            { LedPattern.TestRunning,   8 },
            { LedPattern.NotConnected,  9 },
        };

        public enum LedSide
        {
            Left,
            Right,
        }

        public static byte[] EncodeLedCommand(LedPattern value, LedSide side)
        {
            var ledPatternValue = MapLedPatternToValue(value);
            // The side byte is 2 for Left and 0 for Right, so Connected on the left encodes as
            // {20, 3, 3, 4, 2}.
            byte[] buffer = { SetLedPatternOpcode, LedCommandDataLength,
                    SetLedTest, ledPatternValue,
                    (byte)(side == LedSide.Left ? 2 : 0) };
            return buffer;
        }

        public static byte[] EncodeLedCommand(LedPattern left, LedPattern right)
        {
            var leftValue = MapLedPatternToValue(left);
            var rightValue = MapLedPatternToValue(right);
            // Launched on the left and DataTransfer on the right encode as {20, 3, 1, 3, 5}.
            byte[] buffer = { SetLedPatternOpcode, LedCommandDataLength,
                    UseRealLedSubValue, leftValue, rightValue };
            return buffer;
        }

        private static byte MapLedPatternToValue(LedPattern ledPattern)
        {
            byte value;
            // A pattern missing from the table encodes as 0, the same byte as None.
            return PatternValueMap.TryGetValue(ledPattern, out value) ? value : (byte)0;
        }
    }
}
