/*
 * Reads and writes a device's Nvram over I2C by one of three paths, all sent as short batches to
 * one I2C address. Full-page writes at page-aligned addresses use a table of ISI entries read from
 * the device's OS. Other accesses use OS host commands that stage data in an Xyram work buffer
 * when the DSP runs, or drive SPI and flash controller registers directly when it is stopped. The
 * ISI table, its loaded flag, the last seen boot time and the cached OS buffer constants are
 * guarded by one lock. They are reloaded when the boot-state time changes or a reboot event
 * arrives. Most messages are three bytes: a selector byte followed by a little-endian 16-bit
 * argument.
 */
namespace CyveZo.Ratatosk.Communication
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Security.Permissions;
  using System.Threading;

  using CyveZo.Ratatosk.Communication;

  /// <summary>
  /// The three attributes register this same strategy for the Nvram space over I2C on three
  /// minor-version and tape-out-version pairs (5 with 1, 5 with 2, and 1 with 3).
  /// </summary>
  [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.I2C, SpaceName = "Nvram", MinorVersionMatch = 5, TapeOutVersion = 1)]
  [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.I2C, SpaceName = "Nvram", MinorVersionMatch = 5, TapeOutVersion = 2)]
  [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.I2C, SpaceName = "Nvram", MinorVersionMatch = 1, TapeOutVersion = 3)]
  public class I2CCoyote4NvramStrategy4103 : PagedMemorySpace8Strategy
  {
    /// <summary>
    /// Values the OS returns for its get-buffer-address command, stamped with the boot time they
    /// were read at; UseOsForNvAccess builds a new instance when the device's boot time no longer
    /// matches.
    /// </summary>
    private class NvRamAccessConstants
    {
      public int Maximum { get; set; }
      /// <summary>
      /// NvAddr and NumberOfWords are sent as arguments of selector-3 messages in PutBytes and
      /// GetBytes, each followed by the address or the word count they set up.
      /// </summary>
      public int NvAddr { get; set; }
      public int NumberOfWords { get; set; }
      /// <summary>
      /// Xyram address through which the OS path stages data in both directions.
      /// </summary>
      public int OsWorkBuffer { get; set; }
      /// <summary>
      /// Fixed chunk size in bytes for each OS-path read or write round; larger requests are split
      /// into 1024-byte pieces.
      /// </summary>
      public int OsWorkBufferSize { get { return 1024; } }
      public DateTime DateTime { get; set; }
    }

    /// <summary>
    /// Positions in IsiTable as parsed from the device: WriteUsingIsiTable uses positions 0 to 6
    /// and CheckHash uses 7 and 8.
    /// </summary>
    private const int InitPagedFlashWriteIndex = 0;
    private const int WriteBuffer1Index = 1;
    private const int WriteBuffer2Index = 2;
    private const int CommitIndex = 3;
    private const int Buffer1Index = 4;
    private const int Buffer2Index = 5;
    private const int ResultWordIndex = 6;
    private const int HashCheckIndex = 7;
    private const int HashCheckResultIndex = 8;

    /// <summary>
    /// ISI number that ReadIsiTable sends so the OS answers with a 2-byte index locating its table.
    /// </summary>
    private const int GetIsiInfoIsi = 80;
    private const int OsReadyIsi = 74;

    /// <summary>
    /// I2C address that every batch in this class sends to or receives from.
    /// </summary>
    private const byte OsI2CAddress = 40;

    /// <summary>
    /// hasReadIsi means a load attempt has been made since the last reset, even if it failed or was
    /// skipped; lastRead is the boot-state time seen when that was last checked.
    /// </summary>
    private bool hasReadIsi;
    private DateTime lastRead;

    /// <summary>
    /// Loads the ISI table at most once per reset, under myLock. The flag is set before the
    /// attempt, so a skipped or failed load is not retried until ShouldUseIsi sees a new boot time
    /// or ClearIsi runs. Returns whether the table holds any entries.
    /// </summary>
    internal bool HasReadIsi(Side side)
    {
      lock (this.myLock)
      {
        if (this.hasReadIsi == false)
        {
          this.hasReadIsi = true;
          this.IsiTable.Clear();      // Ensure that reads are not possible unless the information is correct
          try
          {
            // The table is read only when TestRegister has a bit set within mask 36; otherwise it
            // stays empty and the ISI path is not taken.
            if ((this.peripheralStrategy.Read(side, CommonCoyote4Constants.TestRegister) & 36) != 0)
            {
              this.ReadIsiTable(side);
            }
          }
          catch
          {
            // Any failure partway through parsing drops the entries already appended, so a
            // half-read table is never used.
            this.IsiTable.Clear();
          }
        }
      }

      return this.IsiTable.Count > 0;
    }

    /// <summary>
    /// Picks the ISI path only for a page-aligned address, a count of at least one page, and a DSP
    /// that is not stopped. With a page size of 512, address 1024 and count 512 qualify; address
    /// 1026 or count 510 do not. Before asking HasReadIsi, it compares the boot time with lastRead
    /// so a reboot forces the table to be loaded again.
    /// </summary>
    private bool ShouldUseIsi(Side side, int address, CommunicationDeviceId deviceId, int count)
    {
      if (address % CommonCoyote4Constants.FlashPageSize != 0 || count < CommonCoyote4Constants.FlashPageSize)
      {
        return false;
      }

      var bootState = BootStateInformation.GetBootState(deviceId, side);
      if (bootState == BootType.DspStopped)
      {
        return false;
      }

      lock (this.myLock)
      {
        var rebootTime = BootStateInformation.GetBootStateTime(deviceId, side);
        // A changed boot time means the table may describe an older OS image, so the loaded flag
        // is reset and the new time recorded.
        if (rebootTime != this.lastRead)
        {
          this.hasReadIsi = false;
          this.lastRead = rebootTime;
        }
      }

      return this.HasReadIsi(side);
    }

    /// <summary>
    /// Waits for the OS, sends GetIsiInfoIsi and reads a 2-byte index, which IsiEntry turns into a
    /// memory space and address. Two values there are a header whose parsed version gives the table
    /// size: 2 × version values follow at address + 2. The parsed entries are appended, so callers
    /// clear the table first.
    /// </summary>
    private void ReadIsiTable(Side side)
    {
      this.WaitForReady(side);
      this.WriteIsiIndirect(side, GetIsiInfoIsi);
      ushort isiIndex = BitConverter.ToUInt16(this.ReadIsiResultBatch(side, 2), 0);
      string ms = IsiEntry.GetMemorySpace(isiIndex);
      short[] values =
        this.ReadFromMemory(side, ms, IsiEntry.GetAddress(isiIndex), 2).Select(o => (short)o).ToArray();
      int version = IsiEntry.ParseHeader(side, values);
      values = this.ReadFromMemory(side, ms, IsiEntry.GetAddress(isiIndex) + 2, 2 * version)
                   .Select(o => (short)o)
                   .ToArray();
      this.IsiTable.AddRange(IsiEntry.ParseTable(values, version));
    }

    /// <summary>
    /// Runs the device-side hash check through table entries 7 and 8; a zero result word means it
    /// passed. Throws PlatformException when the table could not be loaded or is too short.
    /// </summary>
    public bool CheckHash(Side side)
    {
      if (this.HasReadIsi(side) == false)
      {
        throw new PlatformException(side, "Platform is not set up to check the hash.");
      }

      if (this.IsiTable.Count < 8)
      {
        throw new PlatformException(side, "Platform does not support the hash check.");
      }

      // The Address of entry 7 is sent as the ISI number, as WriteUsingIsiTable does with its own
      // entries.
      this.WriteIsiIndirect(side, (int)this.IsiTable[HashCheckIndex].Address);
      this.WaitForReady(side);
      return this.GetResult(side, this.IsiTable[HashCheckResultIndex]) == 0;
    }

    /// <summary>
    /// Takes the ISI path when ShouldUseIsi allows it; otherwise it hands the data to Write, which
    /// validates it and picks the OS or direct SPI path.
    /// </summary>
    public override void WriteFullPage(Side side, int address, byte[] data)
    {
      bool useIsi = this.ShouldUseIsi(side, address, this.device.CommunicationDeviceId, data.Length);
      if (!useIsi)
      {
        this.Write(side, address, data, 0, data.Length);
        return;
      }

      this.WriteUsingIsiTable(side, address, data, CommonCoyote4Constants.FlashPageSize);
    }

    /// <summary>
    /// Guards hasReadIsi, lastRead and nvRamAccessConstants against concurrent callers.
    /// </summary>
    private readonly object myLock = new object();

    /// <summary>
    /// Parsed ISI entries; the Index constants name positions in this list, and an empty list
    /// disables the ISI path.
    /// </summary>
    internal readonly List<IsiEntry> IsiTable = new List<IsiEntry>();

    /// <summary>
    /// OS host command numbers, sent as ISI numbers through WriteIsiIndirect and WriteIsi; they are
    /// protected fields, so derived classes can assign other values.
    /// </summary>
    protected byte osIntHostCommandReadData = 0x38;
    protected byte osIntHostGetBufferAddress = 0x39;
    protected byte osIntHostPollFlashStatus = 0x3a;
    protected byte osIntHostCommandLockFlash = 0x3b;
    protected byte osIntHostCommandReleaseFlash = 0x3c;
    protected byte osIntHostCommandCommitFlashBuffer = 0x3d;

    /// <summary>
    /// Writes one page per call and recurses for the rest. It checks that the result word is zero,
    /// starts a paged write for page address / pageSize, and fills buffers 1 and 2 in turn. After
    /// waiting for the OS, it commits the page and checks the result word again. For 2.5 pages it
    /// writes page p, then recurses with 1.5 pages at the next page address, then 0.5 page.
    /// </summary>
    protected internal void WriteUsingIsiTable(Side side, int address, byte[] array, int pageSize)
    {
      int pageBytes = Math.Min(array.Length, pageSize);
      byte[] pageData = new byte[pageBytes];
      Buffer.BlockCopy(array, 0, pageData, 0, pageBytes);
      int page = address / pageSize;
      // A nonzero result word before starting means the OS still holds an error code, so the page
      // is left untouched.
      short result = this.GetResult(side);
      if (result != 0)
      {
        throw new CommunicationException(side, "Unexpected code '{2}' before writing Nvram of {0} side at page {1}.", side, page, result);
      }

      this.WriteIsiIndirect(side, (int)this.IsiTable[InitPagedFlashWriteIndex].Address, page);
      this.WaitForReady(side);
      int index = 0;
      // Buffers alternate so the OS can store one while the other is filled. For example, Yram
      // buffers of 64 values hold 128 bytes each, so a 512-byte page goes buffer 1, 2, 1, 2.
      while (index < pageData.Length)
      {
        index += this.FillBuffer(side, pageData, index, this.IsiTable[Buffer1Index], this.IsiTable[WriteBuffer1Index]);
        if (index < pageData.Length)
        {
          index += this.FillBuffer(side, pageData, index, this.IsiTable[Buffer2Index], this.IsiTable[WriteBuffer2Index]);
        }
      }

      // Allow the OS to finish writing the last of the commands in the ISIs to Flash Memory
      this.WaitForReady(side);
      // The commit ISI gets the same page number as the init ISI; the result word read after it
      // decides success.
      this.WriteIsiIndirect(side, (int)this.IsiTable[CommitIndex].Address, page);
      this.WaitForReady(side);
      result = this.GetResult(side);
      if (result != 0)
      {
        throw new CommunicationException(side, "Failed to write Nvram of {0} side at page {1}. Error code was '{2}'", side, page, result);
      }

      if (array.Length > pageBytes)
      {
        // Each recursion copies the remaining bytes and advances the address by exactly one page.
        this.WriteUsingIsiTable(side, address + pageSize, array.Skip(pageSize).ToArray(), pageSize);
      }
    }

    /// <summary>
    /// Polls CheckReady up to 400 times with 10 ms sleeps, so it gives up after about 4 seconds
    /// plus I2C time and throws CommunicationException.
    /// </summary>
    protected void WaitForReady(Side side)
    {
      var ok = false;
      for (var i = 0; !ok && i < 400; i++)
      {
        ok = this.CheckReady(side);
        if (!ok)
        {
          Thread.Sleep(10);
        }
      }

      if (!ok)
      {
        throw new CommunicationException("Timed out when waiting for the OS to be ready to accept Nvram buffers.");
      }
    }

    private short GetResult(Side side)
    {
      return this.GetResult(side, this.IsiTable[ResultWordIndex]);
    }

    /// <summary>
    /// Reads one value at the entry's memory space and address and casts it to short; an Xyram int
    /// keeps only its low 16 bits.
    /// </summary>
    protected short GetResult(Side side, IsiEntry isi)
    {
      string ms = isi.MemorySpace;
      return (short)this.ReadFromMemory(side, ms, isi.Address, 1)[0];
    }

    private bool CheckReady(Side side)
    {
      return this.CheckForOsReady(side);
    }

    /// <summary>
    /// Copies as many bytes as the buffer holds (Length values × 4 bytes for Xyram, × 2 otherwise)
    /// from data[index] into the device buffer. It then waits for the OS and sends the buffer's
    /// trigger ISI. It returns the bytes consumed so the caller can advance; with a 32-value Xyram
    /// buffer and 40 bytes left, it writes 40.
    /// </summary>
    private int FillBuffer(Side side, byte[] data, int index, IsiEntry isiBuffer, IsiEntry isi)
    {
      int bytesPerContainerValue = isiBuffer.MemorySpace == "Xyram" ? 4 : 2;
      int bytes = Math.Min(data.Length - index, isiBuffer.Length * bytesPerContainerValue);
      byte[] buffer = new byte[bytes];
      Buffer.BlockCopy(data, index, buffer, 0, bytes);
      this.WriteToMemory(side, isiBuffer.MemorySpace, isiBuffer.Address, buffer);
      this.WaitForReady(side);
      this.WriteIsiIndirect(side, (int)isi.Address);
      return bytes;
    }

    /// <summary>
    /// Packs the bytes into 16-bit values for Xram and Yram or 32-bit values for Xyram, passing the
    /// value count; other spaces throw CommunicationException.
    /// </summary>
    private void WriteToMemory(Side side, string ms, int address, byte[] data)
    {
      switch (ms)
      {
        case "Xram":
          this.xramStrategy.Write(side, address, data.GetInt16Array(), 0, data.Length / 2);
          break;

        case "Yram":
          this.yramStrategy.Write(side, address, data.GetInt16Array(), 0, data.Length / 2);
          break;

        case "Xyram":
          this.xyramStrategy.Write(side, address, data.GetInt32Array(), 0, data.Length / 4);
          break;

        default:
          throw new CommunicationException(side, "Writing ISI data to memory space '{0}' is not supported.", ms);
      }
    }

    /// <summary>
    /// Reads count values and boxes them so callers handle every space alike; Xram and Yram give
    /// shorts, Xyram gives ints, and other names throw CommunicationException.
    /// </summary>
    private object[] ReadFromMemory(Side side, string memorySpace, int address, int count)
    {
      switch (memorySpace)
      {
        case "Xram":
          var xRamData = new short[count];
          this.xramStrategy.Read(side, address, xRamData, 0, count);
          return xRamData.Select(x => (object)x).ToArray();

        case "Yram":
          var yRamData = new short[count];
          this.yramStrategy.Read(side, address, yRamData, 0, count);
          return yRamData.Select(y => (object)y).ToArray();

        case "Xyram":
          var xyRamData = new int[count];
          this.xyramStrategy.Read(side, address, xyRamData, 0, count);
          return xyRamData.Select(xy => (object)xy).ToArray();
      }

      throw new CommunicationException(side, "Unsupported memory space '{0}'", memorySpace);
    }

    /// <summary>
    /// Resets ISI state on a reboot event so the next eligible write reloads the table; the OS
    /// buffer constants are refreshed separately by their boot-time stamp.
    /// </summary>
    public override void DeviceHasBeenRebooted(object sender, BootEventArgs e)
    {
      this.ClearIsi();
    }

    internal void ClearIsi()
    {
      this.IsiTable.Clear();
      lock (this.myLock)
      {
        this.hasReadIsi = false;
      }
    }

    /// <summary>
    /// Command words sent as selector-3 arguments to choose SPI page read or write, or SPI buffer
    /// read or write.
    /// </summary>
    private const ushort spi_buf_read = 0x800B;
    private const ushort spi_buf_write = 0x800C;
    private const ushort spi_write_page = 0x800A;
    private const ushort spi_read_page = 0x8009;
    /// <summary>
    /// Timeouts and poll intervals in milliseconds for PollStatus; these defaults hold unless
    /// AssertConsts reads other values from configuration.
    /// </summary>
    private int accessControlTimeout = 900;
    private int accessControlInterval = 5;
    private int commitPageTimeout = 1000;
    private int commitPageInterval = 5;
    private int getBytesTimeout = 1000;
    private int getBytesInterval = 5;
    /// <summary>
    /// Stays null until UseOsForNvAccess first runs while the DSP is not stopped.
    /// </summary>
    private NvRamAccessConstants nvRamAccessConstants;
    /// <summary>
    /// Set once AssertConsts has run, whether or not the configuration could be read.
    /// </summary>
    private bool isRead;

    private readonly I2CCommunicationDevice device;
    private readonly I2CCoyote4PeripheralStrategy peripheralStrategy;
    private readonly I2CCoyote4XyramStrategy xyramStrategy;
    private readonly I2CCoyote4XramStrategy xramStrategy;
    private readonly I2CCoyote4YramStrategy yramStrategy;

    /// <summary>
    /// The cast throws if the device is not an I2CCommunicationDevice; the helper strategies all
    /// share this same device.
    /// </summary>
    public I2CCoyote4NvramStrategy4103(CommunicationDevice device)
    {
      this.device = (I2CCommunicationDevice)device;
      this.peripheralStrategy = new I2CCoyote4PeripheralStrategy(this.device);
      this.xyramStrategy = new I2CCoyote4XyramStrategy(this.device);
      this.xramStrategy = new I2CCoyote4XramStrategy(this.device);
      this.yramStrategy = new I2CCoyote4YramStrategy(this.device);
      this.nvRamAccessConstants = null;
    }
    
    /// <summary>
    /// Requires an even address, offset and count and a large enough array. It reads through the OS
    /// when the DSP is not stopped, and through SPI registers otherwise; reads never use the ISI
    /// table.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public override void Read(Side side, int address, byte[] array, int offset, int count)
    {
      if (address % 2 != 0)
      {
        throw new ArgumentException("Address must be even");
      }

      if (offset % 2 != 0)
      {
        throw new ArgumentException("Offset must be even");
      }

      if (count % 2 != 0)
      {
        throw new ArgumentException("Count must be even");
      }

      if (offset + count > array.Length)
      {
        throw new ArgumentException("Array too small");
      }

      // This check also reads configuration and refreshes the OS buffer constants as a side
      // effect.
      if (UseOsForNvAccess(this.device.CommunicationDeviceId, side))
      {
        this.Read413UsingOs(side, address, array, offset, count);
      }
      else
      {
        this.Read413(side, address, array, offset, count);
      }
    }

    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    public override void Write(Side side, int address, byte[] array, int offset, int count)
    {
      if (address % 2 != 0)
      {
        throw new ArgumentException("Address must be even");
      }

      if (offset % 2 != 0)
      {
        throw new ArgumentException("Offset must be even");
      }

      if (count % 2 != 0)
      {
        throw new ArgumentException("Count must be even");
      }

      if (offset + count > array.Length)
      {
        throw new ArgumentException("Array too small");
      }

      // Same checks as Read, but an aligned write of at least a full page tries the ISI path
      // first.
      bool useIsi = this.ShouldUseIsi(side, address, this.device.CommunicationDeviceId, count);
      if (useIsi)
      {
        // The array is passed from offset and trimmed to count, so only the requested bytes are
        // written.
        this.WriteUsingIsiTable(side, address, array.Skip(offset).Take(count).ToArray(), CommonCoyote4Constants.FlashPageSize);
      }
      else if (UseOsForNvAccess(this.device.CommunicationDeviceId, side))
      {
        this.Write413UsingOs(side, address, array, offset, count);
      }
      else
      {
        this.Write413(side, address, array, offset, count);
      }
    }

    /// <summary>
    /// Direct SPI write for a stopped DSP; addresses above 262140 are rejected. Flash addresses are
    /// handled per flash page: copy the page into the flash buffer, erase it, overwrite the changed
    /// slice in the buffer window, then commit. Other addresses are written straight through
    /// WriteC41NonFlashArea413.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    private void Write413(Side side, int address, byte[] array, int offset, int count)
    {
      if (address > 262140)
      {
        throw new ArgumentException("Address is too large");
      }

      // Flash needs power only for addresses inside the flash range.
      if (address < CommonCoyote4Constants.FlashSize)
      {
        this.PowerSystemOn(side);
      }

      this.WaitForSpiController413(side);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);

      if (address < CommonCoyote4Constants.FlashSize)
      {
        int i = 0;
        while (i < count)
        {
          // The percentage divides by count only inside the loop, so a zero count never divides.
          this.device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(i * 100 / count, "Writing Nvram", side));
          int currentStartAddress = address + i;
          int currentPageStart = (currentStartAddress / CommonCoyote4Constants.FlashPageSize) * CommonCoyote4Constants.FlashPageSize;
          // n is the part of the request inside the current page. With a 512-byte page, address
          // 1000 and count 100: the page starts at 512 and n = 24, written at buffer offset 488.
          // The next round starts at 1024 with n = 76.
          int n = currentPageStart + CommonCoyote4Constants.FlashPageSize - currentStartAddress;
          if (n > count - i)
          {
            n = count - i;
          }

          this.CopyPageFromFlashToFlashBuffer413(side, currentPageStart);
          this.EraseFlashPage413(side, currentPageStart);
          this.WriteC41NonFlashArea413(side, CommonCoyote4Constants.FlashBufferReg + currentStartAddress - currentPageStart, array, offset, n);
          this.CommitThePageToFlash413(side, currentPageStart);
          i += n;
          offset += n;
        }
      }
      else
      {
        this.WriteC41NonFlashArea413(side, address, array, offset, count);
      }

      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
      this.device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(100, "Writing Nvram", side));
    }

    /// <summary>
    /// Switches SPI power on and waits for the controller. If the PSU enable bit is already set, it
    /// only sets FlashPowerOn in CfgReg. Otherwise it sets the RF divider to RfDiv256, turns flash
    /// and PSU on, sleeps 10 ms, and sets the divider to RfDiv2M, keeping the other SelVcoreReg
    /// bits.
    /// </summary>
    private void PowerSystemOn(Side side)
    {
      this.peripheralStrategy.Write(side, CommonCoyote4Constants.SpiPowerDownReg, (short)CommonCoyote4Constants.SpiPowerOn);
      this.WaitForSpiController413(side);

      var cfgVal = this.SPI_Read413(side, CommonCoyote4Constants.CfgReg);
      if ((cfgVal & CommonCoyote4Constants.PsuEnaBit) == CommonCoyote4Constants.PsuEnaEnabled)
      {
        this.SPI_Write413(side, CommonCoyote4Constants.CfgReg, (ushort)((ushort)cfgVal | CommonCoyote4Constants.FlashPowerOn));
        return;
      }

      var prevRfDivVal = this.SPI_Read413(side, CommonCoyote4Constants.SelVcoreReg);
      this.SPI_Write413(side, CommonCoyote4Constants.SelVcoreReg, (ushort)((prevRfDivVal & CommonCoyote4Constants.ClearRfDivBits) | CommonCoyote4Constants.RfDiv256));
      this.SPI_Write413(side, CommonCoyote4Constants.CfgReg, (ushort)(((ushort)cfgVal | CommonCoyote4Constants.FlashPowerOn) & CommonCoyote4Constants.PsuPowerOn));
      Thread.Sleep(10);
      this.SPI_Write413(side, CommonCoyote4Constants.SelVcoreReg, (ushort)((prevRfDivVal & CommonCoyote4Constants.ClearRfDivBits) | CommonCoyote4Constants.RfDiv2M));
    }

    /// <summary>
    /// Reads in SpiPageSize pieces, writing a manual NOP before the loop and after each piece, and
    /// reports progress per piece.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    private void Read413(Side side, int address, byte[] array, int offset, int count)
    {
      int i = 0;
      if (address < CommonCoyote4Constants.FlashSize)
      {
        this.PowerSystemOn(side);
      }

      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
      while (i < count)
      {
        this.device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(i * 100 / count, "Reading Nvram", side));
        int n = CommonCoyote4Constants.SpiPageSize;
        if (n > count - i)
        {
          n = count - i;
        }

        this.ReadNvramPage413(side, address, array, offset, n);

        offset += n;
        i += n;
        address += n;

        this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
      }

      this.device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(100, "Reading Nvram", side));
    }

    /// <summary>
    /// Loads the flash page at this byte address into the flash buffer; the address register takes
    /// the byte address divided by 4. A fixed 100 ms sleep comes before polling the read/write
    /// status.
    /// </summary>
    private void CopyPageFromFlashToFlashBuffer413(Side side, int address)
    {
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashAddressReg, (ushort)(address / 4));
      this.SPI_Write413(side, CommonCoyote4Constants.FlashPageCommandReg, (ushort)CommonCoyote4Constants.FlashAutoPageRead);
      Thread.Sleep(100);
      this.FlashReady413(side, CommonCoyote4Constants.FlashPageRwStatusReg, CommonCoyote4Constants.FlashPageRwStatusReady);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
    }

    /// <summary>
    /// Before erasing, reads the security key register and accepts it only if the value or its
    /// 16-bit complement equals 0x796D. It writes the complement back, issues a manual page erase,
    /// and polls the erase status.
    /// </summary>
    private void EraseFlashPage413(Side side, int address)
    {
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashAddressReg, (ushort)(address / 4));
      var val = this.SPI_Read413(side, CommonCoyote4Constants.SecurityKeyReg);
      // val is widened to int for the complement and masked to 16 bits before the cast back to
      // short.
      var val2 = (short)((~(val & 0xFFFF)) & 0xFFFF);
      if ((val != 0x796D) && (val2 != 0x796D))
      {
        throw new PlatformException(side, "Assertion failed in flash erasure");
      }

      this.SPI_Write413(side, CommonCoyote4Constants.SecurityKeyReg, (ushort)val2);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualPageErase);
      this.FlashReady413(side, CommonCoyote4Constants.FlashPageEraseStatusReg, CommonCoyote4Constants.FlashPageEraseStatusReady);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
    }

    /// <summary>
    /// Writes the flash buffer back to the page with the same key check as EraseFlashPage413, then
    /// sleeps 100 ms before polling the read/write status.
    /// </summary>
    private void CommitThePageToFlash413(Side side, int address)
    {
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashAddressReg, (ushort)(address / 4));
      var val = this.SPI_Read413(side, CommonCoyote4Constants.SecurityKeyReg);
      var val2 = (short)((~(val & 0xFFFF)) & 0xFFFF);
      if ((val != 0x796D) && (val2 != 0x796D))
      {
        throw new PlatformException(side, "Assertion failed in flash page commit");
      }

      this.SPI_Write413(side, CommonCoyote4Constants.SecurityKeyReg, (ushort)val2);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashPageCommandReg, (ushort)CommonCoyote4Constants.FlashAutoPageWrite);
      Thread.Sleep(100);
      this.FlashReady413(side, CommonCoyote4Constants.FlashPageRwStatusReg, CommonCoyote4Constants.FlashPageRwStatusReady);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
    }

    /// <summary>
    /// val2 starts as the complement of the wanted value so the loop runs at least once. It polls
    /// up to 100 times with 1 ms sleeps, then throws PlatformException.
    /// </summary>
    private void FlashReady413(Side side, uint iAddress, ushort value)
    {
      var val2 = (short)~value;
      var i = 0;
      while ((val2 != value) && (i < 100))
      {
        Thread.Sleep(1);
        val2 = this.SPI_Read413(side, iAddress);
        i++;
      }

      if (val2 != value)
      {
        throw new PlatformException(side, "Flash controller not ready");
      }
    }

    /// <summary>
    /// Splits the write into SpiPageSize pieces and waits for the SPI controller after each one.
    /// </summary>
    private void WriteC41NonFlashArea413(Side side, int address, byte[] array, int offset, int count)
    {
      int i = 0;
      while (i < count)
      {
        int currentAddressOffset = address + i;
        int n = count - i;
        if (n > CommonCoyote4Constants.SpiPageSize)
        {
          n = CommonCoyote4Constants.SpiPageSize;
        }

        this.WriteADSP41SPIPage413(side, currentAddressOffset, array, offset, n);
        i += n;
        offset += n;
        this.WaitForSpiController413(side);
      }
    }

    /// <summary>
    /// Sets up an SPI page write: spi_write_page, the address as high then low 16 bits, and the
    /// length in words (count / 2). It streams data as selector-29 messages, then starts the
    /// transfer through SpiCommandReg and waits.
    /// </summary>
    private void WriteADSP41SPIPage413(Side side, int address, byte[] array, int offset, int count)
    {
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
      this.iic_wr3bytes(side, 3, spi_write_page);
      this.iic_wr3bytes(side, 29, (ushort)(address >> 16));
      this.iic_wr3bytes(side, 29, (ushort)address);
      this.iic_wr3bytes(side, 29, (ushort)(count / 2));

      var i = 0;
      while (i < count)
      {
        int byteCount = count - i;
        // Each message is byte 29 plus an even number of data bytes that fit MaxSendBytes. With
        // 32, the cap is 32, but 33 bytes exceed it, so 30 data bytes are sent; with 33, 32 data
        // bytes fit.
        if (byteCount > (this.device.MaxSendBytes / 2) * 2)
        {
          byteCount = (this.device.MaxSendBytes / 2) * 2;
        }

        if (byteCount + 1 > this.device.MaxSendBytes)
        {
          byteCount -= 2;
        }

        using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
        {
          var data = new byte[byteCount + 1];
          data[0] = 29;
          for (int j = 1; j < data.Length; j++)
          {
            data[j] = array[offset + i + j - 1];
          }

          batch.Send(OsI2CAddress, data, 0, data.Length);
          batch.Execute();
        }

        i += byteCount;
      }

      this.peripheralStrategy.Write(side, CommonCoyote4Constants.SpiCommandReg, CommonCoyote4Constants.SpiWriteCommand);
      this.WaitForSpiController413(side);
      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
    }

    /// <summary>
    /// Sets up an SPI page read the same way, waits, selects spi_buf_read at position 0, then
    /// receives the bytes in chunks. A zero count skips all of this and only writes the NOP.
    /// </summary>
    private void ReadNvramPage413(Side side, int address, byte[] array, int offset, int count)
    {
      if (count > 0)
      {
        this.iic_wr3bytes(side, 3, spi_read_page);
        this.iic_wr3bytes(side, 29, (ushort)(address >> 16));
        this.iic_wr3bytes(side, 29, (ushort)address);
        this.iic_wr3bytes(side, 29, (ushort)(count / 2));
        this.WaitForSpiController413(side);
        this.iic_wr3bytes(side, 3, spi_buf_read);
        this.iic_wr3bytes(side, 29, 0);
        int i = 0;
        // Chunk size is MaxReceiveBytes rounded down to even, minus 2; with 33 that gives 30 bytes
        // per receive.
        int maxCount = ((this.device.MaxReceiveBytes / 2) * 2) - 2;
        int byteCount;
        do
        {
          byteCount = count - i;
          if (byteCount > maxCount)
          {
            byteCount = maxCount;
          }

          var result = this.ReadIsiResultBatch(side, byteCount);
          Buffer.BlockCopy(result, 0, array, offset + i, byteCount);
          i += byteCount;
        }
        while (i < count);
      }

      this.SPI_Write413(side, CommonCoyote4Constants.FlashManCommandReg, CommonCoyote4Constants.FlashManualNop);
    }

    /// <summary>
    /// Reads peripheral register 272 up to 100 times with no delay and returns once it reads 1;
    /// otherwise it throws PlatformException.
    /// </summary>
    private void WaitForSpiController413(Side side)
    {
      for (int i = 0; i < 100; i++)
      {
        var val = this.peripheralStrategy.Read(side, 272);
        if (val == 1)
        {
          return;
        }
      }

      throw new PlatformException(side, "SPI controller not ready");
    }

    /// <summary>
    /// Writes one 16-bit word to an SPI-side register: spi_write_page, the address halves, a length
    /// of 1 word, the value, then the write command through SpiCommandReg.
    /// </summary>
    private void SPI_Write413(Side side, uint address, ushort uiCommand)
    {
      this.iic_wr3bytes(side, 3, spi_write_page);
      this.iic_wr3bytes(side, 29, (ushort)(address >> 16));
      this.iic_wr3bytes(side, 29, (ushort)(address & 0xffff));
      this.iic_wr3bytes(side, 29, 1);
      this.iic_wr3bytes(side, 29, uiCommand);
      this.peripheralStrategy.Write(side, CommonCoyote4Constants.SpiCommandReg, CommonCoyote4Constants.SpiWriteCommand);
    }

    /// <summary>
    /// Sends one three-byte message in its own batch: the selector byte, then uidata low byte and
    /// high byte. Selector 29 with 0x1234 goes out as 29, 0x34, 0x12.
    /// </summary>
    private void iic_wr3bytes(Side side, byte isr, ushort uidata)
    {
      using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
      {
        byte[] data = { isr, (byte)uidata, (byte)(uidata >> 8) };
        batch.Send(OsI2CAddress, data);
        batch.Execute();
      }
    }

    /// <summary>
    /// Reads one 16-bit word: sets up a 1-word SPI page read, waits, selects buffer read at 0, and
    /// receives 2 bytes as a little-endian value, so 0x34, 0x12 gives 0x1234.
    /// </summary>
    private short SPI_Read413(Side side, uint address)
    {
      this.iic_wr3bytes(side, 3, spi_read_page);
      this.iic_wr3bytes(side, 29, (ushort)(address >> 16));
      this.iic_wr3bytes(side, 29, (ushort)address);
      this.iic_wr3bytes(side, 29, 1);
      this.WaitForSpiController413(side);
      this.iic_wr3bytes(side, 3, spi_buf_read);
      this.iic_wr3bytes(side, 29, 0);
      var ret = this.ReadIsiResultBatch(side, 2);
      return (short)((256 * ret[1]) + ret[0]);
    }

    /// <summary>
    /// Packs a 16-bit address and a 32-bit instruction into five three-byte messages in one batch.
    /// Selector 3 carries the address, selector 2 the low half, selector 4 zero, selector 2 the
    /// high half, and selector 5 zero.
    /// </summary>
    private void DownloadInstruction(Side side, int address, uint instruction)
    {
      using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
      {
        byte[] data =
          {
            3,
            (byte)address,
            (byte)(address >> 8),
            2,
            (byte)instruction,
            (byte)(instruction >> 8),
            4,
            0,
            0,
            2,
            (byte)(instruction >> 16),
            (byte)(instruction >> 24),
            5,
            0,
            0
          };
        batch.Send(OsI2CAddress, data, 0, 3);
        batch.Send(OsI2CAddress, data, 3, 3);
        batch.Send(OsI2CAddress, data, 6, 3);
        batch.Send(OsI2CAddress, data, 9, 3);
        batch.Send(OsI2CAddress, data, 12, 3);
        batch.Execute();
      }
    }

    /// <summary>
    /// Loads configuration once and returns false when the DSP is stopped; otherwise it returns
    /// true. Under the lock, when no constants are cached or their boot time differs, it sends the
    /// get-buffer-address command. It then reads 6 bytes as three 16-bit values at offsets 0, 2 and
    /// 4.
    /// </summary>
    private bool UseOsForNvAccess(CommunicationDeviceId deviceId, Side side)
    {
      this.AssertConsts();
      var bootState = BootStateInformation.GetBootState(deviceId, side);
      if (bootState == BootType.DspStopped)
      {
        return false;
      }

      lock (this.myLock)
      {
        var rebootTime = BootStateInformation.GetBootStateTime(deviceId, side);
        if (this.nvRamAccessConstants == null || this.nvRamAccessConstants.DateTime != rebootTime)
        {
          this.WriteIsiIndirect(side, this.osIntHostGetBufferAddress);
          var values = ReadIsiResultBatch(side, 6);
          this.nvRamAccessConstants = new NvRamAccessConstants
          {
            Maximum = this.device.MaxReceiveBytes,
            NvAddr = values.GetInt16(0),
            NumberOfWords = values.GetInt16(2),
            OsWorkBuffer = values.GetInt16(4),
            DateTime = rebootTime
          };
        }
      }

      return true;
    }

    /// <summary>
    /// Locks flash through the OS, then writes 1024-byte chunks: PutBytes stages each chunk and
    /// CommitPage commits it. The release runs in finally and its own failure is swallowed, so an
    /// exception from the write is not replaced.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    private void Write413UsingOs(Side side, int address, byte[] array, int offset, int count)
    {
      try
      {
        this.AccessControl(side, true);
        int written = 0;
        int maxSize = this.nvRamAccessConstants.OsWorkBufferSize;
        while (written < count)
        {
          int currentSize = Math.Min(maxSize, count - written);
          this.device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(written * 100 / count, "Writing Nvram", side));
          this.PutBytes(side, address + written, array, offset, currentSize);
          // Masking with 0xFFFFF800 gives the 2048-byte block of the chunk's start and end.
          // Address 0x700 with 1024 bytes ends at 0xB00, so the blocks are 0x000 and 0x800 and the
          // commit waits twice as long.
          long firstPage = (address + written) & 0xFFFFF800;
          long secondPage = (address + written + currentSize) & 0xFFFFF800;
          this.CommitPage(side, !(firstPage == secondPage));
          written += currentSize;
          offset += currentSize;
        }
      }
      finally
      {
        try
        {
          this.AccessControl(side, false);
        }
        catch (Exception)
        { // Do nothing
        }
      }

      this.device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(100, "Writing Nvram", side));
    }

    /// <summary>
    /// Pads the even count to a multiple of 4 with zero bytes and packs it into ints, swapping the
    /// 16-bit halves of each. It then sends the address halves and word count in one batch and
    /// writes the ints into the OS work buffer. For count 6, 8 bytes become 2 ints, while the word
    /// count sent stays 3.
    /// </summary>
    private void PutBytes(Side side, int address, byte[] array, int offset, int count)
    {
      int byteCount = count;
      if (byteCount % 4 != 0)
      {
        byteCount += 2;
      }

      var input = new byte[byteCount];
      Buffer.BlockCopy(array, offset, input, 0, count);
      var values = new int[byteCount >> 2];
      Buffer.BlockCopy(input, 0, values, 0, byteCount);
      for (int i = 0; i < byteCount >> 2; i++)
      {
        values[i] = values[i].SwapUpperAndLower16Bits();
      }

      using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
      {
        this.WriteIsi(batch, 3, this.nvRamAccessConstants.NvAddr);
        // Selector 8 carries the high 16 bits and selector 10 the low 16 bits; WriteIsi keeps only
        // the low 16 bits of each argument.
        this.WriteIsi(batch, 8, address >> 16);
        this.WriteIsi(batch, 10, address);
        this.WriteIsi(batch, 3, this.nvRamAccessConstants.NumberOfWords);
        this.WriteIsi(batch, 8, count >> 1); // Note that count is now size in words, hence count = count / 2
        batch.Execute();
      }

      this.xyramStrategy.Write(side, this.nvRamAccessConstants.OsWorkBuffer, values, 0, byteCount >> 2);
    }

    /// <summary>
    /// Sends the commit command and sleeps 100 ms, 200 ms for a RomImage boot, doubled when the
    /// chunk crosses a block. It then polls with the rest of commitPageTimeout at 5 ms steps; a
    /// crossing RomImage commit sleeps 400 ms, leaving 600 of the default 1000.
    /// </summary>
    private void CommitPage(Side side, bool waitOnPage)
    {
      var bootType = BootStateInformation.GetBootState(this.device.CommunicationDeviceId, side);
      this.WriteIsiIndirect(side, this.osIntHostCommandCommitFlashBuffer);
      // Wait a bit in the hope that the commit ISI has taken
      var waitTime = (waitOnPage ? 2 : 1) * (bootType == BootType.RomImage ? 200 : 100);
      Thread.Sleep(waitTime);
      this.PollStatus("CommitPage", side, this.commitPageTimeout - waitTime, 5);
    }

    /// <summary>
    /// Sends the lock or release command, then polls the flash status with the access-control
    /// timeout and interval.
    /// </summary>
    protected void AccessControl(Side side, bool IsLocking)
    {
      this.WriteIsiIndirect(side, IsLocking ? this.osIntHostCommandLockFlash : this.osIntHostCommandReleaseFlash);
      this.PollStatus(string.Format("AccessControl {0}", IsLocking), side, this.accessControlTimeout, this.accessControlInterval);
    }

    /// <summary>
    /// Sends the ISI number as a selector-3 argument followed by selector 29 with 0, in one batch;
    /// numbers wider than 16 bits are cut to their low 16 bits.
    /// </summary>
    protected void WriteIsiIndirect(Side side, int isi)
    {
      using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
      {
        this.WriteIsi(batch, 3, isi);
        this.WriteIsi(batch, 29, 0);
        batch.Execute();
      }
    }

    /// <summary>
    /// Asks the OS for its flash status and reads 2 bytes; it counts as ready only when both are
    /// zero.
    /// </summary>
    protected bool CheckForOsReady(Side side)
    {
      var data = new byte[2];

      using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
      {
        this.WriteIsi(batch, 3, this.osIntHostPollFlashStatus);
        this.WriteIsi(batch, 29, 0);
        batch.Receive(OsI2CAddress, data);
        batch.Execute();
        return data[0] == 0 && data[1] == 0;
      }
    }

    /// <summary>
    /// Same as WriteIsiIndirect, but passes the page number as the selector-29 argument instead of
    /// 0.
    /// </summary>
    private void WriteIsiIndirect(Side side, int isi, int page)
    {
      using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
      {
        this.WriteIsi(batch, 3, isi);
        this.WriteIsi(batch, 29, page);
        batch.Execute();
      }
    }

    /// <summary>
    /// Only queues the message; nothing is sent until the caller executes the batch.
    /// </summary>
    private void WriteIsi(I2CCommunicationDeviceBatch batch, byte isi, int argument)
    {
      byte[] data = new byte[] { isi, (byte)argument, (byte)(argument >> 8) };
      batch.Send(OsI2CAddress, data);
    }

    /// <summary>
    /// Receives size bytes in a separate batch; used for OS command results and for SPI buffer
    /// reads.
    /// </summary>
    protected byte[] ReadIsiResultBatch(Side side, int size)
    {
      byte[] ret = new byte[size];
      using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
      {
        batch.Receive(OsI2CAddress, ret);
        batch.Execute();
      }

      return ret;
    }

    /// <summary>
    /// Repeats the flash-status query until it returns zero, with the first query made before any
    /// sleep. It measures elapsed wall-clock time and throws CommunicationException with the
    /// attempt count. A negative maxSleep makes the first nonzero status throw at once.
    /// </summary>
    protected void PollStatus(string whence, Side side, int maxSleep, int sleepPeriod)
    {
      var start = DateTime.Now;
      var iter = 1;
      while (true)
      {
        var data = new byte[2];
        using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
        {
          this.WriteIsi(batch, 3, this.osIntHostPollFlashStatus);
          this.WriteIsi(batch, 29, 0);
          batch.Receive(OsI2CAddress, data);
          batch.Execute();
        }

        if (BitConverter.ToInt16(data, 0) == 0)
        {
          break;
        }

        if ((int)(DateTime.Now - start).TotalMilliseconds > maxSleep)
        {
          throw new CommunicationException(side, "Timeout in Poll ('{0}') after {1} attempt", whence, iter);
        }

        Thread.Sleep(sleepPeriod);
        iter++;
      }
    }

    /// <summary>
    /// Rounds the even length up to a multiple of 4 and sends the address, the padded word count
    /// and the read command in one batch. It polls until done, reads ints from the work buffer,
    /// swaps their halves back, and returns the first length bytes. For length 6: 4 words
    /// requested, 2 ints read, 6 bytes returned.
    /// </summary>
    private byte[] GetBytes(Side side, int address, int length)
    {
      int byteCount = length;
      if (byteCount % 4 == 2)
      {
        byteCount += 2;
      }

      using (var batch = new I2CCommunicationDeviceBatch(this.device, side))
      {
        this.WriteIsi(batch, 3, this.nvRamAccessConstants.NvAddr);
        this.WriteIsi(batch, 8, address >> 16);
        this.WriteIsi(batch, 10, address);
        this.WriteIsi(batch, 3, this.nvRamAccessConstants.NumberOfWords);
        this.WriteIsi(batch, 8, byteCount >> 1); // Note that count is now size in words, hence count = count / 2
        this.WriteIsi(batch, 3, this.osIntHostCommandReadData);
        this.WriteIsi(batch, 29, 0);
        batch.Execute();
      }

      this.PollStatus(string.Format("GetBytes {0:x6} {1:x4}", address, length), side, this.getBytesTimeout, this.getBytesInterval);
      // Read Data  
      var resultArray = new int[byteCount >> 2];
      this.xyramStrategy.Read(side, this.nvRamAccessConstants.OsWorkBuffer, resultArray, 0, byteCount >> 2);
      var result = new byte[byteCount];
      for (int i = 0; i < byteCount; i += 4)
      {
        Buffer.BlockCopy(BitConverter.GetBytes((resultArray[i >> 2]).SwapUpperAndLower16Bits()), 0, result, i, 4);
      }

      var value = new byte[length];
      Buffer.BlockCopy(result, 0, value, 0, length);
      return value;
    }

    /// <summary>
    /// Locks flash, fetches 1024-byte chunks through GetBytes into the array, and releases flash in
    /// finally, swallowing any release failure.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    private void Read413UsingOs(Side side, int address, byte[] array, int offset, int count)
    {
      try
      {
        this.AccessControl(side, true);
        int i = 0;
        var maxSize = this.nvRamAccessConstants.OsWorkBufferSize;
        var offsetSave = address;
        while (i < count)
        {
          int chunkSize = maxSize;
          if (chunkSize > count - i)
          {
            chunkSize = count - i;
          }

          this.device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(i * 100 / count, "Reading Nvram", side));
          // address - offsetSave equals i, since address and i grow together, so each chunk lands
          // at offset + i.
          Buffer.BlockCopy(this.GetBytes(side, address, chunkSize), 0, array, offset + (address - offsetSave), chunkSize);
          i += chunkSize;
          address += chunkSize;
        }
      }
      finally
      {
        try
        {
          this.AccessControl(side, false);
        }
        catch (Exception)
        { // Do nothing
        }
      }

      this.device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(100, "Reading Nvram", side));
    }

    /// <summary>
    /// Runs once per instance and reads three "timeout,interval" pairs (AccessControl, CommitPage,
    /// GetBytes) from the I2C platform settings. A field that does not parse gets its default, so
    /// "1200,abc" gives 1200 and 5. Any exception keeps the values already set, and isRead is set
    /// either way so reading is not retried.
    /// </summary>
    private void AssertConsts()
    {
      if (this.isRead)
      {
        return;
      }

      try
      {
        var settings = RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Platforms.I2C");
        if (settings != null) // Just use defaults
        {
          var riTimInt = settings.Value<string>("AccessControl").Split(',');
          if (!int.TryParse(riTimInt[0], out this.accessControlTimeout))
          {
            this.accessControlTimeout = 900;
          }

          if (!int.TryParse(riTimInt[1], out this.accessControlInterval))
          {
            this.accessControlInterval = 5;
          }

          var ctTimInt = settings.Value<string>("CommitPage").Split(',');
          if (!int.TryParse(ctTimInt[0], out this.commitPageTimeout))
          {
            this.commitPageTimeout = 1000;
          }

          if (!int.TryParse(ctTimInt[1], out this.commitPageInterval))
          {
            this.commitPageInterval = 5;
          }

          var motTimInt = settings.Value<string>("GetBytes").Split(',');
          if (!int.TryParse(motTimInt[0], out this.getBytesTimeout))
          {
            this.getBytesTimeout = 1000;
          }

          if (!int.TryParse(motTimInt[1], out this.getBytesInterval))
          {
            this.getBytesInterval = 5;
          }
        }
      }
      catch
      {
        // Do nothing
      }

      this.isRead = true;
    }
  }
}
