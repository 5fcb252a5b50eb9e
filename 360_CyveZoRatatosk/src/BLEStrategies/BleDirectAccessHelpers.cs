using System;
using NLog;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.BLEStrategies
{
	/// <summary>
	/// Base class for commmands that format payload for the DirectAccessWriteBytes(Second/Both) or DirectAccessReadBytes(Second/Both) device methods.
	/// </summary>
    internal abstract class BleDirectAccessCommand
    {
	    protected static Logger Logger = LogManager.GetLogger("Ratatosk.Ble");

		protected BluetoothCommunicationDevice Device { get; }

		public MemoryInfo MemoryInfo { get; }
	
		protected Side Side { get; }

		protected int Address { get; }

        protected internal BleDirectAccessCommand(BluetoothCommunicationDevice device, MemoryInfo memoryInfo, Side side, int address)
		{
			// A command always addresses exactly one ear, so Both is rejected and each command
			// maps to a single per-side device call.
			if (side == Side.Both)
				throw new ArgumentException("Side cannot be Both");

			Device = device ?? throw new ArgumentNullException("device");
		    Side = side;
		    Address = address;
		    MemoryInfo = memoryInfo ?? throw new ArgumentNullException("memoryInfo");
		}
	}

	/// <summary>
	/// Represent a command to direct write to a specified side
	/// </summary>
    internal class BleDirectWriteCommand : BleDirectAccessCommand
    {
		private readonly byte[] _data;

		internal BleDirectWriteCommand(BluetoothCommunicationDevice device, MemoryInfo memoryInfo, Side side, int address, byte[] data) : base(device, memoryInfo, side, address)
		{	
			if (data == null)
				throw new ArgumentNullException("data");
			// The limit comes from the memory info, so callers must split larger buffers into
			// chunks before building write commands.
			if (data.Length > memoryInfo.MaxWriteLength)
				throw new ArgumentException(string.Format("Cannot write more than {0} bytes for memory type {1}'",
					MemoryInfo.MaxWriteLength, MemoryInfo.MemoryType));

			_data = data;
		}

		public void ExecuteWrite()
		{
			Logger.Trace("I Side({0}) executing the BleDirectWrite ({1} bytes)", Side, _data.Length);
			Device.DirectAccessWrite(Side, this.MemoryInfo.MemoryType, Address, _data);
		}
	}

	/// <summary>
	/// Represent a read command to a specified side
	/// </summary>
    internal class BleDirectReadCommand : BleDirectAccessCommand
    {
		private readonly int _length;

		internal BleDirectReadCommand(BluetoothCommunicationDevice device, MemoryInfo memoryInfo, Side side, int address, int length)
			: base(device, memoryInfo, side, address)
		{
			// A length of zero is accepted; only negative lengths and lengths above MaxReadLength
			// are rejected.
			if (length < 0)
				throw new ArgumentOutOfRangeException("length");
			if (length > memoryInfo.MaxReadLength)
				throw new ArgumentException(string.Format("Cannot read more than {0} bytes for memory type {1}'",
					MemoryInfo.MaxReadLength, MemoryInfo.MemoryType));

			_length = length;
		}

		public byte[] ExecuteRead()
		{
			Logger.Trace("I Side({0}) executing BleDirectRead ({1} bytes)", Side, _length);

			var read = Device.DirectAccessRead(Side, MemoryInfo.MemoryType, Address, _length);

			
			// A reply of the wrong size is treated as a link failure. It is never padded or
			// truncated.
			if (read.Length != _length)
				throw new CommunicationException(Side, "Unexpected number of bytes read. Expected {0} but got {1}",
					_length, read.Length);

			return read;
		}
	}

    internal static class BleDirectAccessHelpers
    {
        /// <summary>
        /// Execute a number of direct access reads to cover the requested array size.
        /// </summary>
	    public static byte[] ExecuteRead(BluetoothCommunicationDevice device, MemoryInfo memoryInfo, Side side, int address, int lengthInUnits)
	    {
	        // The requested length is in words. For example, 8 units with WordSize 2 gives a
	        // 16-byte result buffer.
	        var lengthInBytes = lengthInUnits*memoryInfo.WordSize;
		    int offset = 0;
		    var read = new byte[lengthInBytes];

			// construct commands
		    foreach (var readCommand in BleDirectAccessCmdFormatter.FormatReadCommands(device, memoryInfo, side, address, lengthInBytes))
			{
				var readBytes = readCommand.ExecuteRead();

				// Guards the BlockCopy below, because the chunks together must never run past the
				// buffer sized from lengthInUnits.
				if (readBytes.Length + offset > lengthInBytes)
					throw new CommunicationException("Read Command returned more data than expected");

				// Chunks are copied in the order the formatter yields them; any bytes that no
				// chunk covers stay zero.
				Buffer.BlockCopy(readBytes, 0, read, offset, readBytes.Length);
			    offset += readBytes.Length;
			}
		    return read;
	    }

        /// <summary>
        /// Execute a number of direct access writes to cover the full buffer. 
        /// Note that this is particularly for memories with a space marker.
        /// </summary>
	    public static void ExecuteWrite(BluetoothCommunicationDevice device, MemoryInfo memoryInfo, Side side, int address, byte[] buffer)
        {
	        // Chunks are written in sequence. If one throws, the chunks before it have already
	        // been written.
	        foreach (var writeCommand in BleDirectAccessCmdFormatter.FormatWriteCommands(device, memoryInfo, side, address, buffer))
	        {
                writeCommand.ExecuteWrite();
	        }
        }

        /// <summary>
        /// Return the memory info matching a space marker.
        /// </summary>
	    public static MemoryInfo GetMemoryInfo(BluetoothCommunicationDevice device, Side side, SpaceMarker spaceMarker)
		{
			// The info is looked up per side and space marker. A missing entry throws
			// LolaException rather than returning null.
			var lolaMemoryInfo = device.GetLolaMemoryInfo(side, spaceMarker);
			if (lolaMemoryInfo == null)
				throw new LolaException(string.Format("Memory info for Space '{0}' not found", spaceMarker));
			return lolaMemoryInfo;
		}

    }
}
