using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Communication.ServiceContracts.DeviceTask
{
    /// <summary>
    /// One piece of work a driver hands to its device thread; the thread stores what it throws.
    /// </summary>
    public abstract class DeviceTask
    {
        public Exception Exception { get; set; }
    }

    public sealed class OpenDeviceTask : DeviceTask
    {
    }

    public sealed class CloseDeviceTask : DeviceTask
    {
    }

    public sealed class KillThreadDeviceTask : DeviceTask
    {
    }

    public sealed class ExecuteCommandsDeviceTask : DeviceTask
    {
        public ExecuteCommandsDeviceTask(I2CCommunicationDeviceBatch batch)
        {
            Side = batch.Side;
            Commands = batch.Commands;
        }

        public Side Side { get; }

        public IEnumerable<I2CBatchCommand> Commands { get; }
    }

    public abstract class TransferDeviceTask : DeviceTask
    {
        protected TransferDeviceTask(Side side, byte address, byte[] array, int offset, int count)
        {
            Side = side;
            Address = address;
            Array = array;
            Offset = offset;
            Count = count;
        }

        public Side Side { get; }
        public byte Address { get; }
        public byte[] Array { get; }
        public int Offset { get; }
        public int Count { get; }
    }

    public sealed class ReceiveDeviceTask : TransferDeviceTask
    {
        public ReceiveDeviceTask(Side side, byte address, byte[] array, int offset, int count) : base(side, address, array, offset, count)
        {
        }
    }

    public sealed class SendDeviceTask : TransferDeviceTask
    {
        public SendDeviceTask(Side side, byte address, byte[] array, int offset, int count) : base(side, address, array, offset, count)
        {
        }
    }

    public sealed class SetI2CSpeedDeviceTask : DeviceTask
    {
        public SetI2CSpeedDeviceTask(Side side, I2CSpeed speed)
        {
            Side = side;
            Speed = speed;
        }

        public Side Side { get; }
        public I2CSpeed Speed { get; }
    }
}
