/*
 * Enumerates five bandwidth choices, numbered from zero in declared order.
 */
namespace CyveZo.Algorithm.Palpatine6
{
    public enum BandwidthType
    {
        Bandwidth_6kHz = 0,
        Bandwidth_7kHz,
        Bandwidth_8kHz,
        Bandwidth_9kHz,
        Bandwidth_10kHz
    }
}
