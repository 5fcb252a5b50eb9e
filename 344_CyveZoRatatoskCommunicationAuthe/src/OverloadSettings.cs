using CyveZo.Ratatosk.Communication.Authentication.Security.Credentials;
using System;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    public class OverloadSettings
    {
        /// <summary>
        /// Each time a new challenge has to be processed, there'll be a delay before it is sent.
        /// </summary>
        public TimeSpan DelayChallenge { get; set; }

        /// <summary>
        /// Any nonzero DelayChallenge, including a negative one, counts as using the delay.
        /// </summary>
        internal bool UseDelayChallenge => DelayChallenge != TimeSpan.Zero;

        /// <summary>
        /// In case of authentication/mic error, the authentication process will be restarted, up to a max number of retry.
        /// </summary>
        public int AuthenticationMaxRetry { get; set; }

        /// <summary>
        /// If set, the authentication process will wait the specified duration before attempting to send a new challenge.
        /// </summary>
        public TimeSpan AuthenticationRetryDelay { get; set; }

        /// <summary>
        /// Override probabilistic credentials selection with a custom one
        /// </summary>
        public CredentialsSelector CredentialsSelector { get; set; }

        /// <summary>
        /// The defaults are no challenge delay, up to 5 retries at 100 ms apart, and a null
        /// selector, which leaves selection to the probabilistic default.
        /// </summary>
        public OverloadSettings()
        {
            DelayChallenge = TimeSpan.Zero; // No delay
            AuthenticationMaxRetry = 5;
            AuthenticationRetryDelay = TimeSpan.FromMilliseconds(100);
            CredentialsSelector = null; // default Probabilistic selection
        }
    }
}
