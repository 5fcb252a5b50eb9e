/*
 * Adapts a communication device that implements IBluetoothLowEnergyDevice to the
 * GattCharacteristicStrategy contract over BLE, forwarding each read, write, wait and subscription
 * call to that interface. Read, Write and WriteWithoutResponse first reject an empty
 * characteristic name and any side other than Left or Right. Large buffers go through a
 * BleRamStrategy that is created on the first such write and reused afterwards. The short and int
 * overloads flatten their arrays to bytes and pass the element size along as the word size.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;


namespace CyveZo.Ratatosk.BLEStrategies
{
    /// <summary>
    /// The four attributes declare this strategy for BLE on the Coyote4Arm, Coyote5, Coyote6 and C7
    /// platforms.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.Ble)]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote5Platform), Protocols.Ble)]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote6Platform), Protocols.Ble)]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.Ble)]
    public class BleGattStrategy : GattCharacteristicStrategy
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards, because the constructor throws
        /// when the cast fails.
        /// </summary>
        private readonly IBluetoothLowEnergyDevice ble;
        /// <summary>
        /// Stays null until the first WriteLargeBuffer call creates it around the same BLE
        /// interface; later calls reuse that instance.
        /// </summary>
        private BleRamStrategy ramStrategy;

        public BleGattStrategy(CommunicationDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            // The `as` cast yields null for a device that does not implement the BLE interface, so
            // the next check reports it as an ArgumentException instead of failing on a later
            // call.
            ble = device as IBluetoothLowEnergyDevice;
            if (ble == null)
                throw new ArgumentException("Communication device must support BLE.");

        }

        public override byte[] Read(Side side, string gattCharacteristic)
        {
            if (string.IsNullOrEmpty(gattCharacteristic))
                throw new ArgumentNullException("gattCharacteristic");

            // Side.Both and any other value are refused, because these GATT calls address exactly
            // one side.
            if (side != Side.Left && side != Side.Right)
                throw new ArgumentOutOfRangeException("side", "Can only work monaurally.");

            return ble.MonuaralGattReceive(side, gattCharacteristic);
        }

        public override void Write(Side side, string gattCharacteristic, byte[] value)
        {
            if (string.IsNullOrEmpty(gattCharacteristic))
                throw new ArgumentNullException("gattCharacteristic");

            if (side != Side.Left && side != Side.Right)
                throw new ArgumentOutOfRangeException("side", "Can only work monaurally.");


            ble.MonauralGattSend(side, gattCharacteristic, value);
        }

        public override void WriteWithoutResponse(Side side, string gattCharacteristic, byte[] value)
        {
            if (string.IsNullOrEmpty(gattCharacteristic))
                throw new ArgumentNullException("gattCharacteristic");

            if (side != Side.Left && side != Side.Right)
                throw new ArgumentOutOfRangeException("side", "Can only work monaurally.");

            ble.MonauralGattSendWithoutResponse(side, gattCharacteristic, value);

        }

        public override void WriteAndAwaitResult(Side side, string gattCharacteristic, byte[] value, byte[] expectedValue)
        {
            // Uses a fixed timeout of 1000, in whatever unit MonauralGattSendAndWait expects.
            WriteAndAwaitResult(side, gattCharacteristic, value, expectedValue, 1000);
        }

        public override void WriteAndAwaitResult(Side side, string gattCharacteristic, byte[] value, byte[] expectedValue, int timeOut)
        {
            // Listens on the fixed BleFitCharacteristics.NotifyName characteristic for
            // expectedValue; the overload below takes the notify characteristic from the caller
            // instead.
            ble.MonauralGattSendAndWait(side, gattCharacteristic, value, BleFitCharacteristics.NotifyName, expectedValue, timeOut);
        }

        public override void WriteAndAwaitResult(Side side, string gattCharacteristic, byte[] value, string notifyCharacteristic, byte[] expectedValue, int timeout)
        {
            ble.MonauralGattSendAndWait(side, gattCharacteristic, value, notifyCharacteristic, expectedValue, timeout);
        }

        public override void SubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback)
        {
            ble.SubscribeNotification(side, gattCharacteristic, callback);
        }

        public override void UnsubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback)
        {
            ble.UnsubscribeNotification(side, gattCharacteristic, callback);
        }

        public override void WriteLargeBuffer(Side side, short command, byte[] data)
        {
            // Waits for a notification by default.
            WriteLargeBuffer(side, command, data, true);
        }

        public override void WriteLargeBuffer(Side side, short command, byte[] data, bool waitForNotification)
        {
            // An empty or null buffer is rejected before the RAM strategy is created.
            if (data == null || data.Length == 0)
                throw new ArgumentException("data is null or empty", "data");

            if (ramStrategy == null)
                ramStrategy = new BleRamStrategy(ble);

            // The short command becomes two bytes in BitConverter's machine byte order, and byte
            // data is sent with a word size of 1.
            ramStrategy.Write(side, BitConverter.GetBytes(command), data, waitForNotification, 1);
        }

        public override void WriteLargeBuffer(Side side, short command, short[] data, bool waitForNotification)
        {
            // For example, short[] { 1, 2 } flattens to four bytes, two per element, and is sent
            // with word size 2; a null array fails inside SelectMany before the private check
            // runs.
            WriteLargeBuffer(side, command, data.SelectMany(BitConverter.GetBytes).ToArray(), waitForNotification, 2);
        }

        public override void WriteLargeBuffer(Side side, short command, int[] data, bool waitForNotification)
        {
            // Each int contributes four bytes, so int[] { 1 } becomes a four-byte buffer sent with
            // word size 4.
            WriteLargeBuffer(side, command, data.SelectMany(BitConverter.GetBytes).ToArray(), waitForNotification, 4);
        }

        /// <summary>
        /// Shared by the short and int overloads; the public byte overload repeats this logic and
        /// fixes the word size at 1.
        /// </summary>
        private void WriteLargeBuffer(Side side, short command, byte[] data, bool waitForNotification, int wordSize)
        {

            if (data == null || data.Length == 0)
                throw new ArgumentException("data is null or empty", "data");

            if (ramStrategy == null)
                ramStrategy = new BleRamStrategy(ble);

            ramStrategy.Write(side, BitConverter.GetBytes(command), data, waitForNotification, wordSize);
        }

        public override int GetMaxPacketDataLength(Side side)
        {
            return ble.GetMaxGattPacketDataLength(side);
        }

        public override BleAuthenticationToken GetAuthenticationToken(Side side)
        {
            return ble.GetToken(side);
        }

    }
}
