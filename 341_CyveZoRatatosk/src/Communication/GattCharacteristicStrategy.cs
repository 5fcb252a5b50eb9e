using System;

namespace CyveZo.Ratatosk.Communication
{
    using XPlatform.Ble.Contracts;

    /// <summary>
    /// Abstraction of communication using custom GATT characteristics.
    /// </summary>
    public abstract class GattCharacteristicStrategy : CommunicationStrategy
    {
        /// <summary>
        /// Reads the value of a GATT characteristic on the given side. Characteristics are named by
        /// the same string form that Write and SubscribeNotification take. Unlike the
        /// WriteAndAwaitResult overloads, this takes no timeout, so how long it waits is left to
        /// the implementing strategy.
        /// </summary>
        public abstract byte[] Read(Side side, string gattCharacteristic);

        /// <summary>
        /// Writes a value to a GATT characteristic
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="gattCharacteristic">The GATT characteristic.</param>
        /// <param name="value">The value.</param>
        public abstract void Write(Side side, string gattCharacteristic, byte[] value);

        /// <summary>
        /// Writes a value to a GATT characteristic but does not await response.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="gattCharacteristic">The GATT characteristic.</param>
        /// <param name="value">The value.</param>
        public abstract void WriteWithoutResponse(Side side, string gattCharacteristic, byte[] value);

        /// <summary>
        /// Write a value to a characteristic and await the GATT notification value
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="gattCharacteristic">The GATT characteristic.</param>
        /// <param name="value">The value.</param>
        /// <param name="expectedValue">The expected notification value.</param>
        public abstract void WriteAndAwaitResult(Side side, string gattCharacteristic, byte[] value, byte[] expectedValue);

        /// <summary>
        /// Writes a value to a GATT characteristic and awaits a notification change within the specified timeout.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="gattCharacteristic">The GATT characteristic.</param>
        /// <param name="value">The value.</param>
        /// <param name="expectedValue">The expected value.</param>
        /// <param name="timeout">The timeout (in milliseconds)</param>
        public abstract void WriteAndAwaitResult(Side side, string gattCharacteristic, byte[] value, byte[] expectedValue, int timeout);

        /// <summary>
        /// Writes a value to a GATT characteristic and awaits a notification change within the specified timeout.
        /// The value is expected in a specific notification characteristic.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="gattCharacteristic">The GATT characteristic.</param>
        /// <param name="value">The value.</param>
        /// <param name="notifyCharacteristic">The characteristic to receive the notification from (in brackets).</param>
        /// <param name="expectedValue">The expected value.</param>
        /// <param name="timeout">The timeout (in milliseconds)</param>
        public abstract void WriteAndAwaitResult(Side side, string gattCharacteristic, byte[] value, string notifyCharacteristic, byte[] expectedValue, int timeout);

        /// <summary>
        /// Subscribes to a notification from a GATT characteristic.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="gattCharacteristic">The GATT characteristic.</param>
        /// <param name="callback">The call back method to receive the notification value.</param>
        public abstract void SubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback);

        /// <summary>
        /// Unsubscribes a notification from a GATT characteristic.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="gattCharacteristic">The GATT characteristic.</param>
        /// <param name="callback">The call back method to receive the notification value.</param>
        public abstract void UnsubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback);

        /// <summary>
        /// Writes a large buffer to the target.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="command">The command.</param>
        /// <param name="data">The data.</param>
        public abstract void WriteLargeBuffer(Side side, short command, byte[] data);

        /// <summary>
        /// Writes a large buffer to the target.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="command">The command.</param>
        /// <param name="data">The data.</param>
        /// <param name="waitForNotification">if set to <c>true</c> [wait for notification].</param>
        public abstract void WriteLargeBuffer(Side side, short command, byte[] data, bool waitForNotification);

        /// <summary>
        /// Writes a large buffer to the target.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="command">The command.</param>
        /// <param name="data">The data.</param>
        /// <param name="waitForNotification">if set to <c>true</c> [wait for notification].</param>
        public abstract void WriteLargeBuffer(Side side, short command, short[] data, bool waitForNotification);

        /// <summary>
        /// Writes a large buffer to the target.
        /// </summary>
        /// <param name="side">HearingInstrument side.</param>
        /// <param name="command">The command.</param>
        /// <param name="data">The data.</param>
        /// <param name="waitForNotification">if set to <c>true</c> [wait for notification].</param>
        public abstract void WriteLargeBuffer(Side side, short command, int[] data, bool waitForNotification);

        /// <summary>
        /// Get maximum amount of bytes per command sent to device on current communication media.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public abstract int GetMaxPacketDataLength(Side side);

        /// <summary>
        /// Read authentication token from headset.
        /// </summary>
        /// <param name="side">Measured side.</param>
        /// <returns>Authentication token object.</returns>
        public abstract BleAuthenticationToken GetAuthenticationToken(Side side);
    }
}
