using System;

namespace CyveZo.Ratatosk.Communication.Advertisement.CooldownService
{
    /// <summary>
    /// How long a node waits before the next connect-and-read attempt.
    /// </summary>
    public interface ICooldownService
    {
        TimeSpan GetCooldownExpirationPeriod(uint numberOfRetries);

        bool HasCooldownExceededLimit(uint numberOfRetries);
    }

    public enum CooldownServiceType
    {
        StaticSequence,
        PowersOfTwo
    }
}
