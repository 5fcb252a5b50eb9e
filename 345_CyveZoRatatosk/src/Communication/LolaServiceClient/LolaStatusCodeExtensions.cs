using CyveZo.Ratatosk.FittingAuthentication;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using CyveZo.Ratatosk;

    /// <summary>
    /// Status helpers used by notifications and callers. Every code other than Success counts as an
    /// error, Retry included.
    /// </summary>
    internal static class LolaStatusCodeExtensions
    {
        public static bool IsError(this LoLaStatusCode loLaStatusCode)
        {
            return (loLaStatusCode != LoLaStatusCode.Success);
        }

        public static bool IsSuccess(this LoLaStatusCode loLaStatusCode)
        {
            return (loLaStatusCode == LoLaStatusCode.Success);
        }

        public static bool IsProtocolRetry(this LoLaStatusCode loLaStatusCode)
        {
            // True only for Retry, which is also an error under IsError.
            return (loLaStatusCode == LoLaStatusCode.Retry);
        }
    }
}
