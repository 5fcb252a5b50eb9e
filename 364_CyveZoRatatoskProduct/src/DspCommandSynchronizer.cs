namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Communication;
    using HiCommandingService;
    using NLog;
    using XPlatform.BLE.TALDERIO.Contracts;
    using XPlatform.BleIdentifier;

    [HasManualStateMaintenance]
    public class DspCommandSynchronizer : BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>
    {
        internal static Logger Logger = LogManager.GetLogger("Ratatosk.Product");

        private const int WordSizeInBytes = 2;

        /// <summary>
        /// The environment items (value being stored is the feature value the environment is associated with).
        /// </summary>
        /// <value>The environment items.</value>
        [Obsolete(@"Do not use")]
        public ReadOnlyDictionary<string, DspCommand> EnvironmentItems
        {
            get
            {
                return new ReadOnlyDictionary<string, DspCommand>(this.environmentItems);
            }
        }
        private readonly Dictionary<string, DspCommand> environmentItems = new Dictionary<string, DspCommand>();

        private readonly Dictionary<string, DspCommand> parsedCommands = new Dictionary<string, DspCommand>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DspCommandSynchronizer"/> class.
        /// </summary>
        public DspCommandSynchronizer()
        {
            this.AllowsNull = false;
            this.OnlyForPreset = false;
            this.MustBeFirstToBeSynchronized = true; // Needed for custom sequences in the calibration training tone
            this.isInfoCalculated = false;
            this.BleCommands = new Dictionary<string, short>();
            this.AllAllowedValues = new Dictionary<short, List<short>>();
            // SynchronizationPriority is 1 and MustBeFirstToBeSynchronized is set, so DSP commands
            // are synchronized before other blackboard items.
            this.Priority = SynchronizationPriority; // Need to be sync before syncing multiple DSP commands
        }

        /// <summary>
        /// The rule is to set this.Priority when doing new BlackboardSynchronizer and not randomly choose unused numbers
        /// </summary>
        public const int SynchronizationPriority = 1;

        private VariableSymbol initPtrSym;

        private VariableSymbol commandBufferSym;

        private bool isInfoCalculated;

        /// <summary>
        /// Symbol lookups are cached after the first success. A missing symbol throws every time,
        /// because the flag stays false.
        /// </summary>
        private void GetInfo()
        {
            if (this.isInfoCalculated)
            {
                return;
            }

            this.initPtrSym = this.Blackboard.Firmware.Variables.Values.FirstOrDefault(v => v.Name.ToUpperInvariant() == @"VY_INIT_PTR");
            if (this.initPtrSym == null)
            {
                throw new FirmwareException(@"OS is missing the VY_Init_Ptr symbol");
            }

            this.commandBufferSym = this.Blackboard.Firmware.Variables.Values.FirstOrDefault(v => v.Name.ToUpperInvariant() == @"BX_CMDBUFFER");
            if (this.commandBufferSym == null)
            {
                throw new FirmwareException(@"OS is missing the BX_CmdBuffer symbol");
            }

            this.isInfoCalculated = true;
        }

        /// <summary>
        /// Clears the environment items.
        /// </summary>
        [Hidden]
        [Obsolete(@"Do not use")]
        public void ClearEnvironmentItems()
        {
            this.environmentItems.Clear();
        }

        /// <summary>
        /// Clears the updated items for environment. 
        /// </summary>
        [Hidden]
        [Obsolete(@"Do not use")]
        public void ClearUpdatedItemsForEnvironment()
        {
            foreach (var key in this.environmentItems.Keys)
            {
                this.updatedItems.Remove(key);
            }
        }

        /// <summary>
        /// Synchronizes the specified operation.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="synchronizationType">Type of the synchronization.</param>
        public override void Synchronize(Channel channel, SynchronizationType synchronizationType)
        {
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($@"{nameof(DspCommandSynchronizer)}.{nameof(Synchronize)} {this.ToShortString()}: channel: {channel}, synchronizationType: {synchronizationType}");
            }

            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // The notification service takes precedence over the BLE and wired paths whenever the
            // channel supports it.
            if (channel.SupportsHiCommandingService)
            { // BTE-FW9.0
                this.SynchronizeWithNotifications(channel, synchronizationType, null);
            }
            else if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // BLE in program mode always goes through GATT. Outside program mode, direct
                // memory access is used when it is granted.
                if (channel.Device is IBluetoothLowEnergyDevice ble &&
                    ble.GetConnectedNode(channel.Side)?.Mode == FittingNetworkNodeMode.Fitting)
                {
                    this.BleSynchronize(channel, synchronizationType);
                }
                else if (channel.IsDirectMemoryAccessGranted)
                {
                    this.LegacySynchronize(channel, synchronizationType);
                }
                else
                {
                    this.BleSynchronize(channel, synchronizationType);
                }
            }
            else
            {
                this.LegacySynchronize(channel, synchronizationType);
            }
        }

        private void LegacySynchronize(Channel channel, SynchronizationType synchronizationType)
        {
            int? hndl = null;
            try
            {
                // Every path holds the channel's critical lock for all blocks and the base
                // synchronize, and releases it only if it was acquired.
                hndl = Channel.SetCriticalLock(channel.ChannelId);

                this.LogMessage(@"DspCommandSynchronizer: format data");

                this.GetInfo();

                var blocks = new List<MemoryBlock>(this.FormatAsMemoryBlocks(synchronizationType));

                this.LogMessage(@"DspCommandSynchronizer: format data, done. Number of blocks = {0}", blocks.Count);

                if (blocks.Count > 0)
                {
                    var ok = true;
                    DateTime end, next;
                    var timeout = new TimeSpan(0, 0, 0, 10);        // 10 second timeout.
                    var pollingRate = new TimeSpan(0, 0, 0, 0, 100); // 100 msec polling.

                    var status = new[] { (short)0 };

                    var i = 0;
                    // Send it
                    foreach (var block in blocks)
                    {
                        // Write it
                        this.LogMessage(@"DspCommandSynchronizer: committing block {0}", i);

                        channel.WriteCritical(block.MemorySpace.Name, block.Address, (short[])block.Data, hndl.Value);

                        this.LogMessage(@"DspCommandSynchronizer: block {0} committed", i++);

                        // On Digital9 over two-wire serial, each written block has to be followed
                        // by an in-program sync signal before its status is polled.
                        if (channel.Platform?.ProcessorType == ProcessorType.Digital9 && channel.CurrentProtocol.HasFlag(Protocols.I2C))
                        {
                            if (channel.Device is I2CCommunicationDevice i2CCommunicationDevice)
                            {
                                SendWriteSentInProgramSyncSignal(i2CCommunicationDevice, channel.Side);
                            }
                        }

                        // The status word is the last word of the block, which is where the
                        // finalized buffer stores its type and size.
                        var statusBlock = new MemoryBlock16(block.MemorySpace, block.Address + block.Data.GetLength(0) - 1, status);

                        // Wait for end status
                        ok = true;
                        next = DateTime.Now.Add(pollingRate);
                        end = DateTime.Now.Add(timeout);
                        while (DateTime.Now < end)
                        {
                            this.LogMessage(@"DspCommandSynchronizer: polling....");

                            if (next < DateTime.Now)
                            {
                                statusBlock.Read(channel);

                                // Stops polling once the upper six bits of the status are set, meaning that the command has finished
                                if (((short)statusBlock.Data.GetValue(0) & 0xfc00) == 0xfc00)
                                {
                                    // Here ok = false means "finished before timeout". If the loop
                                    // runs out with ok still true, the timeout exception follows.
                                    ok = false;
                                    break;
                                }

                                next.Add(pollingRate);
                            }

                            Thread.Sleep(pollingRate);
                        }

                        if (ok)
                        {
                            throw new SynchronizationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.OperationTimedOut, status[0]));
                        }

                        // Fails if the command hasn't returned the exit success value of 0xffff
                        if ((((short)statusBlock.Data.GetValue(0)) & 0xffff) != 0xffff)
                        {
                            throw new SynchronizationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.OperationFailed, status[0]));
                        }
                    }

                    var lastBlock = blocks[blocks.Count - 1];

                    // Takes the buffer-type bits (10-11) from the status word that
                    // FormatAsMemoryBlocks wrote. Type 2 is given only to the final buffer when
                    // any command is blocking.
                    var endStatus = (((short)lastBlock.Data.GetValue(lastBlock.Data.GetLength(0) - 1)) & 0x0fff) >> 10;

                    // Check to see if last block was a blocking command and if so, make sure it didn't fail by looking at
                    // VY_Init_Ptr in non-blocking fashion (to avoid deadlock)
                    if (endStatus == 0x02) // 0x02 = blocked and completed
                    {
                        // For a blocking buffer the command buffer is not polled, because that
                        // could deadlock. VY_Init_Ptr is read instead, and a value of 0 means
                        // completion.
                        var ptr = 0;
                        ok = true;

                        next = DateTime.Now.Add(pollingRate);
                        end = DateTime.Now.Add(timeout);
                        while (DateTime.Now < end)
                        {
                            if (next < DateTime.Now)
                            {
                                this.initPtrSym.Read(channel);
                                // The pointer is decoded from its own memory space's word size.
                                // Byte spaces need at least 4 bytes for ToInt32, and word spaces
                                // may return either an array or a single short.
                                switch (this.initPtrSym.MemorySpace.WordSize)
                                {
                                    case 1:
                                        ptr = BitConverter.ToInt32((byte[])this.initPtrSym.Value, 0);
                                        break;

                                    case 2:
                                        ptr = this.initPtrSym.Value.GetType().IsArray ? ((short[])this.initPtrSym.Value)[0] : (short)this.initPtrSym.Value;
                                        break;

                                    default:
                                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, @"VY_INIT_PTR is currently supported only in memory spaces of word sizes 1 and 2. Requested word size: {0}.", this.initPtrSym.MemorySpace.WordSize));
                                }

                                if (ptr == 0)
                                {
                                    ok = false;
                                    break;
                                }

                                next.Add(pollingRate);
                            }

                            Thread.Sleep(pollingRate);
                        }

                        if (ok)
                        {
                            throw new SynchronizationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.BlockingOperationTimeOut, ptr));
                        }

                        if (ptr != 0)
                        {
                            throw new SynchronizationException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.BlockingOperationFailed, ptr));
                        }
                    }
                }

                // The base synchronize runs only after every block has been confirmed. Any
                // exception thrown above skips it.
                base.Synchronize(channel, synchronizationType);
            }
            finally
            {
                if (hndl.HasValue)
                {
                    Channel.ReleaseCriticalLock(channel.ChannelId);
                }
                
                this.LogMessage(@"DspCommandSynchronizer: done");
            }
        }

        private void BleSynchronize(Channel channel, SynchronizationType synchronizationType)
        {
            int? hndl = null;
            try
            {
                hndl = Channel.SetCriticalLock(channel.ChannelId);
                this.GetInfo();

                var formatter = new DspCommandBufferFormatter(this.commandBufferSym.WordCount, this.OverrideSize);
                var selectedComamnds = this.SelectCommands(synchronizationType);
                this.LogMessage(@"DspCommandSynchronizer over BLE: format data");
                formatter.FormatBuffers(selectedComamnds);

                var i = 0;
                this.LogMessage($@"DspCommandSynchronizer over BLE: getting the MTU");
                var maxPayloadSize = channel.GetMaxGattPacketDataLength();
                // Below 4 bytes there would be no room for the 2-byte address plus at least one
                // word of data.
                if (maxPayloadSize < 4)
                {
                    throw new CommunicationException(channel.Side, "Invalid MTU: {0}, should at least {1} bytes", maxPayloadSize, 4);
                }

                // Two bytes are kept for the start address prefix, and the rest is rounded down to
                // whole 16-bit words. An MTU payload of 23 gives (23 - 2) / 2 * 2 = 20 data bytes
                // per packet.
                maxPayloadSize = (maxPayloadSize - 2) / 2 * 2;
                this.LogMessage($@"DspCommandSynchronizer over BLE: the max payload is: {maxPayloadSize}");

                foreach (var commandBuffer in formatter.Buffers)
                {
                    this.LogMessage(@"DspCommandSynchronizer over BLE: committing block {0}", i);

                    BleWriteDspCommandBuffer(channel, commandBuffer, maxPayloadSize);

                    this.LogMessage(@"DspCommandSynchronizer over BLE: committed block {0}", i++);
                }

                base.Synchronize(channel, synchronizationType);

                this.LogMessage(@"DspCommandSynchronizer over BLE: done");
            }
            finally
            {
                if (hndl.HasValue)
                {
                    Channel.ReleaseCriticalLock(channel.ChannelId);
                }

                this.LogMessage(@"DspCommandSynchronizer: done");
            }
        }

        [Hidden]
        public void SynchronizeWithNotifications(Channel channel, SynchronizationType synchronizationType, Func<IReadOnlyList<byte>, bool> notificationCallback)
        {
            this.LogMessage(@"DspCommandSynchronizer: FittingSynchronize");
            int? hndl = null;

            try
            {
                hndl = Channel.SetCriticalLock(channel.ChannelId);

                foreach (var operation in this.CreateCommandBuffers(synchronizationType).Select(bytes => new FitCmdOperation(bytes, notificationCallback)))
                {
                    // Each buffer is executed in turn with a one-minute limit, and the base
                    // synchronize runs only if all of them finish.
                    operation.Execute(channel, TimeSpan.FromMinutes(1));
                }

                base.Synchronize(channel, synchronizationType);
            }
            finally
            {
                if (hndl.HasValue)
                {
                    Channel.ReleaseCriticalLock(channel.ChannelId);
                }
            }
        }

        private IEnumerable<byte[]> CreateCommandBuffers(SynchronizationType synchronizationType)
        {
            this.GetInfo();

            var formatter = new DspCommandBufferFormatter(this.commandBufferSym.WordCount, this.OverrideSize);
            var selectedCommands = this.SelectCommands(synchronizationType);

            formatter.FormatBuffers(selectedCommands);

            return formatter.Buffers.Select(commandBuffer => commandBuffer.GetBytes());
        }

        private void BleWriteDspCommandBuffer(Channel channel, DspCommandBuffer cmdBuffer, int maxSizeToSent)
        {
            byte[] buffer = cmdBuffer.GetBytes();
            var offset = 0;
            var totalNumSizeToBeSent = buffer.Length;
            var packetIndex = 0;
            var isLastTransferPacket = false;
            while (offset < totalNumSizeToBeSent)
            {
                var blockSendSize = totalNumSizeToBeSent - offset;
                // A chunk smaller than or equal to the max payload is the remainder, so it marks
                // the last packet. A buffer of exactly one payload goes out as a single awaited
                // write.
                if (blockSendSize > maxSizeToSent)
                {
                    blockSendSize = maxSizeToSent;
                }
                else
                {
                    isLastTransferPacket = true;
                }

                var dataPackets = new List<byte>();
                // Offsets are in bytes from the start of the command buffer, and each buffer is
                // right-aligned so it ends at the last byte. A 64-word buffer (128 bytes) holding
                // 10 bytes, sent 6 bytes at a time, gives start addresses 118 and then 124.
                var startAddress = (ushort)((this.commandBufferSym.WordCount * WordSizeInBytes) - totalNumSizeToBeSent + offset);
                dataPackets.AddRange(BitConverter.GetBytes(startAddress));
                dataPackets.AddRange(buffer.Skip(offset).Take(blockSendSize));

                var timeoutInMilliseconds = 20000;  // Max response timeout for BTE FW
                this.LogMessage(@"DspCommandSynchronizer over BLE: sending the packet no.{0} with size:{1}, offset:{2} ", packetIndex, blockSendSize, offset);

                // Only the final packet waits for the execution-success notification. Earlier
                // packets are plain writes, so the device runs the buffer only after it has every
                // byte.
                if (isLastTransferPacket)
                {
                    channel.WriteGattAndAwait(BleFitCharacteristics.CommandBufferName, dataPackets.ToArray(), BleFitCharacteristics.NotifyName, BleFitCharacteristics.CommandBufferExecutionSuccess, timeoutInMilliseconds);
                }
                else
                {
                    channel.WriteGatt(BleFitCharacteristics.CommandBufferName, dataPackets.ToArray());
                }

                offset += blockSendSize;
                this.LogMessage(@"DspCommandSynchronizer over BLE: sent the packet no.{0}: {1}", packetIndex++, ArrayStringSerializer<byte>.ToString(dataPackets.ToArray()));
            }
        }

        /// <summary>
        /// Get the BLE commands defined bin azz file
        /// </summary>
        /// <value>The BLE commands.</value>
        public Dictionary<string, short> BleCommands { get; private set; }

        /// <summary>
        /// Update the specified item by value with preset or not
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="notForPreset">if set to <c>true</c> [not for preset].</param>
        /// <exception cref="T:System.ArgumentException"><paramref name="value" /> isn't <see cref="DspCommand" />.</exception>
        [Hidden]
        public override void Update(object value, bool notForPreset)
        {
            // A null value is ignored and is not treated as a wrong type.
            if (value == null)
            {
                return;
            }

            var commandValue = value as DspCommand;
            if (commandValue == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.UpdateOfWrongType, typeof(DspCommand).Name));
            }

            DspCommandSynchronizerExtension.UpdateCommand(commandValue, notForPreset, this.AllAllowedValues, this.BleCommands, this.allItems, this.updatedItems, this.Blackboard);
        }

        private static MemoryBlock FinalizeBuffer(int startAddress, int wordCount, MemorySpace memorySpace, int bufferType, BinaryWriter buffer)
        {
            // The status word is 0xF000 with the buffer type in bits 10-11 and the free word count
            // in the low bits. With a 64-word buffer and 5 command words, size is 64 - 5 - 1 = 58,
            // so the word is 0xF03A for type 0, and the block is placed at the buffer address +
            // 58, which right-aligns the data and the status at the end of the command buffer.
            int current = 0xf000 | (bufferType << 10);

            // Computed before the status word is written, so the result counts the status word as
            // well. It must be at least 0: callers add a command only while content plus status
            // fits in the word count.
            int size = wordCount - (int)(buffer.BaseStream.Length / 2) - 1;
            current |= size;

            buffer.Write((short)current);

            // Rewinds the shared stream so every written word, status included, is read back.
            // Disposing the reader also closes the stream the writer owns.
            buffer.Seek(0, SeekOrigin.Begin);

            using (var r = new BinaryReader(buffer.BaseStream))
            {
                var data = new short[buffer.BaseStream.Length / 2];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = r.ReadInt16();
                }

                return new MemoryBlock16(memorySpace, startAddress + size, data);
            }
        }

        // BlackboardSynchronizer methods

        /// <summary>
        /// Creates the assembled items.
        /// </summary>
        /// <returns>Collection of assembled items</returns>
        [Hidden]
        public override ReadOnlyCollection<DspCommand> CreateAssembledItems()
        {
            return new ReadOnlyCollection<DspCommand>(this.AllItems);
        }

        /// <summary>
        /// Formats as memory blocks.
        /// </summary>
        /// <param name="synchronizationType">Type of the synchronization.</param>
        /// <returns>Format as memory blocks by channel and type</returns>
        [Hidden]
        public override IEnumerable<MemoryBlock> FormatAsMemoryBlocks(SynchronizationType synchronizationType)
        {
            return this.FormatAsMemoryBlocks(this.SelectCommands(synchronizationType));
        }

        /// <summary>
        /// Selects the DSP commands for the specific synchronization method from the firmware blackboard
        /// </summary>
        /// <param name="synchronizationType">Type of the synchronization.</param>
        /// <returns>list of DspCommand</returns>
        internal List<DspCommand> SelectCommands(SynchronizationType synchronizationType)
        {
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($@"{nameof(DspCommandSynchronizer)}.{nameof(SelectCommands)} {this.ToShortString()}: synchronizationType: {synchronizationType}");
            }

            return DspCommandSynchronizerExtension.SelectCommands(synchronizationType, this);
        }


        /// <summary>
        /// Formats the memory blocks.
        /// </summary>
        /// <param name="dspCommands">The DSP commands.</param>
        /// <returns>Format as memory blocks byte channel</returns>
        internal IEnumerable<MemoryBlock> FormatAsMemoryBlocks(List<DspCommand> dspCommands)
        {
            BinaryWriter buffer = null;

            try
            {
                this.GetInfo();

                int maxSize = this.commandBufferSym.WordCount;
                this.LogMessage($@"FormatAsMemoryBlocks: Max size {maxSize}");

                // We need to subtract the max size by 6 if the size in bytes is a multiple of 256
                // because of the limitation of the D9/D10 FW:
                // A memory write not to be larger than 128 bytes total.( 4 bytes for header + 122 + 2 (for checksum). 64 words max)
                // As the maxSize in FW has been calculated based on the old value, we cannot simply read the new value from the symbol table
                // Therefore, we only subtract it by 6 to overcome the limit problem of the memory throughput when the size in bytes is multiple of 256 in D10
                if (this.OverrideSize && ((maxSize * 2) & 0xff) == 0)
                {
                    maxSize -= 6;
                    this.LogMessage($@"FormatAsMemoryBlocks: Max size is now subtracted by 6 and become {maxSize}");
                }

                // Commands are sorted before packing, so the order inside each buffer follows
                // DspCommand's comparison and not the order the items were selected in.
                dspCommands.Sort();

                var isBlocking = dspCommands.Any(c => c.IsBlocking);

                var blocks = new List<MemoryBlock>();
                foreach (var c in dspCommands)
                {
                    int size = 1;
                    if (c.IsCustom)
                    {
                        // Custom commands with no data are dropped and never written.
                        if (c.CustomData.Length == 0)
                        {
                            continue;
                        }

                        size += c.CustomData.Length;
                    }

                    // A single command plus the status word has to fit in the whole buffer.
                    // Otherwise no split could hold it.
                    if (size + 1 > this.commandBufferSym.WordCount)
                    {
                        throw new SynchronizationException(@"Command exceeds command buffer size");
                    }

                    // Starts a new buffer when adding this command and the status word would pass
                    // maxSize. Buffers closed this way get type 1 when blocking, and only the last
                    // one gets type 2.
                    if (buffer != null && ((int)buffer.BaseStream.Length / 2) + size + 1 > maxSize)
                    {
                        int bufferType = isBlocking ? 1 : 0;
                        blocks.Add(FinalizeBuffer(
                            this.commandBufferSym.Address,
                            this.commandBufferSym.WordCount,
                            this.commandBufferSym.MemorySpace,
                            bufferType,
                            buffer));
                        buffer = null;
                    }

                    if (buffer == null)
                    {
                        buffer = new BinaryWriter(new MemoryStream(), new UTF8Encoding(false, true), false);
                    }

                    if (!c.IsCustom)
                    {
                        buffer.Write(c.Id);
                    }
                    else
                    {
                        // Custom header layout: bit 15 set, id in bits 8-14 and data length in the
                        // low byte. For example, id 3 with 4 data words gives 0x8304. A length
                        // above 255 or an id above 127 would overlap other fields.
                        int current = 0x8000;
                        current |= c.Id << 8;
                        current |= c.CustomData.Length;
                        buffer.Write((short)current);

                        foreach (var x in c.CustomData)
                        {
                            buffer.Write(x);
                        }
                    }
                }

                if (buffer != null)
                {
                    int bufferType = isBlocking ? 2 : 0;
                    blocks.Add(FinalizeBuffer(
                        this.commandBufferSym.Address,
                        this.commandBufferSym.WordCount,
                        this.commandBufferSym.MemorySpace,
                        bufferType,
                        buffer));
                }

                return blocks;
            }
            finally
            {
                if (buffer != null)
                {
                     buffer.Dispose();
                }
                
                // Resetting here means that any later formatting of this instance uses the full
                // buffer size unless OverrideSize is set again.
                this.OverrideSize = false;
            }
        }

        [Hidden]
        public IEnumerable<DspCommand> GetCommandsFromMemoryBlock(MemoryBlock block)
        {
            return DecodeCommandsFromMemoryBlock(block, this.AllAllowedValues);
        }

        /// <summary>
        /// Decodes the DSP commands from memory blocks.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="allAllowedValues">All allowed values.</param>
        /// <returns>IEnumerable object contains the commands in DspCommand objects</returns>
        /// <exception cref="ConfigurationException"></exception>
        internal static IEnumerable<DspCommand> DecodeCommandsFromMemoryBlock(MemoryBlock block, Dictionary<short, List<short>> allAllowedValues)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            var ret = new List<DspCommand>();

            var currentIndex = 0;
            while (currentIndex < block.Data.Length)
            {
                var current = (short)block.Data.GetValue(currentIndex);

                // If all the first four bits is '1' (0XF000), meaning it is a status data, we break the loop
                if ((current & 0xf000) == 0xf000)
                {
                    break;
                }

                // Custom value never exists in V3X
                if ((current & 0x8000) == 0 && allAllowedValues != null)
                {
                    // not custom
                    try
                    {
                        // Standard commands take their allowed values from the table. An id
                        // missing from the table becomes a ConfigurationException.
                        ret.Add(new DspCommand(current, false, allAllowedValues[current]));
                    }
                    catch (KeyNotFoundException ex)
                    {
                        throw new ConfigurationException(ex, @"Key: {0} not found in allowed values", current);
                    }
                    
                    ++currentIndex;
                }
                else
                {
                    // Bit 15 is cleared to leave id << 8 | length, which is the reverse of the
                    // custom header packing in FormatAsMemoryBlocks.
                    var currentWithoutFlags = (short)(current ^ 0x8000); // Remove the custom flag
                    var id = (short)(currentWithoutFlags >> 8);
                    var size = currentWithoutFlags & 0xff;

                    if (size <= 0 && currentIndex + size >= block.Data.Length)
                    {
                        throw new SynchronizationException(@"Missing custom data.");
                    }

                    ++currentIndex;
                    var data = new short[size];
                    for (var i = 0; i < size; i++)
                    {
                        data[i] = (short)block.Data.GetValue(currentIndex + i);
                    }

                    currentIndex += size;
                    ret.Add(new DspCommand(id, false, data));
                }
            }

            return ret;
        }

        /// <summary>
        /// Unpacks block of data into the assembled item.
        /// </summary>
        /// <param name="block">Memory block containing assembled items.</param>
        [Hidden]
        public override void UnpackFromMemoryBlock(MemoryBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            var commands = this.GetCommandsFromMemoryBlock(block);
            this.DisassembleAndDecode(new ReadOnlyCollection<DspCommand>(commands.ToList()));
        }
        
        /// <summary>
        /// Unpacks block of data into the assembled item.
        /// </summary>
        /// <param name="blocks">Memory blocks containing assembled items.</param>
        [Hidden]
        public override void UnpackFromMemoryBlocks(IEnumerable<MemoryBlock> blocks)
        {
            if (blocks == null)
            {
                throw new ArgumentNullException(nameof(blocks));
            }

            // Global data is merged first, so commands decoded from the blocks are added on top of
            // it. parsedCommands is cleared at the end, so each call starts fresh apart from what
            // AddExtraParsedStandardCommands added before it.
            foreach(var c in this.Blackboard.BlackboardsController.GlobalData)
            {
                DspCommandSynchronizerExtension.AddParsedCommand(c, this.AllAllowedValues, this.parsedCommands);
            }

            foreach(var b in blocks)
            {
                foreach (var c in DecodeCommandsFromMemoryBlock(b, this.AllAllowedValues))
                {
                    DspCommandSynchronizerExtension.AddParsedCommand(c, this.AllAllowedValues, this.parsedCommands);
                }
            }

            this.DisassembleAndDecode(this.parsedCommands.Values.ToList().AsReadOnly());
            this.parsedCommands.Clear();
        }

        /// <summary>
        /// Gets or sets all allowed values.
        /// </summary>
        /// <value>All allowed values.</value>
        internal Dictionary<short, List<short>> AllAllowedValues { get; set; }

        /// <summary>
        /// Removes all non-volatile updated values from selected environment after a message is sent during validation
        /// </summary>
        /// <param name="featuresForEnvironment">Number of commands</param>
        /// <param name="synchronizationType">Type of the synchronization.</param>
        [Hidden]
        public void RemoveUpdatedValues(IEnumerable<short> featuresForEnvironment, SynchronizationType synchronizationType)
        {
            if (featuresForEnvironment == null)
            {
                throw new ArgumentNullException(nameof(featuresForEnvironment));
            }

            var cmds = this.SelectCommands(synchronizationType);

            foreach (var id in featuresForEnvironment.Select(id => new { id, cmd = cmds.FirstOrDefault(c => c.Id == id && !c.IsCustom) })
                                               .Where(a => a.cmd != null)
                                               .Select(a => a.cmd.Id.ToString(CultureInfo.InvariantCulture)))
            {
                this.updatedItems.Remove(id);
                this.allItems.Remove(id);
            }
        }

        /// <summary>
        /// Adds the extra subscribed standard commands for the specified command IDs.
        /// This usually happens when a command X gets set on the device (it's in updatedItems), and when comparing it with the data on the device, some additional DSP
        /// commands were written to the device, thus the DSP commands that were actually written need to be added back to the BB DSPCommandSynchronizer instance.
        /// In order to have the X command be always compared against the real values on the device, we need to add all the new commands to the parsedCommands list, which 
        /// were actually written to the device earlier.
        /// </summary>
        /// <param name="commandIds">The command identifier.</param>
        /// <exception cref="System.ArgumentNullException">commandIds</exception>
        [Hidden]
        public void AddExtraParsedStandardCommands(List<short> commandIds)
        {
            if (commandIds == null)
            {
                throw new ArgumentNullException(nameof(commandIds));
            }

            foreach (var commmandId in commandIds)
            {
                DspCommandSynchronizerExtension.AddParsedCommand(
                    new DspCommand(commmandId, false, this.AllAllowedValues[commmandId]),
                    this.AllAllowedValues,
                    this.parsedCommands);
            }
        }

        private static void SendWriteSentInProgramSyncSignal(I2CCommunicationDevice device, Side side)
        {
            using (var batch = new I2CCommunicationDeviceBatch(device, side))
            {
                // The device has to echo the command byte followed by 0x02. Anything else counts
                // as a failed acknowledgement.
                var txBuf = new byte[] { 0x30, 0x01 };
                var recBuf = new byte[2];
                batch.Send((byte)0x25, txBuf);
                batch.ReceiveWithRetry((byte)0x25, recBuf, 1000);
                batch.Execute();

                if (!AckCheck(recBuf, txBuf[0]))
                {
                    throw new CommunicationException(side, "Ack check is failed for the command {0}, {1}", txBuf[0], txBuf[1]);
                }
            }
        }

        private static bool AckCheck(IReadOnlyList<byte> buffer, byte command)
        {
            return buffer != null && buffer.Count >= 2 && buffer[0] == command && buffer[1] == 0x02;
        }

        internal string ToShortString()
        {
            return "[" + (this.Name ?? string.Empty) + "]";
        }
    }
}
