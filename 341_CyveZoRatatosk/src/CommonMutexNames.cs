using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Static class for retrieving the name of the global mutex shared among multiple processes from a device.
    /// </summary>
    public static class CommonMutexNames
    {
        /// <summary>
		/// used when <see cref="Channel.DontUseCommonMutex"/> is false
		/// </summary>
		private const string ChannelMutexName = "{06B7CA7E-908D-47b7-B0DF-F68C21F546B8}";

        /// <summary>
        /// Returns the name of a global mutex for the device object.
        /// </summary>
        /// <param name="device">Device to retrieve global mutex name for.</param>
        public static string GetMutexName(CommunicationDevice device)
        {
            // With the flag set each device gets its own mutex keyed by its Name; otherwise all
            // devices share one. The "Global\" prefix makes the name visible across sessions.
            return @"Global\" + (Channel.DontUseCommonMutex ? device.CommunicationDeviceId.ToString() : ChannelMutexName);
        }
    }
}
