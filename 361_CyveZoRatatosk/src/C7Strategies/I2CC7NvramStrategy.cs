// ReSharper disable CheckNamespace
// ReSharper disable MergeSequentialChecksWhenPossible

namespace CyveZo.Ratatosk.C7Strategies
{
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;

using global::CyveZo.Ratatosk.Communication;

/// <summary>
/// Reads and writes the C7 platform's flash over I2C, choosing one of three paths on each call.
/// When fast mode is supported and the device transfer limits allow it, Read and both write entry
/// points pass the whole request to I2CC7CommandBasedStrategy. Otherwise, with SuperDebug set, the
/// code drives the SPI master registers directly through the peripheral strategy, erasing and
/// rewriting 4 KiB sectors in 256-byte pages. In the remaining case it calls flash functions over
/// ISI and stages each sector in the C7 buffer, read and written through the DRAM strategy,
/// fetching the flash layout first when FlashInfo is null.
/// </summary>
[ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(C7Platform), Protocols.Isi, SpaceName = "Nvram")]
public class I2CC7NvramStrategy : PagedMemorySpace8Strategy
{
    #region Constants
    /// <summary>
    /// Peripheral-space register addresses of the SPI master, read and written through
    /// _cc7PerStrategy by the SuperDebug path and by WaiForFlashReady.
    /// </summary>
    internal const short SPI_MASTER_CFG = 0x1100;
    internal const short SPI_MASTER_DATA_MODE = 0x1101;
    internal const short SPI_MASTER_DATA16B = 0x1102;
    internal const short SPI_MASTER_DATA8B = 0x1103;
    internal const short SPI_MASTER_DATA_RD_IDX = 0x1104;
    internal const short SPI_MASTER_DATA_WR_IDX = 0x1105;
    internal const short SPI_MASTER_MISC_STATUS = 0x1106;
    internal const short SPI_MASTER_SPI_CTRL = 0x1107;
    internal const short SPI_MASTER_SPI_FREQ_PRESCALE = 0x1108;

    // SPI_MASTER_DATA_MODE
    internal static short SelectFlashAddrMode = 0;

    // SPI_MASTER_MISC_STATUS
    internal const short SPI_READY = 0x1;

    // SPI_MASTER_SPI_FREQ_PRESCALE
    internal static short SpiFrequency = 0;

    // Constant
    internal static int SpiPageSize = 512;
    internal static int FlashSize = 16777216;
    internal static int FlashPageSize = 0x1000;
    internal static int FlashWaitConstant = 100;
    #endregion

    private const int WordSizeInBytes = 1;
    /// <summary>
    /// Moves sector contents to and from the C7 buffer at FlashInfo.C7BufferAddress, and reads the
    /// flash layout structure in ReadFlashInfo.
    /// </summary>
    private readonly I2CC7DramStrategy _cc7DramStrategy;
    /// <summary>
    /// Gives access to the SPI master registers; built in the constructor with the same device and
    /// platform as this strategy.
    /// </summary>
    private readonly I2CC7PeripheralStrategy _cc7PerStrategy;
    

    private I2CCommunicationDevice Device { get; }

    private C7Platform Platform { get; }

    /// <summary>
    /// Needs platform fast-mode support and room for more than 7 bytes per I2C send; when true,
    /// Write and WriteFullPage skip all the sector handling below.
    /// </summary>
    public override bool CanFastWrite =>
        Platform.IsI2CFastModeSupported && Device.MaxSendBytes > 7;

    /// <summary>
    /// Needs platform fast-mode support and room for more than 3 bytes per I2C receive; when true,
    /// Read goes straight to the command-based reader.
    /// </summary>
    public override bool CanFastRead =>
        Platform.IsI2CFastModeSupported && Device.MaxReceiveBytes > 3;

    #region Functions

    /// <summary>
    /// When this is null, ReadFlash and WriteFlash call UpdateFlashInfoForPlatform before they use
    /// any sector size, buffer address or function number from it.
    /// </summary>
    public IFlashInfoC7 FlashInfo => Platform?.FlashInfo;
    /// <summary>
    /// Sent after byte 58 as the first command of every flash call batch, ahead of the specific
    /// function number that follows byte 60.
    /// </summary>
    private const int FlashFunction = 10;

    /// <summary>
    /// Loads a flash address into the SPI master. It resets the write index, sets bit 0 of the data
    /// mode while writing the upper bits to DATA16B and the low byte to DATA8B, then restores the
    /// mode. For 0x012345, DATA16B gets 0x0123 and DATA8B gets 0x45. Bits above 23 are lost in the
    /// short cast.
    /// </summary>
    private void SetupAddressAndLength(Side side, int flashAddress)
    {
        this._cc7PerStrategy.Write(side, SPI_MASTER_SPI_FREQ_PRESCALE, SpiFrequency);
        this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_WR_IDX, 0);
        this._cc7PerStrategy.Write(
            side, SPI_MASTER_DATA_MODE, (short)(SelectFlashAddrMode | 1));
        this._cc7PerStrategy.Write(side, SPI_MASTER_DATA16B, (short)(flashAddress >> 8));
        this._cc7PerStrategy.Write(side, SPI_MASTER_DATA8B, (short)(flashAddress & 0xff));
        this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_MODE, SelectFlashAddrMode);
    }

    /// <summary>
    /// noShort counts 16-bit words, and the read index is set to twice that in bytes, so 128 words
    /// gives 256. The control write starts the transfer, so callers must then wait with
    /// WaitForSpiDone.
    /// </summary>
    private void SetupAddressAndLengthForRead(Side side, int flashAddress, int noShort)
    {
        this.SetupAddressAndLength(side, flashAddress);
        this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_RD_IDX, (short)(2 * noShort));
        this._cc7PerStrategy.Write(side, SPI_MASTER_SPI_CTRL, 0x203); // Receive
    }

    /// <summary>
    /// Polls the status register until bit SPI_READY is set and throws CommunicationException once
    /// more than a second has passed. The time check follows each read, so at least one read always
    /// happens.
    /// </summary>
    private void WaitForSpiDone(Side side)
    {
        var sw = new Stopwatch();
        sw.Start();
        short stat;
        do
        {
            stat = this._cc7PerStrategy.Read(side, SPI_MASTER_MISC_STATUS);
            if (sw.ElapsedMilliseconds > 1000)
            {
                throw new CommunicationException(
                    $"SPI MASTER (0x{SPI_MASTER_MISC_STATUS:x04})  Never returns ready");
            }
        }
        while ((stat & SPI_READY) == 0);
    }

    /// <summary>
    /// Each pass waits for the SPI master, requests two status bytes with no address, waits again
    /// and reads DATA16B. The loop repeats while bit 0 of that word is set.
    /// </summary>
    private void WaiForFlashReady(Side side)
    {
        short data;
        do
        {
            this.WaitForSpiDone(side);
            this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_WR_IDX, 0);
            this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_MODE, SelectFlashAddrMode);
            this._cc7PerStrategy.Write(side, SPI_MASTER_SPI_FREQ_PRESCALE, SpiFrequency);
            this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_RD_IDX, 2); // read 2 byte, no address
            this._cc7PerStrategy.Write(side, SPI_MASTER_SPI_CTRL, 0x205); // read status register.
            this.WaitForSpiDone(side);
            this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_WR_IDX, 0);
            data = this._cc7PerStrategy.Read(side, SPI_MASTER_DATA16B);
        }
        while ((data & 0x1) != 0);
    }

    /// <summary>
    /// Sector erase for the SuperDebug path. The write enable must complete in WaitForSpiDone
    /// before the address is loaded and the erase is started. The method returns only after
    /// WaiForFlashReady sees bit 0 of the status word clear.
    /// </summary>
    private void EraseSector(Side side, int address)
    {
        this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_RD_IDX, 0);
        this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_WR_IDX, 0);
        this._cc7PerStrategy.Write(
            side, SPI_MASTER_SPI_CTRL, 0x306); // write enable again.
        this.WaitForSpiDone(side);
        this.SetupAddressAndLength(side, address);
        this._cc7PerStrategy.Write(
            side, SPI_MASTER_SPI_CTRL, 0x320); // Starts flash erase.
        this.WaiForFlashReady(side);
    }

    /// <summary>
    /// Programs one 256-byte page. After the write enable it loads the address and pushes exactly
    /// 128 words into DATA16B, so data must hold at least 128 entries or the indexer throws.
    /// </summary>
    private void WritePage(Side side, int address, IReadOnlyList<short> data)
    {
        this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_WR_IDX, 0);
        this._cc7PerStrategy.Write(
            side,
            SPI_MASTER_SPI_CTRL,
            0x306); // Write enable.
        this.WaitForSpiDone(side);
        this.SetupAddressAndLength(side, address);
        for (var j = 0; j < 128; j++)
        {
            this._cc7PerStrategy.Write(side, SPI_MASTER_DATA16B, data[j]);
        }

        this._cc7PerStrategy.Write(
            side, SPI_MASTER_SPI_CTRL, 0x302); // start flash write.
          
        this.WaiForFlashReady(side);
    }

    /// <summary>
    /// Reads count bytes in chunks of up to 128 words, advancing the flash address by two bytes per
    /// word and filling pagebuffer from noRead. For count 600 that is 300 words, read as 128, 128
    /// and 44. The count is even here because Read rejects odd counts.
    /// </summary>
    private void SuperDebugRead(Side side, int address, byte[] data, int count)
    {
        var noRead = 0;
        var noRemain = count >> 1;
        var pagebuffer = new short[noRemain];
        while (noRemain > 0)
        {
            var no = Math.Min(noRemain, 128);
            this.SetupAddressAndLengthForRead(side, address, no);
            this.WaitForSpiDone(side);
            this._cc7PerStrategy.Write(side, SPI_MASTER_DATA_WR_IDX, 0);
            address += no * 2;
            this._cc7PerStrategy.Read(side, SPI_MASTER_DATA16B, pagebuffer, noRead, no);
            noRead += no;
            noRemain -= no;
        }

        Buffer.BlockCopy(pagebuffer, 0, data, 0, count);
    }

    /// <summary>
    /// Read-modify-write over 4 KiB sectors. For each sector touched, it reads the bytes before and
    /// after the target range from flash, copies in the new bytes, erases the sector and rewrites
    /// it as 16 pages. For address 0x1F00 and count 0x200, the first pass reads 0xF00 head bytes of
    /// sector 0x1000 and moves 0x100. The second pass reads the tail 0x2100–0x2FFF of sector 0x2000
    /// and moves the remaining 0x100.
    /// </summary>
    private void SuperDebugWrite(Side side, int address, IReadOnlyList<byte> data, int count)
    {
        var buffer = new byte[0x1000];
        var start = 0;

        do
        {
            var sectorbase = address & ~0xfff;
            var startOfset = address - sectorbase;
            var uLength = address + count;
            if (uLength > sectorbase + 0x1000)
            {
                uLength = sectorbase + 0x1000;
            }

            var endoffset = 0x1000 + sectorbase - uLength;

            if (startOfset > 0)
            {
                // Head bytes come from flash through the public Read, which may itself take the
                // fast path, so the erase below does not lose them.
                this.Read(side, sectorbase, buffer, 0, startOfset);
            }

            if (endoffset != 0)
            {
                // Tail bytes after the written range are copied to the same offset in the buffer,
                // so the buffer holds a full sector image.
                this.Read(side, (sectorbase + 0x1000) - endoffset, buffer, 0x1000 - endoffset, endoffset);
            }

            var noToMove = uLength - address;
            if (noToMove > count)
            {
                noToMove = count;
            }

            for (var n = 0; n < noToMove; n++)
            {
                buffer[n + address - sectorbase] = data[start];
                start++;
            }

            count -= noToMove;
            address += noToMove;
            // The erase comes only after the whole buffer is built, since the head and tail were
            // read from this same sector.
            this.EraseSector(side, sectorbase);

            for (var i = 0; i < 16; i++)
            {
                var pagebuffer = new short[128];
                // Page i takes buffer bytes i*256 through i*256+255 as 128 words; all 16 pages
                // together cover the 0x1000-byte sector.
                Buffer.BlockCopy(buffer, i * 256, pagebuffer, 0, 256);
                this.WritePage(side, sectorbase + (i * 256), pagebuffer);
            }
        }
        while (count > 0);
    }

    /// <summary>
    /// Both arguments must be the I2C and C7 types. The as-cast yields null otherwise, and the
    /// constructor throws ArgumentNullException in either case. SuperDebug is fixed from the
    /// platform here, and the DRAM and peripheral helpers share this device and platform.
    /// </summary>
    public I2CC7NvramStrategy(CommunicationDevice device, Platform platform)
    {
        this.Device = device as I2CCommunicationDevice ?? throw new ArgumentNullException("device", "was null or of wrong type");
        this.Platform = platform as C7Platform ?? throw new ArgumentNullException("platform", "was null or of wrong type");
        this.SuperDebug = this.Platform.ShouldUseDebug;
        this._cc7DramStrategy = new I2CC7DramStrategy(this.Device, platform);
        this._cc7PerStrategy = new I2CC7PeripheralStrategy(this.Device, platform);
    }

    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public override void Read(Side side, int address, byte[] array, int offset, int count)
    {
        if ((address % 2) != 0)
        {
            throw new ArgumentException("Address must be even");
        }

        if ((offset % 2) != 0 || offset < 0)
        {
            throw new ArgumentException("Offset must be even and not negative");
        }

        if ((count % 2) != 0 || count <= 0)
        {
            throw new ArgumentException("Count must be even positive");
        }

        if (offset + count > array.Length)
        {
            throw new ArgumentException("Array too small");
        }

        // The command-based reader takes a whole array, so the result goes into a count-sized
        // buffer and is then copied to offset.
        if (this.CanFastRead)
        {
            var data = new byte[count];
            I2CC7CommandBasedStrategy.ReadFlash(this.Device, side, this.Platform.HostI2CMaxMessageSize, address, data);
            Buffer.BlockCopy(data, 0, array, offset, count);
            return;
        }

        this.ReadFlash(side, address, array, offset, count);
    }

    /// <summary>
    /// Non-fast read. SuperDebug reads over the SPI master. Otherwise the range is read through the
    /// C7 buffer in chunks of at most 0x1000 bytes, with a progress event before each chunk and a
    /// final 100. For 0x2800 bytes the chunks are 0x1000, 0x1000 and 0x800, with progress 0, 40 and
    /// 80.
    /// </summary>
    private void ReadFlash(Side side, int address, byte[] array, int offset, int count)
    {
        var data = new byte[count];
        if (this.SuperDebug)
        {
            this.SuperDebugRead(side, address, data, count);
            Buffer.BlockCopy(data, 0, array, offset, count);
            return;
        }

        if (this.FlashInfo == null)
        {
            this.UpdateFlashInfoForPlatform(side);
        }

        // 4K max in one flash sector
        var n = 0;
        while (n < count)
        {
            this.Device.OnCommunicationDeviceEvent(
                new CommunicationDeviceProgressEvent((n * 100) / count, "Reading flash", side));
            var length = Math.Min(0x1000, count - n);
            var sectorData = this.ReadSector(side, address, length);
            Buffer.BlockCopy(sectorData, 0, array, offset, length);

            n += length;
            address += length;
            offset += length;
        }

        this.Device.OnCommunicationDeviceEvent(
            new CommunicationDeviceProgressEvent(100, "Reading flash", side));
    }

    /// <summary>
    /// Runs the platform's ReadFlash function into the buffer at FlashInfo.C7BufferAddress, then
    /// reads count bytes back through the DRAM strategy. The load must complete first, or the
    /// buffer holds whatever was there before.
    /// </summary>
    private byte[] ReadSector(Side side, int address, int count)
    {
        var data = new byte[count];
        this.LoadSectorIntoMemory(side, address, count);
        this._cc7DramStrategy.Read(side, this.FlashInfo.C7BufferAddress, data, 0, count);
        return data;
    }

    /// <summary>
    /// Calls FlashInfo.ReadFlash with the address, its 16-bit halves swapped, followed by the count
    /// in words as a ushort. It then receives count/128 + 2 bytes and keeps polling two bytes while
    /// the last one is 0xFF. For count 0x1000, halfCount is 0x800 and the first response is 34
    /// bytes. Counts above SectorSize throw, and zero does nothing.
    /// </summary>
    private void LoadSectorIntoMemory(Side side, int address, int count)
    {
        if (count > this.FlashInfo.SectorSize)
        {
            throw new ArgumentOutOfRangeException("count");
        }

        if (count > 0)
        {
            var halfCount = count / 2;
            this.ExecuteFunction(
                side, this.FlashInfo.ReadFlash, BitConverter.GetBytes(address.SwapUpperAndLower16Bits()).Concat(BitConverter.GetBytes((ushort)halfCount)).ToArray());

            var response = new byte[(count / 128) + 2];
            var sw = Stopwatch.StartNew();
            using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
            {
                batch.Receive(0x28, response);
                batch.Execute();
            }

            // A last byte of 0xFF means not finished. The one-second limit is checked only after
            // each extra two-byte poll.
            while (response[response.Length - 1] == 0xFF)
            {
                response = new byte[2];
                using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
                {
                    batch.Receive(0x28, response);
                    batch.Execute();
                }

                if (sw.Elapsed.TotalMilliseconds > 1000)
                {
                    throw new CommunicationException("Read flash Never finish");
                }
            }
        }
    }

    /// <summary>
    /// Sends FlashFunction after byte 58, then the function number and arguments after byte 60, in
    /// a single batch. It receives nothing, so callers wait for completion separately.
    /// </summary>
    private void ExecuteFunction(Side side, int function, params byte[] arguments)
    {
        using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
        {
            CreateSendCmd(batch, 58, FlashFunction);
            CreateSendCmd(batch, 60, function, arguments);

            batch.Execute();
        }
    }

    /// <summary>
    /// Frames a command as the code byte, the function's low byte, its high byte, then the
    /// arguments, and sends it to 0x28. Function 0x80 with code 60 becomes 60, 0x80, 0x00.
    /// </summary>
    private static void CreateSendCmd(I2CCommunicationDeviceBatch batch, byte isi, int function, params byte[] arguments)
    {
        var sendBytes = new byte[] { isi, (byte)function, (byte)(function >> 8) }.Concat(arguments).ToArray();
        batch.Send(0x28, sendBytes);
    }

    /// <summary>
    /// Repeats the FlashInfo.GetFlashStatus call and receives four bytes, succeeding when byte 2 is
    /// not 0xFF. Each failed poll sleeps for pollTime. If SpinUntil reaches the timeout, the method
    /// throws CommunicationException.
    /// </summary>
    private void WaitForCommandDone(Side side, TimeSpan timeout, TimeSpan pollTime)
    {
        var sendData = new byte[4];
        if (!SpinWait.SpinUntil(
            () =>
            {
                using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
                {
                    CreateSendCmd(batch, 58, FlashFunction);
                    CreateSendCmd(batch, 60, this.FlashInfo.GetFlashStatus, sendData);

                    batch.Receive(0x28, sendData);
                    batch.Execute();
                }

                if (sendData[2] != 0xff)
                {
                    return true;
                }

                Task.Delay(pollTime).Wait();

                return false;
            },
            timeout))
        {
            throw new CommunicationException("Flash timeout");
        }
    }

    /// <summary>
    /// Calls FlashInfo.EraseFlash with the swapped address and four zero bytes, then waits on the
    /// SPI master status until bit 0 clears.
    /// </summary>
    private void EraseFlashSector(Side side, int address)
    {
        var argument = new byte[] { 0, 0, 0, 0 };
        this.ExecuteFunction(
            side, this.FlashInfo.EraseFlash, BitConverter.GetBytes(address.SwapUpperAndLower16Bits()).Concat(argument).ToArray());
        this.WaiForFlashReady(side);
    }

    /// <summary>
    /// Commits a sector from the C7 buffer one page at a time, sending page index j as the function
    /// number along with the swapped page address. The alignment mask test only holds when
    /// SectorSize is a power of two; with 0x1000, address 0x1234 leaves 0x234 and throws. A page
    /// that took over a second throws, checked after its wait.
    /// </summary>
    private void WriteFlashPage(Side side, int address)
    {
        // 4K flash sector at a time.
        if ((address & (this.FlashInfo.SectorSize - 1)) != 0)
        {
            throw new ArgumentException("Address must start on a sector boundary");
        }

        for (var j = 0; j < this.FlashInfo.NumberOfPagesPerSector; j++)
        {
            var sw = new Stopwatch();
            sw.Start();
            var buffer = new byte[20];

            using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
            {
                CreateSendCmd(batch, 58, FlashFunction);
                CreateSendCmd(batch, 60, j, BitConverter.GetBytes(address.SwapUpperAndLower16Bits()));

                batch.Receive(0x28, buffer);
                batch.Execute();
            }

            this.WaiForFlashReady(side); // wait for completion (internal memory to flash)
              
            if (sw.ElapsedMilliseconds > 1000)
            {
                throw new Exception("Flash never ready");
            }

            address += this.FlashInfo.PageSize;
        }
    }

    /// <summary>
    /// Calls function 0x80 for a pointer and builds it from two little-endian 16-bit halves, high
    /// half first, so received bytes 0x34, 0x12, 0x78, 0x56 give 0x12345678. It then reads 40 bytes
    /// of DRAM there and parses them as 20 shorts.
    /// </summary>
    private IFlashInfoC7 ReadFlashInfo(Side side)
    {
        var argument = new byte[] { 0, 0, 0, 0 };
        var data = new short[20];
        var newData = new byte[40];
        int pFlashInfo;
        using (var batch = new I2CCommunicationDeviceBatch(this.Device, side))
        {
            // get the pointer to the ICflash_Info structure
            CreateSendCmd(batch, 58, FlashFunction);
            CreateSendCmd(batch, 60, 0x80);

            batch.Receive(0x28, argument);
            batch.Execute();
        }

        pFlashInfo = (argument[1] << 24) + (argument[0] << 16) + (argument[3] << 8) + argument[2];

        this._cc7DramStrategy.Read(side, pFlashInfo, newData, 0, newData.Length);
        Buffer.BlockCopy(newData, 0, data, 0, newData.Length);
        return FlashInfoC7.ParseFlashInfo(data);
    }

    /// <summary>
    /// Passes the layout read from the device to Platform.UpdateFlashInfo. ReadFlash and WriteFlash
    /// call this when FlashInfo is null.
    /// </summary>
    public void UpdateFlashInfoForPlatform(Side side)
    {
        this.Platform?.UpdateFlashInfo(this.ReadFlashInfo(side));
    }
    #endregion

    #region MemorySpaceStrategy
    #region PagedMemorySpace8Strategy
    #region PageWriteStrategy

    /// <summary>
    /// Beyond a non-null, even-length array at an even address, nothing is checked here. On the ISI
    /// path, isAlone=true skips loading the old sector, so other bytes of a partly written sector
    /// are not kept. The SuperDebug path still does its own read-modify-write.
    /// </summary>
    public override void WriteFullPage(Side side, int address, byte[] data)
    {
        // take care of errors

        if ((address % 2) != 0)
        {
            throw new ArgumentException("Address must be even");
        }
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        if (data.Length % 2 != 0)
        {
            throw new ArgumentException("Count must be even");
        }

        if (this.CanFastWrite)
        {
            I2CC7CommandBasedStrategy.WriteFlash(
                this.Device, side, this.Platform.HostI2CMaxMessageSize, address, data);
            return;
        }

        // Destroy adjacent flash data.
        this.WriteFlash(side, address, data, true);
    }

    /// <summary>
    /// Checks the same address, offset and count rules as Read and copies the range so later paths
    /// start at index 0. It then uses the fast command path, or WriteFlash with isAlone=false so
    /// partly written sectors are reloaded first.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public override void Write(Side side, int address, byte[] array, int offset, int count)
    {
        if ((address % 2) != 0)
        {
            throw new ArgumentException("Address must be even");
        }

        if ((offset % 2) != 0 || offset < 0)
        {
            throw new ArgumentException("Offset must be even and not negative");
        }

        if ((count % 2) != 0 || count <= 0)
        {
            throw new ArgumentException("Count must be even positive");
        }

        if (offset + count > array.Length)
        {
            throw new ArgumentException("Array too small");
        }

        var buffer = new byte[count];
        Buffer.BlockCopy(array, offset, buffer, 0, count);

        if (this.CanFastWrite)
        {
            I2CC7CommandBasedStrategy.WriteFlash(
                this.Device, side, this.Platform.HostI2CMaxMessageSize, address, buffer);
            return;
        }

        // Preserve adjacent flash data.
        this.WriteFlash(side, address, buffer, false);
    }

    /// <summary>
    /// Splits the write at sector boundaries. For each piece it loads the old sector when the piece
    /// is partial and isAlone is false, erases, overlays the new bytes at the in-sector offset,
    /// waits for command status, then commits all pages. With SectorSize 0x1000, address 0x1F00 and
    /// 0x300 bytes give 0x100 bytes at offset 0xF00 of sector 0x1000, then 0x200 bytes at offset 0
    /// of sector 0x2000.
    /// </summary>
    private void WriteFlash(Side side, int address, byte[] data, bool isAlone)
    {
        if (this.SuperDebug)
        {
            this.SuperDebugWrite(side, address, data, data.Length);
            return;
        }

        if (this.FlashInfo == null)
        {
            this.UpdateFlashInfoForPlatform(side);
        }

        var length = data.Length;
        var start = 0;
        while (length - start != 0)
        {
            var offset = address & (this.FlashInfo.SectorSize - 1);
            var spaceleft = this.FlashInfo.SectorSize - offset;
            var addressAligned = address & ~(this.FlashInfo.SectorSize - 1);

            var toBeWritten = Math.Min(spaceleft, length - start);

            if (!isAlone && (toBeWritten < this.FlashInfo.SectorSize))
            {
                // The load must come before EraseFlashSector, since the erase destroys the old
                // contents that the buffer is meant to keep.
                this.LoadSectorIntoMemory(side, addressAligned, this.FlashInfo.SectorSize);
            }

            this.EraseFlashSector(side, addressAligned);
            this._cc7DramStrategy.Write(
                side, this.FlashInfo.C7BufferAddress + (address & (this.FlashInfo.SectorSize - 1)), data, start, toBeWritten);
            // The status poll runs after the buffer write and before the page commits. It throws
            // after 500 ms and polls every 2 ms.
            this.WaitForCommandDone(side, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(2));
            this.WriteFlashPage(side, addressAligned);

            start += toBeWritten;
            address += toBeWritten;
        }
    }
    #endregion PageWriteStrategy
    #endregion PagedMemorySpace8Strategy
    #endregion MemorySpaceStrategy
}
}
