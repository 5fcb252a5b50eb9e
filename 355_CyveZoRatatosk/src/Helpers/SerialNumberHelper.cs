using System;

namespace CyveZo.Ratatosk.Helpers
{
    /// <summary>
    /// Helper to create a serial number from a given seed and the current username.
    /// This is intended for use in internal development for making sure two devices running on the Ratatosk simulator can be paired.
    /// </summary>
    public static class SerialNumberHelper
    {
        private static Random _rand = new Random();

        public static string GetRandomSerialNumber(string deviceName, Side side, bool useRandomNumbers)
        {
            // deviceName is only needed when random numbers are off.
            if (!useRandomNumbers && string.IsNullOrEmpty(deviceName))
                throw new ArgumentNullException(nameof(deviceName));

            // Four digits from the user name hash. "D4" pads short values, so 42 becomes "0042".
            var serialNumber = Math.Abs(Environment.UserName.ToUpperInvariant().GetHashCode()).ToString("D4").Substring(0, 4);
            // The numeric value of the side, for example 1, gives the fifth character.
            serialNumber += ((int)side).ToString();

            // Five more digits. For example, a device name hash of 7 pads to "00007", giving
            // "0042100007" overall.
            serialNumber += (useRandomNumbers ? LongRandom(10000000, 9999999999) : Math.Abs(deviceName.GetHashCode())).ToString("D5").Substring(0, 5);
            return serialNumber;
        }

        private static long LongRandom(long min, long max)
        {
            var buf = new byte[8];
            _rand.NextBytes(buf);
            // The result lies between min and max - 1. The random range starts at eight digits, so
            // five leading digits always exist.
            return Math.Abs((BitConverter.ToInt64(buf, 0) % (max - min))) + min;
        }
    }
}
