/*
 * Waits for one notification on a characteristic whose command echo and result code match an
 * expected four-byte pattern. CharacteristicsOnNotification has the EventHandler shape for BLE
 * notifications. It filters incoming data and signals a shared event with null on success or an
 * error text when the result code differs. RunSynchronously, or Start on a background task, blocks
 * on that event until it is signalled or the token is cancelled. It then turns the outcome into an
 * exception or a normal return.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.FittingDongleDriver.Internals;
using CyveZo.Ratatosk.Exceptions;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk.FittingDongleDriver
{
    internal class GattCharacteristicsAwaitingTask : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Ble");
        public FittingNetworkNode Node { get; }
        public CpdCharacteristic Characteristic { get; }
        private readonly byte[] _expectedResult;
        /// <summary>
        /// Carries the outcome to the waiter: null means the expected result code arrived, and any
        /// other string describes the mismatch.
        /// </summary>
        private readonly ManualResetEventSlim<string> _executionIsDone;
        private const int MinExpectedValueLength = 4;
        private const int MinNotificationResultLength = 6;
        ///<summary>
        ///<param name="expectedValue">
        ///one byte for LO category
        ///one byte for command id
        ///2 bytes for error code like: 0x83F1
        ///</param>      
        ///</summary>
        public GattCharacteristicsAwaitingTask(CpdCharacteristic characteristic, FittingNetworkNode node, byte[] expectedValues)
        {
            // Fewer than four bytes would leave the matching and error-code bytes unindexed in
            // CharacteristicsOnNotification.
            if (expectedValues == null || expectedValues.Length < MinExpectedValueLength)
                throw new ArgumentException(string.Format("The expected result is either null or less than {0}", MinExpectedValueLength));
            _executionIsDone = new ManualResetEventSlim<string>();
            Node = node;
            Characteristic = characteristic;
            _expectedResult = expectedValues;
        }

        public Task Start(CancellationToken token)
        {
            // If the token is already cancelled, the task is cancelled without running the wait.
            return Task.Factory.StartNew(() => RunSynchronously(token), token);
        }

        public void RunSynchronously(CancellationToken token)
        {
            try
            {
                string errorResult = _executionIsDone.Wait(token);
                if (errorResult != null)
                {
                    LogError("CharacteristicsOnNotification() error: " + errorResult);
                    throw new UnexpectedNotificationException(Node.Side, errorResult);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelling the token is reported as a timeout CommunicationException.
                throw new CommunicationException("Timeout waiting for notification result");
            }
            finally
            {
                // Resetting on every exit lets the same instance wait for a later notification.
                _executionIsDone.Reset();
            }
        }

        public void CharacteristicsOnNotification(object sender, BleNotificationEventArgs e)
        {
            var data = e.Value.ToArray();
            string error = null;

            // Six bytes are needed because bytes 2 and 3 are matched against the category and
            // command id, and bytes 4 and 5 against the result code.
            if (data.Length < MinNotificationResultLength)
            {
                if (Logger.IsTraceEnabled) LogTrace("Bad length: " + data.ToHexString());
                return;
            }

            // Example: expected {0x01, 0x02, 0x83, 0xF1} and data {.., .., 0x01, 0x02, 0x00, 0x00}
            // match on bytes 2 and 3 but not on 4 and 5. The waiter therefore receives an error
            // showing the received 00 00 against the expected 83 F1.
            if (data[2] == _expectedResult[0] && data[3] == _expectedResult[1])
            {
                if (Logger.IsTraceEnabled) LogTrace("CharacteristicsOnNotification() got a recognized notification: " + data.ToHexString());
                if (data[4] != _expectedResult[2] || data[5] != _expectedResult[3])
                {
                    error = string.Format("Result from characteristic '{0}'. Received '{1}' but expected '{2}'",
                        Characteristic.Uuid,
                        data.Skip(MinExpectedValueLength).Take(2).ToHexString(), //take error code from received data
                        _expectedResult.Skip(2).Take(2).ToHexString()); //take error code from expected data
                }
            }
            else
            {
                // Notifications for other categories or commands leave the waiter blocked.
                if (Logger.IsTraceEnabled) LogTrace("Got a garbage notification: " + data.ToHexString());
                return;
            }
            _executionIsDone.Set(error);
        }

        private void LogTrace(string message)
        {
            Logger.Trace(string.Format("I Node: {0}{1}{2}", Node, Environment.NewLine, message));
        }

        private void LogError(string message)
        {
            Logger.Error(string.Format("E Node: {0}{1}{2}", Node, Environment.NewLine, message));
        }

        public void Dispose()
        {
            _executionIsDone.Dispose();
        }
    }
}
