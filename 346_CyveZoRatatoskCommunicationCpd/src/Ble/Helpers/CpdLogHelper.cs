using CyveZo.Ratatosk.Helpers;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble.Helpers
{
    /// <summary>
    /// The fixed prefix keeps platform API calls easy to filter in debug logs.
    /// </summary>
    internal static class CpdLogHelper
    {
        public static void LogApiCall(ILogger logger, string message)
        {
            logger.Debug(string.Concat("#CPD-APICALL# : ", message));
        }
    }
}
