/*
 * Decides whether a requested connection-parameter update should be refused. It is refused for any
 * minimum interval other than 10 ms or, when that check is enabled, a supervision timeout above
 * 4000 ms.
 */
namespace CyveZo.Ratatosk.FittingDongleDriver
{
    //internal so that we can unit test
    internal static class ConnectionParameterUpdateValidator
    {
        private const int MaxSuperVisionTimeoutInMs = 4000;
        private const int ExpectedMinConnectionIntervalInMs = 10;

        public static bool ShouldCancelUpdate(ushort supervisionTimeoutMs, ushort minConnectionIntervalMs, bool shouldCheckSuperVisionTimeout)
        {
            return minConnectionIntervalMs != ExpectedMinConnectionIntervalInMs || (shouldCheckSuperVisionTimeout && supervisionTimeoutMs > MaxSuperVisionTimeoutInMs);
        }
    }

}
