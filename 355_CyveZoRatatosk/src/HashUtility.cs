using System.Collections.Generic;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Hash codes built from several values or from the bytes of a buffer.
    /// </summary>
    public static class HashUtility
    {
        public static int CombineHashValues(params int[] hashValues)
        {
            unchecked
            {
                var hash = 17;
                foreach (var value in hashValues)
                {
                    hash = hash * 31 + value;
                }
                return hash;
            }
        }

        public static int GetHashCodeOfByteArray(IEnumerable<byte> bytes)
        {
            unchecked
            {
                var hash = 17;
                foreach (var b in bytes)
                {
                    hash = hash * 31 + b;
                }
                return hash;
            }
        }
    }
}
