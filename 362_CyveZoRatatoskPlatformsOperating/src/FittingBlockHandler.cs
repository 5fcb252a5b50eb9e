/*
 * Moves a hearing instrument's fitting block between the device and the storage layout's
 * FittingBlock model: over I2C through a firmware RAM buffer, over BLE through GATT notifications
 * and writes, and to and from a plain byte list. Device reads return a compact section format,
 * which UnpackCompactFittingBlock expands into a full-size image before FittingBlock consumes it.
 * Device writes send only writable pages, and they stop the application firmware first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Dooku1;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    public class FittingBlockHandler : BlackboardComponent
    {
        /// <summary>
        /// Name of the firmware RAM variable behind the I2C transfers; it must exist in
        /// Firmware.Variables before any I2C read or write.
        /// </summary>
        private const string OsFitBlockBaseName = "osFitBlockRAMBuffer";
        private RamFittingBlock _ramFittingBlock;

        /// <summary>
        /// Built on first use and then reused. It throws ProductException when the layout has no
        /// fitting block or the firmware has no osFitBlockRAMBuffer symbol, and it caches nothing
        /// in that case.
        /// </summary>
        private RamFittingBlock FittingBlockRam
        {
            get
            {
                if (_ramFittingBlock != null)
                    return _ramFittingBlock;

                if (FittingBlock == null || !Blackboard.Firmware.Variables.Keys.Contains(OsFitBlockBaseName))
                    throw new ProductException("Fitting Block is missing from the storage layout or RAM");

                _ramFittingBlock = new RamFittingBlock(FittingBlock, Blackboard.Firmware.Variables[OsFitBlockBaseName]);

                return _ramFittingBlock;
            }
        }

        /// <summary>
        /// Null when there is no storage layout or the layout has no fitting block; the methods
        /// that test it throw ProductException then.
        /// </summary>
        public FittingBlock FittingBlock => Blackboard.StorageLayout?.FittingBlock;

        /// <summary>
        /// Runs after connection. The BLE test comes first, so a channel with both BLE and I2C
        /// flags does no read here; BleReadFittingBlock is the BLE read.
        /// </summary>
        [RunAfter("StartHandler.ConnectHearingInstrument")]
        public void ReadFittingBlock(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
                return;
            if ((channel.CurrentProtocol & Protocols.I2C) != 0)
                LegacyReadFittingBlock(channel);
        }

        [Hidden]
        [Protocols(Protocols.I2C)]
        public void LegacyReadFittingBlock(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));
            if (FittingBlock == null)
                throw new ProductException("Fitting Block is missing.");

            // Puts the instrument in fitting mode before the RAM buffer is read; the timeout
            // property must hold a boxed short for the cast to succeed.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FittingMode, 5, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);

            FittingBlockRam.Read(channel);
        }

        /// <summary>
        /// Needs a channel whose protocol equals Ble exactly, so combined flags are rejected;
        /// switchToFittingMode only picks which request bytes are sent.
        /// </summary>
        public void BleReadFittingBlock(Channel channel, bool switchToFittingMode)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));

            if (channel.CurrentProtocol != Protocols.Ble)
                throw new ArgumentException("Not a BLE device.");

            var blockReader = new BleFittingBlockReader(channel, FittingBlock.DataStartAddress, FittingBlock.Size, BleLoadFittingBlockTimeout);

            FittingBlock.Read(blockReader.ReadFittingBlock(switchToFittingMode));
        }

        /// <summary>
        /// Skips the two-byte header written by WriteFittingBlockToBuffer, then fills the selected
        /// pages in ascending Offset, each taking the next PageSize bytes. For example, pages at
        /// offsets 0 (size 32) and 64 (size 16) get data bytes 2–33 and 34–49. shouldIncludeAll
        /// adds read-only pages, and AfterRead runs once all pages are set.
        /// </summary>
        public void LoadFittingBlockFromData(byte[] data, bool shouldIncludeAll)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (FittingBlock == null)
                throw new ProductException("Fitting Block is missing.");

            var compactFittingBlock = data.Skip(2).ToArray();
            var currentIndex = 0;
            foreach (
                var page in FittingBlock.Pages.Where(p => shouldIncludeAll || !p.IsReadOnly).OrderBy(p => p.Offset))
            {
                FittingBlock.SetRange(page.Offset, compactFittingBlock.SubArray(currentIndex, page.PageSize));
                        currentIndex += page.PageSize;
            }
            FittingBlock.AfterRead();
        }

        /// <summary>
        /// Empty; LegacyWriteFittingBlock and BleWriteFittingBlock carry Override attributes naming
        /// this command for I2C and BLE.
        /// </summary>
        public void WriteFittingBlock(Channel channel)
        { }

        [Hidden]
        [Override("FittingBlockHandler.WriteFittingBlock")]
        [Protocols(Protocols.I2C)]
        public void LegacyWriteFittingBlock(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));
            if (FittingBlock == null)
                throw new ProductException("Fitting Block is missing.");

            Blackboard.Commands["StartHandler.StopApplicationFirmware"].Invoke(channel);

            // Only writable pages go to RAM, each at its own address, before the persist event.
            FittingBlockRam.Write(channel);

            //write initiates a copy from Ram to Flash (even though the method is called "persist")
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitPersistFittingBlock, 0,
                (short)Blackboard.Properties["PersistFittingBlockTimeOut"].Value);
        }

        [Hidden]
        [Override("FittingBlockHandler.WriteFittingBlock")]
        [Protocols(Protocols.Ble)]
        public void BleWriteFittingBlock(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));
            if (FittingBlock == null)
                throw new ProductException("Fitting Block is missing.");

            Blackboard.Commands["StartHandler.StopApplicationFirmware"].Invoke(channel);

            // Writable pages are joined back to back in Pages order, without the per-page
            // addresses the RAM path uses.
            var gattBuffer = new List<byte>();
            foreach (var page in FittingBlock.Pages.Where(p => !p.IsReadOnly))
            {
                gattBuffer.AddRange(page.PageData);
            }
            // unchecked lets 0x8000 become the short -32768, which has the same bit pattern.
            channel.WriteGattLargeBuffer(unchecked((short)0x8000), gattBuffer.ToArray());
        }

        /// <summary>
        /// Writes a zero two-byte header, which LoadFittingBlockFromData skips, then page data in
        /// Pages order; read-only pages are included only when shouldIncludeAll is true.
        /// </summary>
        public void WriteFittingBlockToBuffer(List<byte> buffer, bool shouldIncludeAll)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            var dataSize = BitConverter.GetBytes((short)0);

            buffer.AddRange(dataSize);
            foreach (var page in FittingBlock.Pages.Where(p => shouldIncludeAll || !p.IsReadOnly))
            {
                buffer.AddRange(page.PageData);
            }
        }

        /// <summary>
        /// ReadFittingBlock sends the request and polls, while FittingBlockDataReceived, run for
        /// each notification, fills _fittingBlock and sets _isCompleted; Clear resets this shared
        /// state before each read.
        /// </summary>
        private class BleFittingBlockReader
        {
            private readonly Channel _channel;
            private int _expectedFittingBlockSize;
            private bool _isCompleted;
            private readonly List<byte> _fittingBlock = new List<byte>();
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

                // Subscribing before the request is written means the reply cannot arrive
                // unobserved; the finally block unsubscribes on success, timeout or any exception.
                _channel.SubscribeNotification(BleFitCharacteristics.NotifyName, FittingBlockDataReceived);
                try
                {
                    var fittingBlockRequest = switchToFittingMode ? new byte[] { 0x3d, 0x00, 0x0d, 0x00 }: new byte[] { 0x37, 0x00, 0x00, 0x00 };

                    Logger.Trace("I sending (" + _side + "): " + ArrayStringSerializer<byte>.ToString(fittingBlockRequest.ToArray()));
                    _channel.WriteGatt(BleFitCharacteristics.EventName, fittingBlockRequest);

                    // Polls every 100 ms and throws BlackboardException after _timeout ms without
                    // completion.
                    var startDateTime = DateTime.Now;
                    
                    while (!_isCompleted)
                    {
                        if ((DateTime.Now - startDateTime).TotalMilliseconds > _timeout)
                            throw new BlackboardException("Timeout for reading fitting block over BLE");
                        Thread.Sleep(100);
                    }
                }
                finally
                {
                    _channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, FittingBlockDataReceived);
                }
                if (Logger.IsTraceEnabled)
                    Logger.Trace("I got all fitting block data for {0}{1}{2}", _side, System.Environment.NewLine,
                        _fittingBlock.ToArray().ToHexString());

                return UnpackCompactFittingBlock(_fittingBlock.ToArray(), _fittingBlockStartAddress, _fittingBlockSize);
            }

            private void Clear()
            {
                _expectedFittingBlockSize = 0;
                _isCompleted = false;
                _fittingBlock.Clear();
            }

            /// <summary>
            /// Notifications are ignored until one of at least 6 bytes has the fit event id at
            /// index 2 and 0x37 at index 3. Its first two bytes minus 2 give the expected payload
            /// size, and its bytes from index 4 on are kept; later notifications are appended
            /// whole. Example: a header of 258 expects 256 bytes, and a 20-byte first notification
            /// adds 16. Completion is flagged at 256, and receiving more throws.
            /// </summary>
            private void FittingBlockDataReceived(object sender, BleNotificationEventArgs args)
            {
                var arg = args.Value.ToArray();
                Logger.Trace("I FittingBlock Data notification is received (" + _side + "), the first 16 bytes are: " +
                             arg.Take(16).ToArray().ToHexString());
                if (_expectedFittingBlockSize > 0)
                {
                    _fittingBlock.AddRange(arg);
                }
                else
                {
                    if (arg.Length < 6 || arg[2] != BleFitCharacteristics.FitEventNotificationMainId ||
                        arg[3] != 0x37)
                    {
                        return;
                    }

                    _expectedFittingBlockSize = BitConverter.ToUInt16(arg, 0) - 2;
                    if (_expectedFittingBlockSize <= 0)
                    {
                        throw new BlackboardException($"Unexpected fitting block size {_expectedFittingBlockSize}");
                    }
                    // A two-byte payload equal to 1 is an error status, not block data.
                    if (_expectedFittingBlockSize == 2 && BitConverter.ToUInt16(arg, 4) == 1)
                        throw new BlackboardException("Read fitting block has an error status");

                    _fittingBlock.AddRange(arg.Skip(4));
                }
                if (_fittingBlock.Count > _expectedFittingBlockSize)
                {
                    throw new BlackboardException(
                        $"Received more fitting block data ( {_fittingBlock.Count} bytes) than expected ({_expectedFittingBlockSize} bytes).");
                }
                if (_fittingBlock.Count == _expectedFittingBlockSize)
                {
                    _isCompleted = true;
                }
            }
        }

        /// <summary>
        /// Reads the RAM buffer as one word block and writes pages back at word addresses derived
        /// from their byte offsets.
        /// </summary>
        private class RamFittingBlock
        {
            private readonly int _startAddress;
            private readonly MemorySpace _memorySpace;
            private readonly FittingBlock _fittingBlock;

            internal RamFittingBlock(FittingBlock fittingBlock, VariableSymbol osFitBlockBase)
            {
                // The symbol must be an integer array of at least Size bytes, since Read fetches
                // Size / 2 words from its start.
                if (!(osFitBlockBase.Type is ArraySymbolType) || !(((ArraySymbolType)osFitBlockBase.Type).ElementSymbolType is IntSymbolType) || osFitBlockBase.Type.ByteCount < fittingBlock.Size)
                {
                    throw new ProductException($"Fitting Block in RAM is supposed to be a 16bit array with length ({fittingBlock.Size / 2}).");
                }

                _fittingBlock = fittingBlock;
                _startAddress = osFitBlockBase.Address;
                _memorySpace = osFitBlockBase.MemorySpace;
            }

            private int DataAddress => _startAddress;

            private int DataSizeInWords => _fittingBlock.Size / 2;

            internal void Read(Channel channel)
            { 
                var block = MemoryBlock.CreateMemoryBlock(_memorySpace, DataAddress, DataSizeInWords);

                block.Read(channel);
                Read(block.GetBytes());
            }

            private void Read(byte[] data)
            {
                if (Logger.IsTraceEnabled)
                    Logger.Trace("I reading:{0}{1}", System.Environment.NewLine, data.ToHexString());

                // RAM holds the compact section format, so it is expanded to a full Size-byte
                // image first.
                var compactFittingBlock = UnpackCompactFittingBlock(data, _fittingBlock.DataStartAddress, _fittingBlock.Size);
                var memoryBlock = MemoryBlock.CreateFromData(_memorySpace, DataAddress, compactFittingBlock);

                _fittingBlock.Read(memoryBlock);
            }

            internal void Write(Channel channel)
            {
                
                foreach (var page in _fittingBlock.Pages.Where(p => !p.IsReadOnly))
                {
                    // The address is in words, so the page's byte offset is halved.
                    var block = MemoryBlock.CreateFromData(_memorySpace, DataAddress + page.Offset / 2, page.PageData);

                    block.Write(channel);
                }
            }
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.FittingBlockHandler");

        /// <summary>
        /// The 5000 ms initializer runs before the static constructor, which replaces it only with
        /// a positive configured value; any error while reading settings leaves the default.
        /// </summary>
        private static readonly int BleLoadFittingBlockTimeout = 5000;

        static FittingBlockHandler()
        {
            try
            {
                var s = RatatoskConfiguration.GetSettings();
                if (s.ContainsKey("BleLoadFittingBlockTimeout") && s.Value<int>("BleLoadFittingBlockTimeout") > 0)
                {
                    BleLoadFittingBlockTimeout = s.Value<int>("BleLoadFittingBlockTimeout");
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Sections are [2-byte count][4-byte address][count bytes] in host byte order. Each is
        /// copied to buffer offset address minus fittingBlockFlashAddress, and a zero count or the
        /// end of input stops the loop. Example: count 4 at address base+6 fills buffer[6..9] and
        /// advances j by 10. Truncated headers or sections and out-of-range targets throw; bytes no
        /// section covers stay 0.
        /// </summary>
        private static byte[] UnpackCompactFittingBlock(byte[] compactFittingBlock, int fittingBlockFlashAddress, int fittingBlockFlashSize)
        {
            var buffer = new byte[fittingBlockFlashSize];
            int j = 0;
            while (j < compactFittingBlock.Length)
            {
                if (compactFittingBlock.Length - j < 2)
                    throw new BlackboardException($"Fitting block section header at offset {j} is truncated");
                var wordsToRead = BitConverter.ToUInt16(compactFittingBlock, j);
                if (wordsToRead == 0) 
                    break;
                j += 2;
                if (compactFittingBlock.Length - j < 4 + wordsToRead)
                    throw new BlackboardException($"Fitting block section at offset {j} exceeds the received data");
                var address = BitConverter.ToUInt32(compactFittingBlock, j);
                j += 4;

                // long keeps an address below the base negative rather than wrapping.
                var targetOffset = (long)address - fittingBlockFlashAddress;
                if (targetOffset < 0 || targetOffset + wordsToRead > buffer.Length)
                    throw new BlackboardException($"Fitting block section address {address} with length {wordsToRead} is outside the fitting block");

                if (Logger.IsTraceEnabled)
                    Logger.Trace("I copying the section:" + System.Environment.NewLine + compactFittingBlock.SubArray(j, wordsToRead).ToHexString());

                Buffer.BlockCopy(compactFittingBlock, j, buffer, (int)targetOffset, wordsToRead);
                j += wordsToRead;
            }

            return buffer;
        }
    }

}
