using System.Runtime.CompilerServices;
using CyveZo.Ratatosk.Helpers;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble.Helpers
{
    /// <summary>
    /// The fixed prefix keeps platform API calls easy to filter in debug logs. Without a message
    /// the calling member's name is logged.
    /// </summary>
    internal static class CpdLogHelper
    {
        public static void LogApiCall(ILogger logger, [CallerMemberName] string message = "")
        {
            logger.Debug(string.Concat("#CPD-APICALL# : ", message));
        }
    }
}
