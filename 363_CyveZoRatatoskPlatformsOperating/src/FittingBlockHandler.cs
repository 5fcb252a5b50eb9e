namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyveZo.Ratatosk.FirmwareHelpers;
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Ratatosk.Product;
    using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

    /// <summary>
    /// Fitting Block Handler
    /// </summary>
    public class FittingBlockHandler : BlackboardComponent
    {
        private static Logger Logger = NLog.LogManager.GetLogger("Ratatosk.FittingBlockHandler");
        private static readonly int BleLoadFittingBlockTimeout;
        private const string OsFitBlockBaseName = "osFitBlockRAMBuffer";
        private RamFittingBlock ramFittingBlock;

        static FittingBlockHandler()
        {
            // The default is 5000 ms, replaced only by a positive configured value; any error
            // reading the settings keeps the default.
            BleLoadFittingBlockTimeout = 5000; // ms, the default value

            try
            {
                var settings = RatatoskConfiguration.GetSettings();
                if (settings.ContainsKey("BleLoadFittingBlockTimeout") && settings.Value<int>("BleLoadFittingBlockTimeout") > 0)
                {
                    BleLoadFittingBlockTimeout = settings.Value<int>("BleLoadFittingBlockTimeout");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets the ram fitting block.
        /// </summary>
        /// <value>The ram fitting block.</value>
        /// <exception cref="ProductException">Fitting Block is missing from the storage layout or RAM.</exception>
        private RamFittingBlock FittingBlockRam
        {
            get
            {
                // Built lazily once and cached. It needs both the layout fitting block and the
                // osFitBlockRAMBuffer firmware variable, and throws if either is missing.
                if (this.ramFittingBlock == null)
                {
                    if (this.FittingBlock == null || !Blackboard.Firmware.Variables.Keys.Contains(OsFitBlockBaseName))
                    {
                        throw new ProductException("Fitting Block is missing from the storage layout or RAM");
                    }

                    this.ramFittingBlock = new RamFittingBlock(this.FittingBlock, Blackboard.Firmware.Variables[OsFitBlockBaseName]);
                }

                return this.ramFittingBlock;
            }
        }

        /// <summary>
        /// Gets the fitting block.
        /// </summary>
        /// <value>The fitting block.</value>
        public FittingBlock FittingBlock => Blackboard.StorageLayout?.FittingBlock;

        /// <summary>
        /// Reads the fitting block.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <exception cref="ArgumentNullException">channel</exception>
        [RunAfter("StartHandler.ConnectHearingInstrument")]
        public void ReadFittingBlock(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Over BLE nothing is read here; BleReadFittingBlock is the separate path for that.
            // Other protocols fall through without doing anything.
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                return;
            }

            if (channel.CurrentProtocol.HasFlag(Protocols.I2C))
            {
                this.LegacyReadFittingBlock(channel);
                return;
            }
        }

        /// <summary>
        /// Reads the fitting block the legacy way
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <exception cref="ArgumentNullException">channel</exception>
        [Hidden]
        [Protocols(Protocols.I2C)]
        public void LegacyReadFittingBlock(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (this.FittingBlock == null)
            {
                throw new ProductException("Fitting Block is missing.");
            }

            // The device is put into fitting mode with parameter 5 before the RAM buffer is read,
            // using the LoadPresetTimeOut property as the timeout.
            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(channel, OsEventHandler.Events.FittingMode, (short)5, (short)Blackboard.Properties["LoadPresetTimeOut"].Value);
            this.FittingBlockRam.Read(channel);
        }

        /// <summary>
        /// Reads the fitting block over BLE
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="switchToFittingMode">.</param>
        /// <exception cref="ArgumentNullException">channel</exception>
        /// <exception cref="ArgumentException">Not a BLE device.</exception>
        public void BleReadFittingBlock(Channel channel, bool switchToFittingMode)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // This needs a channel whose protocol is exactly BLE, not merely one that includes the
            // BLE flag.
            if (channel.CurrentProtocol != Protocols.Ble)
            {
                throw new ArgumentException("Not a BLE device.");
            }

            var fittingBlockReader = new BleFittingBlockReader(
                channel,
                this.FittingBlock.DataStartAddress,
                this.FittingBlock.Size,
                BleLoadFittingBlockTimeout);
            this.FittingBlock.Read(fittingBlockReader.ReadFittingBlock(switchToFittingMode));
        }

        /// <summary>
        /// Loads the fitting block from data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="shouldIncludeAll">The should include all.</param>
        /// <exception cref="ArgumentNullException">data</exception>
        public void LoadFittingBlockFromData(byte[] data, bool shouldIncludeAll)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (this.FittingBlock == null)
            {
                throw new ProductException("Fitting Block is missing.");
            }

            // The first two bytes are skipped because they are the header that
            // WriteFittingBlockToBuffer writes. Pages are consumed in offset order and must match
            // the order used when the buffer was produced. A short input just yields shorter or
            // empty ranges for the later pages.
            var readFittingBlock = data.Skip(2).ToArray();
            var index = 0;
            foreach (var page in this.FittingBlock.Pages.Where(p => shouldIncludeAll || !p.IsReadOnly).OrderBy(p => p.Offset))
            {
                this.FittingBlock.SetRange(page.Offset, readFittingBlock.Skip(index).Take(page.PageSize).ToArray());
                index += page.PageSize;
            }

            this.FittingBlock.AfterRead();
        }

        /// <summary>
        /// Writes the fitting block.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void WriteFittingBlock(Channel channel)
        {
        }

        /// <summary>
        /// Writes the fitting block the legacy way
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <exception cref="ProductException">Fitting Block is missing.</exception>
        [Hidden]
        [Override("FittingBlockHandler.WriteFittingBlock")]
        [Protocols(Protocols.I2C)]
        public void LegacyWriteFittingBlock(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (this.FittingBlock == null)
            {
                throw new ProductException("Fitting Block is missing.");
            }

            // prevent apps from doing their thing while we're writing
            Blackboard.Commands["StartHandler.StopApplicationFirmware"].Invoke(channel);

            this.FittingBlockRam.Write(channel);
            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(
                channel, 
                OsEventHandler.Events.FitPersistFittingBlock,
                BleFitting.Write.FittingBlock,
                (short)Blackboard.Properties["PersistFittingBlockTimeOut"].Value);
        }

        /// <summary>
        /// BLEs the write fitting block.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <exception cref="ProductException">Fitting Block is missing.</exception>
        [Hidden]
        [Override("FittingBlockHandler.WriteFittingBlock")]
        [Protocols(Protocols.Ble)]
        public void BleWriteFittingBlock(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (this.FittingBlock == null)
            {
                throw new ProductException("Fitting Block is missing.");
            }

            Blackboard.Commands["StartHandler.StopApplicationFirmware"].Invoke(channel);

            var fittingBlock = new List<byte>();
            foreach (var page in this.FittingBlock.Pages.Where(p => !p.IsReadOnly))
            {
                fittingBlock.AddRange(page.PageData);
            }

            // The value is 0x8000 as a short.
            short dataCommitCommand = -32768;
            channel.WriteGattLargeBuffer(dataCommitCommand, fittingBlock.ToArray());
        }

        /// <summary>
        /// writes the fitting block to a buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="shouldIncludeAll">The should include all.</param>
        /// <exception cref="ArgumentNullException">buffer</exception>
        public void WriteFittingBlockToBuffer(List<byte> buffer, bool shouldIncludeAll)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // A zero short header is written first; LoadFittingBlockFromData skips these two
            // bytes. Pages here are taken in the collection's order, not sorted by offset, so
            // round-tripping relies on Pages already being ordered by offset.
            buffer.AddRange(BitConverter.GetBytes((short)0));
            foreach (var page in this.FittingBlock.Pages.Where(p => shouldIncludeAll || !p.IsReadOnly))
            {
                buffer.AddRange(page.PageData);
            }
        }

        /// <summary>
        /// Unpacks the fitting block.
        /// </summary>
        /// <param name="compactFittingBlock">The compact fitting block.</param>
        /// <param name="fittingBlockFlashAddress">The fitting block flash address.</param>
        /// <param name="fittingBlockFlashSize">Size of the fitting block flash.</param>
        /// <returns>BYTE array of fitting block</returns>
        private static byte[] UnpackCompactFittingBlock(byte[] compactFittingBlock, int fittingBlockFlashAddress, int fittingBlockFlashSize)
        {
            // The compact form is a run of records: a UInt16 size, a UInt32 flash address, then
            // that many bytes. A size of 0 ends the data. Each page is copied to (address - flash
            // start) in a zero-filled buffer of the flash size. For example, address 0x1040 with
            // start 0x1000 lands at offset 0x40. Bytes not covered by any record stay zero.
            var storageData = new byte[fittingBlockFlashSize];
            for (var index = 0; index < compactFittingBlock.Length;)
            {
                var pageSize = BitConverter.ToUInt16(compactFittingBlock, index);
                if (pageSize == 0)
                {
                    break;
                }

                index += 2;

                var pageAddress = BitConverter.ToUInt32(compactFittingBlock, index);
                index += 4;

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("I copying the section:" + Environment.NewLine + compactFittingBlock.Skip(index).Take(pageSize).ToArray().ToHexString());
                }

                System.Buffer.BlockCopy(compactFittingBlock, index, storageData, (int)(pageAddress - fittingBlockFlashAddress), pageSize);
                index += pageSize;
            }

            return storageData;
        }

        /// <summary>
        /// Ble fitting block reader
        /// </summary>
        private class BleFittingBlockReader
        {
            private readonly Channel channel;
            private readonly List<byte> fittingBlock = new List<byte>();
            private int expectedFittingBlockSize;
            private bool isCompleted;
            private readonly int fittingBlockStartAddress;
            private readonly int fittingBlockSize;
            private readonly int timeout;
            private readonly Side side;

            /// <summary>
            /// Initializes a new instance of the <see cref="BleFittingBlockReader" /> class.
            /// </summary>
            /// <param name="channel">The channel.</param>
            /// <param name="fittingBlockStartAddress">The fitting block start address.</param>
            /// <param name="fittingBlockSize">Size of the fitting block.</param>
            /// <param name="timeout">The timeout.</param>
            public BleFittingBlockReader(Channel channel, int fittingBlockStartAddress, int fittingBlockSize, int timeout)
            {
                this.channel = channel;
                this.fittingBlockSize = fittingBlockSize;
                this.fittingBlockStartAddress = fittingBlockStartAddress;
                this.timeout = timeout;
                this.side = channel.Side;
            }

            /// <summary>
            /// Reads fitting block from channel
            /// </summary>
            /// <param name="switchToFittingMode">.</param>
            /// <returns>Fitting block raw data </returns>
            public byte[] ReadFittingBlock(bool switchToFittingMode)
            {
                this.Clear();

                // The handler is subscribed before the request is sent so that an early
                // notification is not lost. It is always unsubscribed, even on timeout.
                channel.SubscribeNotification(BleFitCharacteristics.NotifyName, this.FittingBlockDataReceived);
                try
                {
                    // The first request form also switches the device to fitting mode; the other
                    // only asks for the block.
                    var packet = switchToFittingMode ? 
                        new byte[] { 0x3D, 0x00, 0x0D, 0x00 } : 
                        new byte[] { 0x37, 0x00, 0x00, 0x00 };
                    FittingBlockHandler.Logger.Trace("I sending (" + this.side.ToString() + "): " + ArrayStringSerializer<byte>.ToString(packet.ToArray()));
                    channel.WriteGatt(BleFitCharacteristics.EventName, packet);

                    var startTime = DateTime.Now;
                    // Completion is set from the notification callback. The deadline is checked
                    // every 100 ms, so the actual wait can overrun by up to one sleep.
                    while (!this.isCompleted)
                    {
                        if ((DateTime.Now - startTime).TotalMilliseconds > this.timeout)
                        {
                            throw new BlackboardException("Timeout for reading fitting block over BLE");
                        }

                        System.Threading.Thread.Sleep(100);
                    }
                }
                finally
                {
                    channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, this.FittingBlockDataReceived);
                }

                if (FittingBlockHandler.Logger.IsTraceEnabled)
                {
                    FittingBlockHandler.Logger.Trace(string.Format("I got all fitting block data for {0}{1}{2}", this.side, Environment.NewLine, this.fittingBlock.ToArray().ToHexString()));
                }

                return UnpackCompactFittingBlock(this.fittingBlock.ToArray(), this.fittingBlockStartAddress, this.fittingBlockSize);
            }

            /// <summary>
            /// Clears this instance.
            /// </summary>
            private void Clear()
            {
                this.expectedFittingBlockSize = 0;
                this.isCompleted = false;
                this.fittingBlock.Clear();
            }

            /// <summary>
            /// Fittings the block data received.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="args">Data from side <see cref="byte" />&lt;&gt;</param>
            private void FittingBlockDataReceived(object sender, BleNotificationEventArgs args)
            {
                var valueByteArray = args.Value.ToArray();
                FittingBlockHandler.Logger.Trace(
                    "I FittingBlock Data notification is received (" + 
                    this.side.ToString() + "), the first 16 bytes are: " + 
                    valueByteArray.Take(16).ToArray().ToHexString());

                if (this.expectedFittingBlockSize > 0)
                {
                    this.fittingBlock.AddRange(valueByteArray);
                }
                else
                {
                    // Until a header has arrived, a notification is ignored unless it is at least
                    // 6 bytes and has the fit event main id and 0x37 at bytes 2 and 3.
                    if (valueByteArray.Length < 6 || valueByteArray[2] != BleFitCharacteristics.FitEventNotificationMainId || valueByteArray[3] != 0x37)
                    {
                        return;
                    }

                    // The first UInt16 is a length that includes two extra bytes. For example,
                    // 0x0102 (258) expects 256 bytes counted from offset 4 of this packet onward.
                    // An expected size of 2 with the value 1 at offset 4 is treated as the
                    // device's error reply.
                    this.expectedFittingBlockSize = BitConverter.ToUInt16(valueByteArray, 0) - 2;
                    if (this.expectedFittingBlockSize <= 0)
                    {
                        throw new BlackboardException(string.Format("Unexpected fitting block size {0}", this.expectedFittingBlockSize));
                    }

                    if (this.expectedFittingBlockSize == 2 && BitConverter.ToUInt16(valueByteArray, 4) == 1)
                    {
                        throw new BlackboardException("Read fitting block has an error status");
                    }

                    this.fittingBlock.AddRange(valueByteArray.Skip(4));
                }

                // Overflow throws on the notification thread, and the reader then times out. Only
                // an exact match ends the read.
                if (this.fittingBlock.Count > this.expectedFittingBlockSize)
                {
                    throw new BlackboardException(string.Format("Received more fitting block data ( {0} bytes) than expected ({1} bytes).", this.fittingBlock.Count, this.expectedFittingBlockSize));
                }

                if (this.fittingBlock.Count == this.expectedFittingBlockSize)
                {
                    this.isCompleted = true;
                }
            }
        }

        /// <summary>
        /// This class represents the Fitting Block in RAM.
        /// </summary>
        private class RamFittingBlock
        {
            private readonly int startAddress;
            private readonly MemorySpace memorySpace;
            private readonly CyveZo.Ratatosk.NvramLayout.FittingBlock fittingBlock;

            /// <summary>
            /// Gets the data address.
            /// </summary>
            /// <value>The data address.</value>
            private int DataAddress
            {
                get
                {
                    return this.startAddress;
                }
            }

            /// <summary>
            /// Gets the size of the data in words (16-bits).
            /// </summary>
            /// <value>The size of the data in words (16-bits).</value>
            private int DataSizeInWords
            {
                get
                {
                    // The fitting block's byte size is halved to give words. An odd size drops its
                    // last byte.
                    return this.fittingBlock.Size / 2;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RamFittingBlock" /> class.
            /// </summary>
            /// <param name="fittingBlock">The fitting block.</param>
            /// <param name="osFitBlockBase">The os fit block base.</param>
            internal RamFittingBlock(CyveZo.Ratatosk.NvramLayout.FittingBlock fittingBlock, VariableSymbol osFitBlockBase)
            {
                // The RAM variable must be an int-element array at least as large as the fitting
                // block in bytes.
                if (!(osFitBlockBase.Type is ArraySymbolType) ||
                    !((osFitBlockBase.Type as ArraySymbolType).ElementSymbolType is IntSymbolType) ||
                    osFitBlockBase.Type.ByteCount < fittingBlock.Size)
                {
                    throw new ProductException(string.Format("Fitting Block in RAM is supposed to be a 16bit array with length ({0}).", fittingBlock.Size / 2));
                }

                this.fittingBlock = fittingBlock;
                this.startAddress = osFitBlockBase.Address;
                this.memorySpace = osFitBlockBase.MemorySpace;
            }

            /// <summary>
            /// Internal read of fitting block in ram
            /// </summary>
            /// <param name="channel">The channel.</param>
            internal void Read(Channel channel)
            {
                var memoryBlock = MemoryBlock.CreateMemoryBlock(this.memorySpace, this.DataAddress, this.DataSizeInWords);
                memoryBlock.Read(channel);

                this.Read(memoryBlock.GetBytes());
            }

            /// <summary>
            /// Reads the specified data.
            /// </summary>
            /// <param name="data">The data.</param>
            internal void Read(byte[] data)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("I reading:" + Environment.NewLine + data.ToHexString());
                }

                // The RAM holds the compact record form, so it is unpacked into the flat flash
                // layout before the layout block parses it.
                var unpackedFittingBlock = UnpackCompactFittingBlock(data, this.fittingBlock.DataStartAddress, this.fittingBlock.Size);
                var memoryBlock = MemoryBlock.CreateFromData(this.memorySpace, this.DataAddress, unpackedFittingBlock);
                this.fittingBlock.Read(memoryBlock);
            }

            /// <summary>
            /// Writes the specified channel.
            /// </summary>
            /// <param name="channel">The channel.</param>
            internal void Write(Channel channel)
            {
                foreach (var page in this.fittingBlock.Pages.Where(p => !p.IsReadOnly))
                {
                    // Each writable page is placed at the RAM base plus offset / 2 words, with the
                    // offset given in bytes.
                    MemoryBlock.CreateFromData(this.memorySpace, this.DataAddress + (page.Offset / 2), page.PageData).Write(channel);
                }
            }
        }
    }
}
