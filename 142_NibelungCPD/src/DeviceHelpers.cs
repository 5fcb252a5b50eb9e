namespace Nibelung.CPD
{
    /// <summary>
    /// Helper class for the Device implementation
    /// </summary>
    internal static class DeviceHelpers
    {
        /// <summary>
        /// Gets standard textual representation of AvailableReason (we have this here because we do not want to expose AvailableReason additional methods to client projects)
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public static string GetStdAvailableReasonText(AvailableReason reason)
        {
            switch (reason)
            {
                // Every value not listed, including the plain available case, maps to "Is
                // available".
                case AvailableReason.Unknown:
                    return "Unknown";
                case AvailableReason.InvalidDevice:
                    return "Invalid device";
                case AvailableReason.AlreadyConnected:
                    return "Already connected";
                default:
                    return "Is available";
            }
        }
    }
}
