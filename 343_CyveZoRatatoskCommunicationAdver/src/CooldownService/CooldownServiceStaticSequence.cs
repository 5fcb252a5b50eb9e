using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.Advertisement.CooldownService
{
    /// <howitworks>
    /// Cooldown wait time is taken from the given sequence, indexed by the connection attempt count starting at 1.
    /// Attempts beyond the end of the sequence use its last element.
    /// The sequence is used by the function <see cref="GetCooldownExpirationPeriod"/>.
    /// </howitworks>
    internal class CooldownServiceStaticSequence : CooldownServiceBase
    {
        private readonly TimeSpan[] _cooldownStaticSequence;

        public CooldownServiceStaticSequence(IEnumerable<TimeSpan> sequence)
        {
            if (sequence == null)
            {
                throw new ArgumentNullException(nameof(sequence));
            }

            // The sequence is copied once, so later changes to the source do not affect it.
            _cooldownStaticSequence = sequence.ToArray();
            if (_cooldownStaticSequence.Length == 0)
            {
                throw new InvalidOperationException("StaticSequence must contain at least one element");
            }
        }

        public static CooldownServiceStaticSequence FromSeconds(params uint[] sequenceInSeconds)
        {
            if (sequenceInSeconds == null) throw new ArgumentNullException(nameof(sequenceInSeconds));
            return new CooldownServiceStaticSequence(sequenceInSeconds.Select(c => TimeSpan.FromSeconds(c)));
        }

        public override TimeSpan GetCooldownExpirationPeriod(uint numberOfRetries)
        {
            // Retry counts start at 1, and zero is rejected because the index would be −1.
            if (numberOfRetries <= 0)
            {
                throw new InvalidOperationException("numberOfRetries should larger than 0");
            }

            // For a sequence of 1, 5, 30 seconds, retry 2 gives 5 seconds and retry 7 gives 30.
            var boundedNumberOfRetryIndex =
                Math.Min(_cooldownStaticSequence.Length - 1, numberOfRetries - 1);

            return _cooldownStaticSequence[boundedNumberOfRetryIndex];
        }
    }
}
