// ReSharper disable CheckNamespace

namespace CyveZo.Ratatosk.C7Strategies
{
using System;
using System.Collections.Generic;
using System.Security.Permissions;

using global::CyveZo.Ratatosk.Communication;

/// <summary>
/// Reads and writes 16-bit registers of the C7 peripheral space over I2C, either one value or a run
/// of values. The single-value overrides wrap the array methods. Those pick a path in order:
/// command-based register access when fast mode and the device limits allow it, debug byte
/// sequences when SuperDebug was set from the platform, and otherwise ISI commands sent in batches
/// to 0x28. Every path sends addresses and values low byte first.
/// </summary>
[ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(C7Platform), Protocols.Isi, SpaceName = "Peripheral")]
internal sealed class I2CC7PeripheralStrategy : RegisterSpace16Strategy
{
    #region Constants
    /// <summary>
    /// Passed as the word size to the command-based register read and write calls.
    /// </summary>
    private const int WordSizeInBytes = 2;
    #endregion

    private I2CCommunicationDevice Device { get; }

    private C7Platform Platform { get; }

    /// <summary>
    /// Fast register writes need fast mode and room for more than 8 bytes per I2C send; reads need
    /// more than 4 bytes per receive.
    /// </summary>
    public override bool CanFastWrite =>
        Platform.IsI2CFastModeSupported && Device.MaxSendBytes > 8;

    public override bool CanFastRead =>
        Platform.IsI2CFastModeSupported && Device.MaxReceiveBytes > 4;

    #region Functions

    /// <summary>
    /// The device and platform must be the I2C and C7 types or the constructor throws. SuperDebug
    /// is fixed from Platform.ShouldUseDebug here.
    /// </summary>
    public I2CC7PeripheralStrategy(CommunicationDevice device, Platform platform)
    {
        this.Device = device as I2CCommunicationDevice ?? throw new ArgumentNullException("device", "was null or of wrong type");
        this.Platform = platform as C7Platform ?? throw new ArgumentNullException("platform", "was null or of wrong type");
        this.SuperDebug = this.Platform.ShouldUseDebug;
    }
    #endregion

    #region MemoryRegisterSpace16Strategy
    /// <summary>
    /// Reads a single register through the array overload with count 1 and returns that one value.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public override short Read(Side side, int address)
    {
        var array = new short[1];
        this.Read(side, address, array, 0, 1);
        return array[0];
    }

    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public override void Write(Side side, int address, short value)
    {
        this.Write(side, address, new[] { value }, 0, 1);
    }
    #endregion

    /// <summary>
    /// Reads count values into array from offset. No bounds are checked here, so callers must make
    /// array hold offset+count values. The fast path joins each byte pair low byte first, so 0x34,
    /// 0x12 gives 0x1234.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    internal void Read(Side side, int address, short[] array, int offset, int count)
    {
        if (this.CanFastRead)
        {
            var data = new byte[count * 2];
            I2CC7CommandBasedStrategy.ReadRegister(
                this.Device, side, this.Platform.HostI2CMaxMessageSize, 42, address, data, WordSizeInBytes);
            for (var i = 0; i < data.Length; i += 2)
            {
                array[offset++] = (short)(data[i] + (data[i + 1] << 8));
            }

            return;
        }

        if (this.SuperDebug)
        {
            this.ReadUsingDebug(side, address, array, offset, count);
            return;
        }

        this.ReadUsingIsi(side, address, array, offset, count);
    }

    /// <summary>
    /// Writes count values from array at offset. The fast path splits each short into low then high
    /// byte, so 0x1234 becomes 0x34, 0x12.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    internal void Write(Side side, int address, short[] array, int offset, int count)
    {
        if (this.CanFastWrite)
        {
            var data = new byte[count * 2];
            for (var i = 0; i < data.Length; i += 2)
            {
                data[i] = (byte)(array[offset] & 0xFF);
                data[i + 1] = (byte)((array[offset++] >> 8) & 0xFF);
            }

            I2CC7CommandBasedStrategy.WriteRegister(
                this.Device, side, this.Platform.HostI2CMaxMessageSize, 42, address, data, WordSizeInBytes);
            return;
        }

        if (this.SuperDebug)
        {
            this.WriteUsingDebug(side, address, array, offset, count);
            return;
        }

        this.WriteUsingIsi(side, address, array, offset, count);
    }

    #region Helpers
    /// <summary>
    /// Sends the address, a 58 command carrying 0x8, and a 60 command in one Execute. It then
    /// receives two bytes per value, each with its own Receive and Execute on the same batch, and
    /// finally rebuilds the values low byte first into array from offset.
    /// </summary>
    private void ReadUsingIsi(Side side, int address, IList<short> array, int offset, int count)
    {
        var resultArray = new byte[count * 2];
        using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
        {
            var addr = new byte[]
            {
                54, (byte)address, (byte)(address >> 8)
            };
            var cnt = new byte[]
            {
                58, 0x8, 0
            };
            var read = new byte[]
            {
                60, 0, 0
            };

            batch.Send(0x28, addr);
            batch.Send(0x28, cnt);
            batch.Send(0x28, read);
            batch.Execute();

            var n = count << 1;
            var i = 0;
            var returnValue = new byte[2];
            while (i < n)
            {
                batch.Receive(0x28, returnValue);
                batch.Execute();
                resultArray[i++] = returnValue[0];
                resultArray[i++] = returnValue[1];
            }
        }

        for (var i = 0; i < count; i++)
        {
            array[i + offset] = (short)((resultArray[(i * 2) + 1] << 8) | resultArray[i * 2]);
        }
    }

    /// <summary>
    /// For each value, sends the 0x29 address, then 0x22 and 0x26 commands, and receives two bytes,
    /// all in one Execute. The result goes to array at the advancing offset.
    /// </summary>
    private void ReadUsingDebug(Side side, int address, IList<short> array, int offset, int count)
    {
        using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
        {
            for (; count > 0; count--)
            {
                var addr = new byte[]
                {
                    0x29, (byte)address, (byte)(address >> 8)
                };
                var readBytes = new byte[]
                {
                    0x22, 0, 0
                };
                var readType = new byte[]
                {
                    0x26, 0, 0
                };

                batch.Send(0x28, addr);
                batch.Send(0x28, readBytes);
                batch.Send(0x28, readType);

                var result = new byte[2];
                batch.Receive(0x28, result);

                batch.Execute();

                array[offset++] = (short)(result[0] + (result[1] << 8));
            }
        }
    }

    /// <summary>
    /// Sets the address and a 58 command carrying 0x4 once. It then sends each value as 60 followed
    /// by its low and high byte, executing after every value.
    /// </summary>
    private void WriteUsingIsi(Side side, int address, IReadOnlyList<short> array, int offset, int count)
    {
        var n = 0;
        using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
        {
            var addr = new byte[]
            {
                54, (byte)address, (byte)(address >> 8)
            };
            var cnt = new byte[]
            {
                58, 0x4, 0
            };

            batch.Send(0x28, addr);
            batch.Send(0x28, cnt);
            batch.Execute();

            var writeBytes = new byte[3];
            while (n < count)
            {
                writeBytes[0] = 60;
                writeBytes[1] = (byte)array[offset];
                writeBytes[2] = (byte)(array[offset++] >> 8);

                batch.Send(0x28, writeBytes);
                batch.Execute();
                n++;
            }
        }
    }

    /// <summary>
    /// For each value, sends the 0x29 address, the 0x2c command carrying the value low byte first,
    /// then 0x1c, and executes them before moving to the next value.
    /// </summary>
    private void WriteUsingDebug(Side side, int address, IReadOnlyList<short> array, int offset, int count)
    {
        using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
        {
            while (count > 0)
            {
                var n = array[offset];
                var addr = new byte[]
                {
                    0x29, (byte)address, (byte)(address >> 8)
                };
                var dataBytes = new byte[]
                {
                    0x2c, (byte)n, (byte)(n >> 8)
                };
                var writeBytes = new byte[]
                {
                    0x1c, 0, 0
                };

                batch.Send(0x28, addr);
                batch.Send(0x28, dataBytes);
                batch.Send(0x28, writeBytes);
                batch.Execute();

                count--;
                offset++;
            }
        }
    }
    #endregion
}
}
