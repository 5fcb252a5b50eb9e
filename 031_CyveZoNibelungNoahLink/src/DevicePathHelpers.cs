/*
 * Extracts a port number from a device ID string by parsing the digits right after its last '&'.
 */
using System.Linq;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.NoahLink
{
    internal static class DevicePathHelpers
    {
        /// <summary>
        /// Returns -1 when there is no '&amp;' and 0 when no digit follows it; for example,
        /// "ABC&amp;12x" gives 12.
        /// </summary>
        public static int GetPortFromDeviceId(string deviceId)
        {
            if (deviceId == null) throw new System.ArgumentNullException(nameof(deviceId));
            var lastIndexOf = deviceId.LastIndexOf('&');
            if (lastIndexOf != -1)
            {
                string text = new string(deviceId.Skip(lastIndexOf + 1).TakeWhile(char.IsDigit).ToArray());
                if (text.Length == 0)
                {
                    return 0;
                }

                return int.Parse(text);
            }

            return -1;
        }
    }
}
