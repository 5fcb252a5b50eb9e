/*
 * Byte-coded payload patterns: two pseudo-random bit sequences, identified by number, plus fixed
 * repeating or constant bit patterns named after the bits they contain.
 */
namespace CyveZo.Nibelung.HCI.Domain
{
    public enum PacketPayload : byte
    {
        PseudoRandomBitSequence9                = 0x00,

        PatternOfAlternatingBits_11110000       = 0x01,

        PatternOfAlternatingBits_10101010       = 0x02,

        PseudoRandomBitSequence15                    = 0x03,

        PatternOfAllBbits_1                     = 0x04,

        PatternOfAllbits_0                      = 0x05,

        PatternOfAlternatingBits_00001111       = 0x06,

        PatternOfAlternatingBits_0101           = 0x07
    }
}
