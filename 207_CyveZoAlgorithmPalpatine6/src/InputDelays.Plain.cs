/*
 * Holds two public int delays; a default instance has both at zero.
 */
namespace CyveZo.Algorithm.Palpatine6
{
    public struct InputDelays
    {
        public int IntegerDelay;
        public int HardwareDelay;
    }
}
