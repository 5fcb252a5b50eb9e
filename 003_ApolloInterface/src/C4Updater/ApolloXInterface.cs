/*
 * Adds charger operations on top of an ApolloJalvivikInterface connection: firmware and serial
 * reads, production test mode switching, and register edits that are kept in a cache and written
 * back to flash one page at a time. Two WMI watchers poll Plug and Play events every second. An
 * insertion reopens the connection and completes usbConnect, which the mode switches wait on.
 * ReadAllRegisters must fill registerBytes before the cached register reads and writes, and
 * PersistChanges commits the cache to flash; ReadRegister instead queries the device directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using ApolloInterface;

namespace C4Updater
{
  public class ApolloXinterface
  {
    private readonly ApolloJalvivikInterface apollo;
    /// <summary>
    /// Register cache holding two bytes per stored register, in RegisterToOffset order; it is null
    /// until ReadAllRegisters runs.
    /// </summary>
    private byte[] registerBytes;
    /// <summary>
    /// Each insertion event completes this, and it is replaced only after a successful wait. If it
    /// is already complete when a wait starts, that wait returns at once.
    /// </summary>
    private TaskCompletionSource<object> usbConnect = new TaskCompletionSource<object>();
    private const uint LastReg = 0x8Au;
    private const int SwitchProductionTestModeTimeoutInSeconds = 30;
    private const string DeviceVid = "16F0";
    private const string DevicePid = "0004";
    private const string DeviceGuid = "{3b45e6fe-bb06-43af-8b84-ac9501ecc80c}";

    readonly ManagementEventWatcher insertWatcher;
    readonly ManagementEventWatcher removeWatcher;

    public ApolloXinterface()
    {
      // The query has no vendor or product filter, so any device arrival triggers a reopen.
      var deviceInsertQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WHERE TargetInstance ISA 'Win32_PnPEntity'")
      {
        WithinInterval = new TimeSpan(0, 0, 1)
      };

      var deviceRemoveQuery = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WHERE TargetInstance ISA 'Win32_PnPEntity'")
      {
        WithinInterval = new TimeSpan(0, 0, 1)
      };

      insertWatcher = new ManagementEventWatcher(deviceInsertQuery);
      insertWatcher.EventArrived += new EventArrivedEventHandler(UsbDeviceInsertedEvent);
      insertWatcher.Start();

      removeWatcher = new ManagementEventWatcher(deviceRemoveQuery);
      removeWatcher.EventArrived += new EventArrivedEventHandler(UsbDeviceRemovedEvent);
      removeWatcher.Start();

      apollo = new ApolloJalvivikInterface(DeviceVid, DevicePid, DeviceGuid);
    }

    /// <summary>
    /// The finally block completes usbConnect even when Open throws, which releases a waiting mode
    /// switch.
    /// </summary>
    private void UsbDeviceInsertedEvent(object sender, EventArrivedEventArgs e)
    {
      try
      {
        apollo.Open();
      }
      finally
      {
        usbConnect.TrySetResult(null);
      }
    }

    private void UsbDeviceRemovedEvent(object sender, EventArrivedEventArgs e)
    {
      if (!apollo.Device().IsAccessoryAttached())
      {
        apollo.Close();
      }
    }

    public bool Open()
    {
      return apollo.Open();
    }

    public Version ReadFirmwareVersion(out string name)
    {
      var fwv = apollo.ExecFirmwareVersion();
      name = "";

      if (fwv == null)
        return new Version(0, 0, 0, 0);

      if (Char.IsLetter((char)fwv[2]) && Char.IsLetter((char)fwv[3]))
      {
        name = Encoding.ASCII.GetString(fwv, 2, fwv.Length - 2);
        return new Version(fwv[0], fwv[1]);
      }

      name = Encoding.ASCII.GetString(fwv, 4, fwv.Length - 4);
      return new Version(fwv[0], fwv[1], fwv[2], fwv[3]);
    }

    /// <summary>
    /// The 10 flash bytes at address 2 are kept only if at least one is an ASCII digit (48–57);
    /// otherwise the question marks remain.
    /// </summary>
    public String ReadSerialNumber()
    {
      string serialNumber = "??????????";
      var serialNumberBytes = apollo.ExecFlashRead(2, 10);
      if (serialNumberBytes != null)
      {
        if (serialNumberBytes.Any(x => x > 47 && x < 58))
        {
          serialNumber = Encoding.ASCII.GetString(serialNumberBytes, 0, serialNumberBytes.Length);
        }
      }

      return serialNumber;
    }

    /// <summary>
    /// Returns the command result either way; the wait blocks for up to 30 seconds and its outcome
    /// is discarded.
    /// </summary>
    public bool SetProductionTestMode()
    {
      var result = apollo.ExecProductionTestMode();
      if (result)
      {
        WaitForUsbConnectAsync(TimeSpan.FromSeconds(SwitchProductionTestModeTimeoutInSeconds));
      }

      return result;
    }

    public bool ExitProductionTestMode()
    {
      var result = apollo.ExecProductionTestReset();
      if (result)
      {
        WaitForUsbConnectAsync(TimeSpan.FromSeconds(SwitchProductionTestModeTimeoutInSeconds));
      }

      return result;
    }

    public string QueryProductionTestMode()
    {
      return apollo.ExecProductionTestQuery();
    }

    /// <summary>
    /// A fresh array replaces the cache first, so a failure leaves a partly filled cache;
    /// exceptions become false.
    /// </summary>
    public bool ReadAllRegisters()
    {
      try
      {
        registerBytes = new byte[70];
        // We read registers in to arrays of byes and combine them later.
        // From 0x20 to 0x4F:
        byte[] flashReadResult;
        if (!apollo.ExecProductionTestFlashRead(32, 48, out flashReadResult))
        {
          throw new Exception("Couldn't read Epson configuration in flash!");
        }
        flashReadResult.CopyTo(registerBytes, 0);

        // From 0x50 to 0x65
        if (!apollo.ExecProductionTestFlashRead(80, 22, out flashReadResult))
        {
          throw new Exception("Couldn't read Epson configuration in flash!");
        }
        flashReadResult.CopyTo(registerBytes, 48);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Reads the cache, not the device, so this throws unless ReadAllRegisters succeeded; register
    /// 0x72 takes offsets 44 and 45.
    /// </summary>
    public UInt16 ReadRegisterProductionTestMode(int reg)
    {
      int offset = RegisterToOffset(reg);
      var regBytes = new[] { registerBytes[offset], registerBytes[offset + 1] };
      return DRANOZA.Charger.DeviceInterface.Endian.FromLittle<UInt16>(regBytes);
    }

    /// <summary>
    /// ok is false only when the debug command fails; a null reply returns 0 with ok still true.
    /// </summary>
    public UInt16 ReadRegister(int reg, out bool ok)
    {
      var read = ApolloJalvivikInterface.DebugSubCommand.DEBUG_READ_SEIKO_EPSON;
      var data = new byte[] { (byte)reg, 0x00 };
      ok = true;
      byte[] reply;

      if (!apollo.ExecDebug(read, data, out reply))
      {
        ok = false;
        return 0;
      }

      if (reply == null)
        return 0;

      return DRANOZA.Charger.DeviceInterface.Endian.FromLittle<UInt16>(reply);
    }

    /// <summary>
    /// Validates the register first, then overwrites its two cached bytes, and does nothing when
    /// there is no cache. Flash is unchanged until PersistChanges runs.
    /// </summary>
    public void WriteRegisterPorductionTestMode(int reg, UInt16 val)
    {
      List<byte> newRegBytes = new List<byte>();
      newRegBytes.AddRange(DRANOZA.Charger.DeviceInterface.Endian.ToLittle<UInt16>(val));
      int offset = RegisterToOffset(reg);
      if (registerBytes != null)
      {
        Buffer.BlockCopy(newRegBytes.ToArray(), 0, registerBytes, offset, newRegBytes.Count);
      }
    }

    public bool PersistChanges()
    {
      if (registerBytes != null)
      {
        return FlashWrite(32, registerBytes);
      }

      throw new InvalidOperationException("Trying to flash with wrong data");
    }

    /// <summary>
    /// Reads the page in 32-byte chunks, erases it, overlays data and writes it back in 32-byte
    /// blocks. It returns false at the first failure.
    /// </summary>
    bool FlashWrite(ushort address, byte[] data)
    {
      if ((data == null) || (data.Length >= 4096))
      {
        return false;
      }

      // Only bit 12 of the address survives as pageBase. For address 32, pageBase is 0 and offset
      // 32, so 70 bytes end at 101, inside the page.
      ushort pageBase = (ushort)(address & 0x1000), offset = (ushort)(address - pageBase);
      const ushort pageLength = 0x1000;
      if ((pageBase + offset + data.Length - 1) >= (pageBase + pageLength))
      {
        return false;
      }

      byte[] page = new byte[pageLength];

      // read old page
      for (ushort i = 0; i < pageLength; i += 0x20)
      {
        byte[] buffer;
        apollo.ExecProductionTestFlashRead((ushort)(pageBase + i), 32, out buffer);
        if (buffer != null)
        {
          buffer.CopyTo(page, i);
        }
        else
        {
          return false;
        }
      }

      if (!apollo.ExecProductionTestFlashErase(pageBase))
      {
        return false;
      }

      data.CopyTo(page, offset);

      const ushort eraseBlocklength = 0x20;
      for (ushort i = 0; i < pageLength; i += eraseBlocklength)
      {
        var block = new byte[eraseBlocklength];
        Buffer.BlockCopy(page, i, block, 0, block.Length);
        if (!apollo.ExecProductionTestFlashWrite((ushort)(pageBase + i), block))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Converts register number (0x20-0x8A) to offset.
    /// Certain registers in the range 0x20-0x8A are not stored,
    /// 0x40-0x4E, 0x58 and 0x5C-0x6E. This method will return the correct offset of the 
    /// given register number in the storage array.
    /// </summary>
    int RegisterToOffset(int registerNumber)
    {
      if ((registerNumber < 32) || (registerNumber > LastReg))
        throw new ArgumentOutOfRangeException("registerNumber", "Register number must be between 0x20 and 0x8A.");

      if (registerNumber % 2 != 0)
        throw new ArgumentOutOfRangeException("registerNumber", "Register number must be an even number.");

      // For 0x72 the loop counts 0x20–0x3E (32 bytes), 0x50–0x56 (40), 0x5A (42) and 0x70, giving
      // 44. Register 0x8A gives 68, the last pair of the 70-byte cache.
      int offset = 0;
      for (int i = 0x20; i < registerNumber; i += 2)
      {
        if (i >= 0x40 && i <= 0x4E)
        {
          continue;
        }

        if (i == 0x58)
        {
          continue;
        }

        if (i >= 0x5C && i <= 0x6E)
        {
          continue;
        }

        offset += 2;
      }

      return offset;
    }

    /// <summary>
    /// Blocks the caller through Result and returns true only if usbConnect finishes before the
    /// timeout. On timeout the source is kept, so a later insertion still completes it.
    /// </summary>
    bool WaitForUsbConnectAsync(TimeSpan timeout)
    {
      bool result = Task.WhenAny(usbConnect.Task, Task.Delay(timeout)).Result == usbConnect.Task;

      if (result)
      {
        usbConnect = new TaskCompletionSource<object>();
      }

      return result;
    }
  }
}
