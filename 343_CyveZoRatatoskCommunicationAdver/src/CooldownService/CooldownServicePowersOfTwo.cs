using System;
using NLog;

namespace CyveZo.Ratatosk.Communication.Advertisement.CooldownService
{
    /// <howitworks>
    /// Cooldown wait time is calculated as 2^(numberOfRetries - 2) milliseconds. If numberOfRetries is 2 or less,
    /// the cooldown period is zero.
    /// The cooldown can be calculated with a function <see cref="GetCooldownExpirationPeriod"/>
    ///
    /// In the end, with a <see cref="CooldownServiceBase.ConnectionRetryLimit"/>
    /// equal to 18, the minimum cooldown period is zero
    /// and the maximum cooldown period is 2^16 ms ~ 1 min.
    /// </howitworks>
    internal class CooldownServicePowersOfTwo : CooldownServiceBase
    {
        private readonly ILogger _logger;

        public CooldownServicePowersOfTwo(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // With 18 retries the longest wait is 2^16 ms, 65536 ms or about 65 seconds.
            ConnectionRetryLimit = 18;
        }

        public override TimeSpan GetCooldownExpirationPeriod(uint numberOfRetries)
        {
            if (numberOfRetries > ConnectionRetryLimit)
            {
                _logger.Trace(
                    $"A maximum of {ConnectionRetryLimit} retries is supported by {nameof(CooldownServicePowersOfTwo)}" +
                    $" which is approximately 1 min of cooldown time. Requested retries: {numberOfRetries}," +
                    $" will fallback to maximum");
            }

            var actualNumberOfRetries = Math.Min(numberOfRetries, ConnectionRetryLimit);

            // Retries 0 to 2 wait nothing; retry 3 waits 2 ms and retry 10 waits 256 ms.
            return TimeSpan.FromMilliseconds(actualNumberOfRetries <= 2
                ? 0
                : Math.Pow(2, actualNumberOfRetries - 2));
        }
    }
}
