/*
 * Base for cooldown policies: subclasses give the wait per retry count, and
 * HasCooldownExceededLimit turns true once retries pass ConnectionRetryLimit, e.g. at 4 with the
 * default 3.
 */
using System;

namespace CyveZo.Ratatosk.Communication.Advertisement.CooldownService
{
    internal abstract class CooldownServiceBase : ICooldownService
    {
        public abstract TimeSpan GetCooldownExpirationPeriod(uint numberOfRetries);

        protected int ConnectionRetryLimit = 3;

        public virtual bool HasCooldownExceededLimit(uint numberOfRetries)
        {
            return numberOfRetries > ConnectionRetryLimit;
        }
    }
}
