using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Dooku2;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
	/// <summary>
	/// Reads the fitting block over serial, SWD or BLE, unpacks the compact section format and
	/// writes the writable pages back to the instrument.
	/// </summary>
	public class FittingBlockHandler : BlackboardComponent
	{
		#region Private fields
		private const string OsFitBlockBaseName = "osFitBlockRAMBuffer";
		private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.FittingBlockHandler");
		/// <summary>
		/// Five seconds unless the configuration gives a positive BleLoadFittingBlockTimeout; zero
		/// or negative values keep this default.
		/// </summary>
		private static readonly int BleLoadFittingBlockTimeout = 5000;

		/// <summary>
		/// use the FittingBlockRAM property for access.
		/// </summary>
		private RamFittingBlock _ramFittingBlock;

		#endregion

		/// <summary>
		/// Runs once per process, so a changed configuration takes effect only after restart.
		/// </summary>
		static FittingBlockHandler()
		{
			try
			{
				var settings = RatatoskConfiguration.GetSettings();
				// Both the key and a positive value are required, so a present but zero setting
				// does not turn the timeout off.
				if (settings.ContainsKey("BleLoadFittingBlockTimeout") && settings.Value<int>("BleLoadFittingBlockTimeout") > 0)
					BleLoadFittingBlockTimeout = settings.Value<int>("BleLoadFittingBlockTimeout");
			}
			catch
			{
				// Keep the default timeout when the settings cannot be read.
			}
		}

		/// <summary>
		/// Creates a handler with access to the Dooku specific RAM-Fitting Block.
		/// </summary>
		private RamFittingBlock FittingBlockRam
		{
			get
			{
				// Built lazily and cached; later changes to the storage layout or firmware
				// variables are not picked up after the first access.
				if (_ramFittingBlock != null)
					return _ramFittingBlock;

				// Both the storage-layout fitting block and the RAM buffer symbol must exist
				// before the RAM view can be built.
				if (FittingBlock == null || !Blackboard.Firmware.Variables.Keys.Contains(OsFitBlockBaseName))
					throw new ProductException("Fitting Block is missing from the storage layout or RAM");

				_ramFittingBlock = new RamFittingBlock(FittingBlock, Blackboard.Firmware.Variables[OsFitBlockBaseName]);

				return _ramFittingBlock;
			}
		}

		/// <summary>
		/// Fetches the fitting block from the storage layout.
		/// </summary>
		public FittingBlock FittingBlock => Blackboard.StorageLayout != null ? Blackboard.StorageLayout.FittingBlock : null;

		#region Public methods

		// Generic overrides
		/// <summary>
		/// Reads fitting block form NVM on the instrument via either the legacy fit-instruction protocol.
		/// </summary>
		[RunAfter("StartHandler.ConnectHearingInstrument")]
		public void ReadFittingBlock(Channel channel)
		{
			if (channel == null)
				throw new ArgumentNullException(nameof(channel));

			// NOTE: Reading here would collide with connections over some protocols (especially BLE),
			// so the fitting block is not read for BLE connections.
			if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
				return;

			// A channel that is neither BLE, serial nor SWD is silently skipped.
			if (channel.CurrentProtocol.HasFlag(Protocols.Serial) || channel.CurrentProtocol.HasFlag(Protocols.Swd))
				LegacyReadFittingBlock(channel);
		}

		// Serial, SWD
		/// <summary>
		/// Reads fitting block form NVM on the instrument using the legacy fit-instruction protocol.
		/// </summary>
		[Hidden, Protocols(Protocols.Serial | Protocols.Swd)]
		public void LegacyReadFittingBlock(Channel channel)
		{
			if (channel == null)
				throw new ArgumentNullException(nameof(channel));
			if (FittingBlock == null)
				throw new ProductException("Fitting Block is missing.");

			// The instrument must enter fitting mode before the RAM buffer is read, otherwise the
			// buffer need not hold the fitting block.
			Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FittingMode, 5, (short) Blackboard.Properties["LegacyLoadFittingBlockTimeOut"].Value);
			FittingBlockRam.Read(channel);
		}

		/// <summary>
		/// Reads the fitting block from the hearing instrument.
		/// </summary>
		/// <param name="channel">connection object</param>
		/// <param name="switchToFittingMode">flag indicating whether the IC is suppose to be switched to fit mode</param>
		public void BleReadFittingBlock(Channel channel, bool switchToFittingMode)
		{
			if(channel == null)
				throw new ArgumentNullException(nameof(channel));

			if (channel.CurrentProtocol != Protocols.Ble)
				throw new ArgumentException("Not a BLE device.");

			// The timeout is cast to short, so configured values above 32767 ms wrap to a
			// different number.
			var bleReader = new BleFittingBlockReader(channel,  FittingBlock.DataStartAddress, FittingBlock.Size,(short) BleLoadFittingBlockTimeout);

			FittingBlock.Read(bleReader.ReadFittingBlock(switchToFittingMode));
		}

		/// <summary>
		/// Loads the fitting block from the provided data.
		/// </summary>
		/// <param name="data">the byte-array containing the data.</param>
		/// <param name="shouldIncludeAll">determines whether the readonly property in the pages should be skipped or not
		/// </param>
		public void LoadFittingBlockFromData(byte[] data, bool shouldIncludeAll)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			if (FittingBlock == null)
				throw new ProductException("Fitting Block is missing.");

			// The first two bytes are a header, matching the two zero bytes that
			// WriteFittingBlockToBuffer puts in front of the pages.
			var actualFittingBlockData = data.Skip(2).ToArray();

			int index = 0;

			// NOTE: the data read does not include the whole fitting block
			// but is comprised of a series of pages (chapters)
			// NOTE: this requires that the instrument sends back data in a format that is consistent with the pages in the definition of the fitting block
			// i.e. the ordering of pages, the page offsets, page sizes and even the page content need to be in sync.
			foreach (var page in FittingBlock.Pages.Where(p => shouldIncludeAll || !p.IsReadOnly).OrderBy(p => p.Offset))
			{
				FittingBlock.SetRange(page.Offset, actualFittingBlockData.SubArray(index, page.PageSize));
				index += page.PageSize;
			}

			// Need to run afterRead to execute the Actions
			FittingBlock.AfterRead();
		}

		/// <summary>
		/// Writes fitting block to NVM.
		/// </summary>
		/// <param name="channel">The NDI channel to use for communication.</param>
		public void WriteFittingBlock(Channel channel)
		{
		}

		// Serial, SWD
		/// <summary>
		/// Writes fitting block to NVM using the legacy fit-instruction protocol.
		/// </summary>
		/// <param name="channel">The NDI channel to use for communication.</param>
		[Hidden, Override("FittingBlockHandler.WriteFittingBlock"), Protocols(Protocols.Serial | Protocols.Swd)]
		public void LegacyWriteFittingBlock(Channel channel)
		{
			if (channel == null)
				throw new ArgumentNullException(nameof(channel));
			if (FittingBlock == null)
				throw new ProductException("Fitting Block is missing.");

			// The application firmware is stopped before the RAM buffer is overwritten and
			// persisted.
			Blackboard.Commands["StartHandler.StopApplicationFirmware"].Invoke(channel);
			FittingBlockRam.Write(channel);

			// Persisting copies the RAM buffer to NVM; without this event the written values stay
			// in RAM only.
			Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitPersistFittingBlock, 0, (short) Blackboard.Properties["PersistFittingBlockTimeOut"].Value);
		}

		/// <summary>
		/// Writes the fitting block to the NVM for a BLE connected instrument.
		/// </summary>
		/// <param name="channel">The NDI channel to use for communication.</param>
		[Hidden, Override("FittingBlockHandler.WriteFittingBlock"), Protocols(Protocols.Ble)]
		public void BleWriteFittingBlock(Channel channel)
		{
			if (channel == null)
				throw new ArgumentNullException(nameof(channel));
			if (FittingBlock == null)
				throw new ProductException("Fitting Block is missing.");

			// Stopped first, as in the legacy write, before the new page data is sent.
			Blackboard.Commands["StartHandler.StopApplicationFirmware"].Invoke(channel);

			var buffer = new List<byte>();

			// Pages are concatenated in the order the layout lists them, not sorted by offset as
			// LoadFittingBlockFromData does.
			foreach (var page in FittingBlock.Pages.Where(p => !p.IsReadOnly))
			{
				buffer.AddRange(page.PageData);
			}

			// 0x8000 does not fit in a signed short, so unchecked is needed to pass it as -32768.
			channel.WriteGattLargeBuffer(unchecked((short) 0x8000), buffer.ToArray());
		}

		/// <summary>
		/// Writes the fitting block to a buffer.
		/// </summary>
		/// <param name="buffer">The buffer to which the fitting block should be written.</param>
		/// <param name="shouldIncludeAll">determines whether the readonly property in the pages should be skipped or not.</param>
		public void WriteFittingBlockToBuffer(List<byte> buffer, bool shouldIncludeAll)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer));
			// Two-byte placeholder header, which LoadFittingBlockFromData skips when reading the
			// buffer back.
			buffer.AddRange(BitConverter.GetBytes((short)0));
			foreach (var page in FittingBlock.Pages.Where(p => shouldIncludeAll || !p.IsReadOnly))
			{
				buffer.AddRange(page.PageData);
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Expands the compact format: repeated sections of a 2-byte little-endian size, a 4-byte
		/// flash address and size data bytes, ended by size 0 or the end of the input. Bytes not
		/// covered by any section stay zero.
		/// </summary>
		private static byte[] UnpackCompactFittingBlock(byte[] compactFittingBlock, int fittingBlockFlashAddress, int fittingBlockFlashSize)
		{
			byte[] fittingBlock = new byte[fittingBlockFlashSize];

			int index = 0;
			while (index < compactFittingBlock.Length)
			{
				// Fewer than two bytes left cannot hold a size field, so the data is rejected
				// rather than read past its end.
				if (compactFittingBlock.Length - index < sizeof(ushort))
					throw new BlackboardException($"Compact fitting block is truncated at offset {index}.");

				// Get size
				ushort size = BitConverter.ToUInt16(compactFittingBlock, index);
				
				if (size == 0)
					// no more blocks
					break;
				
				index += sizeof(ushort); // Move index to block destAddress field
				if (compactFittingBlock.Length - index < sizeof(uint))
					throw new BlackboardException($"Compact fitting block is truncated at offset {index}.");

				// Get destAddress
				uint destAddress = BitConverter.ToUInt32(compactFittingBlock, index);
				
				index += sizeof(uint); // Move index to block data field

				// Computed as long so that an address below the flash start gives a negative
				// offset instead of wrapping; e.g. address 0x1010 with start 0x1000 writes at
				// offset 16.
				long destOffset = (long) destAddress - fittingBlockFlashAddress;
				if (size > compactFittingBlock.Length - index)
					throw new BlackboardException($"Compact fitting block section of {size} bytes at offset {index} exceeds the received data.");
				// Each section must fall entirely inside the fitting block; a section reaching
				// past its end is rejected.
				if (destOffset < 0 || destOffset + size > fittingBlock.Length)
					throw new BlackboardException($"Compact fitting block section at address 0x{destAddress:X} with {size} bytes is outside the fitting block.");
				
				if(Logger.IsTraceEnabled)
					Logger.Trace("I copying the section:"+Environment.NewLine+compactFittingBlock.SubArray(index, size).ToHexString());

				Buffer.BlockCopy(compactFittingBlock, index, fittingBlock, (int) destOffset, size);
				index += size; // Move index to next block instruction block
			}

			return fittingBlock;
		}
		#endregion

		#region BleFittingBlockReader
		/// <summary>
		/// Collects the BLE notification stream for one read request and unpacks it once the
		/// announced byte count has arrived.
		/// </summary>
		private class BleFittingBlockReader
		{
			private readonly List<byte> _fittingBlock = new List<byte>();
			private readonly Channel _channel;
			private int _expectedFittingBlockSize;
			private bool _isCompleted;
			private readonly int _fittingBlockStartAddress;
			private readonly int _fittingBlockSize;
			private readonly int _timeout;
			private readonly Side _side;

			public BleFittingBlockReader(Channel channel, int fittingBlockStartAddress, int fittingBlockSize, int timeout)
			{
				_channel = channel;
				_fittingBlockSize = fittingBlockSize;
				_fittingBlockStartAddress = fittingBlockStartAddress;
				_timeout = timeout;
				_side = channel.Side;
			}

			public byte[] ReadFittingBlock(bool switchToFittingMode)
			{
				Clear();
				// Subscribed before the event is written so that no notification sent in reply is
				// missed.
				_channel.SubscribeNotification(BleFitCharacteristics.NotifyName, FittingBlockDataReceived);
				try
				{
					// Event 61 switches the IC to fitting mode, event 55 reads the fitting block.
					byte[] writeEvent = switchToFittingMode ? new byte[] {61, 0, 13, 0} : new byte[] {55, 0, 0, 0};

					Logger.Trace("I sending (" + _side + "): " + ArrayStringSerializer<byte>.ToString(writeEvent.ToArray()));
					_channel.WriteGatt(BleFitCharacteristics.EventName, writeEvent);

					DateTime startTime = DateTime.Now;
					// Polls every 100 ms, so the timeout is honoured only to within about 100 ms.
					while (!_isCompleted)
					{
						if ((DateTime.Now - startTime).TotalMilliseconds > _timeout)
							throw new BlackboardException("Timeout for reading fitting block over BLE");

						Thread.Sleep(100);
					}
				}
				finally
				{
					// Always unsubscribed, also on timeout, so a later read does not get a second
					// handler.
					_channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, FittingBlockDataReceived);
				}

				if (Logger.IsTraceEnabled)
					Logger.Trace("I got all fitting block data for {0}{1}{2}", _side, Environment.NewLine, _fittingBlock.ToArray().ToHexString());

				return UnpackCompactFittingBlock(_fittingBlock.ToArray(), _fittingBlockStartAddress, _fittingBlockSize);
			}

			private void Clear()
			{
				_expectedFittingBlockSize = 0;
				_isCompleted = false;
				_fittingBlock.Clear();
			}

			private void FittingBlockDataReceived(object sender, BleNotificationEventArgs args)
			{
				var data = args.Value.ToArray();

				Logger.Trace("I FittingBlock Data notification is received (" + _side + "), the first 16 bytes are: " + data.Take(16).ToArray().ToHexString());

				// Once the header has set the expected size, each further notification is pure
				// payload.
				if (_expectedFittingBlockSize > 0)
				{
					_fittingBlock.AddRange(data);
				}
				else
				{
					// Get the notification telegram header
					if (data.Length < 6 || data[2] != BleFitCharacteristics.FitEventNotificationMainId || data[3] != 55)
						return;

					// The first two bytes count the whole telegram; two are subtracted, e.g. a
					// length field of 102 expects 100 bytes counted from byte 4 of this
					// notification onward.
					_expectedFittingBlockSize = BitConverter.ToUInt16(data, 0) - 2;
					if (_expectedFittingBlockSize <= 0)
						throw new BlackboardException($"Unexpected fitting block size {_expectedFittingBlockSize}");

					// A two-byte payload whose value is 1 is an error status, not fitting block
					// data.
					if (_expectedFittingBlockSize == 2 && BitConverter.ToUInt16(data, 4) == 1)
						throw new BlackboardException("Read fitting block has an error status");

					_fittingBlock.AddRange(data.Skip(4));
				}

				// Overshoot is treated as a protocol error instead of truncating the data.
				if (_fittingBlock.Count > _expectedFittingBlockSize)
					throw new BlackboardException($"Received more fitting block data ( {_fittingBlock.Count} bytes) than expected ({_expectedFittingBlockSize} bytes).");

				if (_fittingBlock.Count == _expectedFittingBlockSize)
				{
					_isCompleted = true;
				}
			}
		}
		#endregion

		#region RamFittingBlock
		/// <summary>
		/// Class for accessing the Dooku specific fitting block that is in ram when connected to the instrument.
		/// </summary>
		private class RamFittingBlock
		{
			private readonly int _startAddress;
			private readonly MemorySpace _memorySpace;
			private readonly FittingBlock _fittingBlock;

			private int DataAddress => _startAddress;

			/// <summary>
			/// The memory block is sized in 16-bit words, so an odd fitting block size loses its
			/// last byte.
			/// </summary>
			private int DataSizeInWords => _fittingBlock.Size/2;

			/// <summary>
			/// Constructs the fitting block with access to almost all that is stored in the fitting block, except the CRC16.
			/// </summary>
			/// <param name="fittingBlock">Fitting Block associated with the <see cref="BlackboardComponent"/>.</param>
			/// <param name="osFitBlockBase">The parameter specifies the address and size of the Dooku specific fitting block that can be loaded into the RAM of the nordic instrument.</param>
			/// <exception cref="ProductException">of the storage-layout does not match the constants.</exception>
			internal RamFittingBlock(FittingBlock fittingBlock, VariableSymbol osFitBlockBase)
			{
				// The RAM symbol must be an integer array at least as large as the fitting block
				// in bytes.
				if (!(osFitBlockBase.Type is ArraySymbolType) || ((ArraySymbolType)osFitBlockBase.Type).ElementSymbolType is IntSymbolType == false ||  osFitBlockBase.Type.ByteCount < fittingBlock.Size)
					throw new ProductException($"Fitting Block in RAM is supposed to be a 16bit array with length ({fittingBlock.Size/2}).");

				_fittingBlock = fittingBlock;
				_startAddress = osFitBlockBase.Address;
				_memorySpace = osFitBlockBase.MemorySpace;
			}

			internal void Read(Channel channel)
			{
				var memory = MemoryBlock.CreateMemoryBlock(_memorySpace, DataAddress, DataSizeInWords);

				memory.Read(channel);

				Read(memory.GetBytes());
			}

			private void Read(byte[] data)
			{
				if (Logger.IsTraceEnabled)
					Logger.Trace("I reading:"+Environment.NewLine+data.ToHexString());
				
				// The RAM buffer holds compact sections, so it is unpacked against the flash
				// address range before pages are read.
				var unpackedData = UnpackCompactFittingBlock(data, _fittingBlock.DataStartAddress, _fittingBlock.Size);
				
				var memory = MemoryBlock.CreateFromData(_memorySpace, DataAddress, unpackedData);

				_fittingBlock.Read(memory);
			}

			internal void Write(Channel channel)
			{
				foreach (var page in _fittingBlock.Pages.Where(p => !p.IsReadOnly))
				{
					// Page offsets are in bytes and RAM addresses in 16-bit words, hence the
					// halving; e.g. offset 40 addresses word DataAddress + 20.
					var memory = MemoryBlock.CreateFromData(_memorySpace, DataAddress + page.Offset/2,
						page.PageData);

					memory.Write(channel);
				}
			}
		}
		#endregion
	}
}
