/*
 * Byte-backed event codes, with None at zero and three counted event kinds.
 */
namespace CyveZo.Nibelung.Communication.Base
{
    internal enum AfhEventType : byte
    {
        None = 0x00,
        NumberOfLostPackages = 0x01,
        NumberOfConnections = 0x02,
        NumberOfHighNoiseSamples = 0x03
    }
}
