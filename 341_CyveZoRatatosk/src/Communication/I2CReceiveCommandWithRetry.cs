using System;
using System.Threading;

namespace CyveZo.Ratatosk.Communication
{
    public class I2CReceiveCommandWithRetry : I2CReceiveCommand
    {
        internal int RetryTimeout { get; }
        private readonly int _retryDelayInMs;
        private readonly I2CReceiveCommand command;

        /// <summary>
        /// timeout is the total retry window in milliseconds. The delay between attempts comes from
        /// configuration and defaults to 1 ms.
        /// </summary>
        public I2CReceiveCommandWithRetry(Side side, I2CCommunicationDevice device, byte address, byte[] array, int offset, int count, int timeout)
            : base(side, device, address, array, offset, count)
        {
            RetryTimeout = timeout;
            // The inner command is created by the device itself, so the retry wraps the device's
            // own receive command rather than this base Execute.
            command = Device.CreateReceiveCommand(side, address, array, offset, count);
            _retryDelayInMs = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "ReceiveWithRetryDelayMs", 1);
        }

        public override void Execute()
        {
            // Wall-clock time is used, so a system clock change during retries makes the window
            // shorter or longer.
            var retryStart = DateTime.Now;
            // Always makes at least one attempt, even when the timeout is zero or negative.
            do
            {
                try
                {
                    command.Execute();
                    return;
                }
                // Connection closed => error: no more retry
                catch (WindowsCommunicationBaseException)
                {
                    // Rethrown immediately with no further retry. Every other exception is
                    // swallowed and retried.
                    throw;
                }
                catch
                {
                    // Receive might fail if HI is being unstable right when we switch battery - however, retry always, since we do not
                    // have any other way to figure out what really happened with the device, somewhat dirty though...
                }

                // Blocking delay, since we need this delay very fast! Do not Task.Delay await!
                Thread.Sleep(_retryDelayInMs);
            }

            // Repeat until command succeeds, or all retries have all run out
            while ((DateTime.Now - retryStart).TotalMilliseconds < RetryTimeout);

            // Example: with a 100 ms timeout and a 1 ms delay there are roughly 100 attempts
            // before this exception is thrown.
            throw new CommunicationException("Receive command has failed after full timeout and retries for {0} HI", Side);
        }
    }
}
