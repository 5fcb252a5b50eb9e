/*
 * Waits for one Bluetooth LE notification that answers a command and checks whether it reports the
 * expected result. The constructor takes four expected bytes. NotificationHandler is meant to be
 * attached to the characteristic's notification event, and Await blocks the calling thread until a
 * matching notification arrives or the timeout ends. The two methods share _executionIsDone: the
 * handler stores a null or error string in it with Set, and Await reads that string and turns it
 * into an exception.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.Helpers;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.WebLink
{
    internal class GattCharacteristicAwaiter : IDisposable
    {
        private readonly ILogger _logger;

        private readonly FittingNetworkNode _node;
        /// <summary>
        /// Bytes 0-1 identify the expected reply and bytes 2-3 hold the expected result code;
        /// NotificationHandler matches them against notification bytes 2-3 and 4-5.
        /// </summary>
        private readonly byte[] _expectedValues;
        private readonly ManualResetEventSlim<string> _executionIsDone;

        /// <summary>
        /// NotificationHandler reads indexes 0 to 3 of the expected values, so shorter arrays are
        /// rejected here rather than failing there.
        /// </summary>
        private const int MinExpectedValueLength = 4;
        /// <summary>
        /// NotificationHandler reads notification indexes 2 to 5, so six bytes is the least it can
        /// check.
        /// </summary>
        private const int MinNotificationResultLength = 6;

        public IBleCharacteristic Characteristic { get; }

        public GattCharacteristicAwaiter(IBleCharacteristic characteristic, FittingNetworkNode node, byte[] expectedValues, ILogger logger)
        {
            if (expectedValues == null)
            {
                throw new ArgumentNullException(nameof(expectedValues));
            }

            if (expectedValues.Length < MinExpectedValueLength)
            {
                throw new ArgumentOutOfRangeException(nameof(expectedValues), expectedValues.Length, $"The length is less than {MinExpectedValueLength}");
            }

            Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            _node = node ?? throw new ArgumentNullException(nameof(node));
            _expectedValues = expectedValues;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _executionIsDone = new ManualResetEventSlim<string>();
        }

        /// <summary>
        /// Blocks until NotificationHandler signals or the timeout cancels the wait. A null message
        /// means success, a non-null message becomes UnexpectedNotificationException, and a timeout
        /// becomes CommunicationException.
        /// </summary>
        public void Await(TimeSpan timeout)
        {
            var cts = new System.Threading.CancellationTokenSource(timeout);

            try
            {
                var errorMessage = _executionIsDone.Wait(cts.Token);

                if (errorMessage != null)
                {
                    LogError($"CharacteristicsOnNotification() error: {errorMessage}");
                    throw new UnexpectedNotificationException(_node.Side, errorMessage);
                }
            }
            catch (OperationCanceledException)
            {
                throw new CommunicationException(_node.Side, $"Timeout waiting for the notification result from {Characteristic} on node {_node}");
            }
            finally
            {
                cts.Dispose();
                // Resetting in finally clears the stored result on every exit path, so a later
                // Await on this instance waits for a new notification.
                _executionIsDone.Reset();
            }
        }

        public void NotificationHandler(object sender, BleNotificationEventArgs args)
        {
            var valueArray = args.Value.ToArray();

            string errorMessage = null;

            if (valueArray.Length < MinNotificationResultLength)
            {
                if (_logger.IsTraceEnabled)
                {
                    LogTrace("Bad length: " + valueArray.ToHexString());
                }

                //The bad notification is dropped in the hope that we will still get a valid notification. Yes, it is muddled with other messages that may be in progress i.e. Snapshot.
                //Yes, logically we should decrease the timeout but let's not complicate this logic
                return;
            }

            // Example with expected {0x01,0x02,0x00,0x00}: the notification {.., ..,
            // 0x01,0x02,0x00,0x00} passes and signals success, while {.., .., 0x01,0x02,0x00,0x07}
            // signals an error naming 0007 and 0000.
            if (valueArray[2] == _expectedValues[0] && valueArray[3] == _expectedValues[1])
            {
                if (_logger.IsTraceEnabled)
                {
                    LogTrace("Got a recognized notification: " + valueArray.ToHexString());
                }

                if (valueArray[4] != _expectedValues[2] || valueArray[5] != _expectedValues[3])
                {
                    errorMessage = $"Result from characteristic '{Characteristic.Uuid}'. Received '{valueArray.Skip(4).Take(2).ToHexString()}' but expected '{_expectedValues.Skip(2).Take(2).ToHexString()}'";
                }
            }
            else
            {
                if (_logger.IsTraceEnabled)
                {
                    LogTrace("Got a garbage notification: " + valueArray.ToHexString());
                }

                //The bad notification is dropped in the hope that we will still get a valid notification. Yes, I know, logically we should decrease the timeout but let's not complicate this logic
                return;
            }
            
            // Only a recognized notification reaches this point. It releases Await either with
            // null or with the mismatch message.
            _executionIsDone.Set(errorMessage);
        }

        private void LogTrace(string message)
        {
            _logger.Trace(message);
        }
        
        private void LogError(string message)
        {
            _logger.Error(message);
        }
        
        public void Dispose()
        {
            _executionIsDone?.Dispose();
        }
    }
}
