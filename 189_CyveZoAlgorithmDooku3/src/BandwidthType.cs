/*
 * Bandwidth choices in 1 kHz steps from 6 to 10 kHz, numbered 0 to 4.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum BandwidthType
    {
        Bandwidth_6kHz = 0,
        Bandwidth_7kHz = 1,
        Bandwidth_8kHz = 2,
        Bandwidth_9kHz = 3,
        Bandwidth_10kHz = 4
    }
}
