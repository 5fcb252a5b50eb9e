using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;

namespace CyveZo.Ratatosk.Communication.Authentication.Extensions
{
    internal static class BleCharacteristicExtensions
    {
        /// <summary>
        /// Writes the value and waits for the characteristic's next notification; null when none
        /// comes within the timeout.
        /// </summary>
        public static async Task<IReadOnlyCollection<byte>> WriteAndWaitForNotification(this IBleCharacteristic characteristic, TimeSpan timeout, byte[] value)
        {
            var notification = new TaskCompletionSource<IReadOnlyCollection<byte>>(TaskCreationOptions.RunContinuationsAsynchronously);

            void OnNotification(object sender, NotificationReceivedEventArgs e) => notification.TrySetResult(e.Data);

            characteristic.NotificationReceived += OnNotification;
            try
            {
                await characteristic.Write(value, false).ConfigureAwait(false);

                var done = await Task.WhenAny(notification.Task, Task.Delay(timeout)).ConfigureAwait(false);

                return done == notification.Task ? notification.Task.Result : null;
            }
            finally
            {
                characteristic.NotificationReceived -= OnNotification;
            }
        }
    }
}
