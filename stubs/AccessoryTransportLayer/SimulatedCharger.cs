// Stand-in for the C4 charger on USB: holds its firmware version, serial number, the 4 KiB flash
// page with the Epson configuration and the live Epson registers, and answers the commands the
// transport hands it. Set up from the environment:
//   C4CHARGER_FIRMWARE  firmware version, e.g. 4.0.0.12 (no charger is attached when unset)
//   C4CHARGER_SERIAL    10-digit serial number (default 3018000001)
//   C4CHARGER_FLASH     optional file that keeps the flash page between runs
using System;
using System.IO;
using System.Management;
using System.Text;

namespace ApolloInterface
{
  public class SimulatedCharger
  {
    private const byte Ack = 1;
    private const byte Nack = 0;
    private const int FlashSize = 0x1000;
    private const int SerialAddress = 0x002;
    private const int EpsonConfigAddress = 0x20;
    private const string Name = "Charger";

    private static SimulatedCharger attached;

    private readonly Version firmware;
    private readonly string flashFile;
    private readonly byte[] flash = new byte[FlashSize];
    private readonly ushort[] registers = new ushort[0x100];
    private bool productionTestMode;

    public SimulatedCharger(Version firmware, string serial, string flashFile)
    {
      this.firmware = firmware;
      this.flashFile = flashFile;

      if (flashFile != null && File.Exists(flashFile))
      {
        File.ReadAllBytes(flashFile).CopyTo(flash, 0);
      }
      else
      {
        Encoding.ASCII.GetBytes(serial).CopyTo(flash, SerialAddress);
      }

      LoadRegisters();
      IsPresent = true;
    }

    /// <summary>
    /// The charger plugged in, as the environment describes it; null when none is.
    /// </summary>
    public static SimulatedCharger Attached
    {
      get
      {
        if (attached == null)
        {
          var firmware = Environment.GetEnvironmentVariable("C4CHARGER_FIRMWARE");
          if (string.IsNullOrEmpty(firmware))
            return null;

          attached = new SimulatedCharger(Version.Parse(firmware),
            Environment.GetEnvironmentVariable("C4CHARGER_SERIAL") ?? "3018000001",
            Environment.GetEnvironmentVariable("C4CHARGER_FLASH"));
        }

        return attached;
      }
    }

    public string Vid => "16F0";
    public string Pid => "0004";
    public Guid InterfaceGuid => new Guid("{3b45e6fe-bb06-43af-8b84-ac9501ecc80c}");
    public string DevicePath => @"\\?\usb#vid_16f0&pid_0004#" + Encoding.ASCII.GetString(flash, SerialAddress, 10) + "#" + InterfaceGuid.ToString("B");

    /// <summary>
    /// False while the charger re-enumerates on the bus.
    /// </summary>
    public bool IsPresent { get; private set; }

    /// <summary>
    /// Takes one out report [command, length, data...] and returns the answer
    /// [command, status, length, data...].
    /// </summary>
    public byte[] Transfer(byte[] request)
    {
      byte command = request[0];
      var data = new byte[Math.Min(request[1], request.Length - 2)];
      Buffer.BlockCopy(request, 2, data, 0, data.Length);

      switch (command)
      {
        case 0xff: // FIRMWARE_VERSION; the production test firmware reports version 0.0
          return productionTestMode
            ? Answer(command, Concat(new byte[] { 0, 0 }, Encoding.ASCII.GetBytes(Name)))
            : Answer(command, Concat(new[] { (byte)firmware.Major, (byte)firmware.Minor, (byte)firmware.Build, (byte)firmware.Revision }, Encoding.ASCII.GetBytes(Name)));

        case 0xa0: // FLASH_READ: address (big-endian), count
          {
            int address = (data[0] << 8) | data[1];
            if (address + data[2] > FlashSize)
              return Refuse(command);
            var bytes = new byte[data[2]];
            Buffer.BlockCopy(flash, address, bytes, 0, bytes.Length);
            return Answer(command, bytes);
          }

        case 0xa3: // PT_FLASH_ERASE: page address
          if (!productionTestMode)
            return Refuse(command);
          for (int i = 0; i < FlashSize; i++)
            flash[i] = 0xFF;
          Save();
          return Answer(command, new byte[0]);

        case 0xa1: // PT_FLASH_WRITE: address (big-endian), count, bytes
          {
            int address = (data[0] << 8) | data[1];
            if (!productionTestMode || address + data[2] > FlashSize)
              return Refuse(command);
            Buffer.BlockCopy(data, 3, flash, address, data[2]);
            Save();
            return Answer(command, new byte[0]);
          }

        case 0xb0: // PT_ACTIVATE
          productionTestMode = true;
          Reenumerate();
          return Answer(command, new byte[0]);

        case 0xb1: // PT_QUERY
          if (!productionTestMode)
            return Refuse(command);
          return Answer(command, Encoding.ASCII.GetBytes(("Production test mode, FW " + firmware).PadRight(38).Substring(0, 38)));

        case 0xb4: // PT_RESET: back to normal firmware, Epson registers reloaded from flash
          productionTestMode = false;
          LoadRegisters();
          Reenumerate();
          return Answer(command, new byte[0]);

        case 0xea: // DEBUG
          if (data.Length >= 2 && data[0] == 27) // DEBUG_READ_SEIKO_EPSON: register, 0
            return Answer(command, new[] { (byte)registers[data[1]], (byte)(registers[data[1]] >> 8) });
          return Refuse(command);

        default:
          return Refuse(command);
      }
    }

    /// <summary>
    /// The Epson chip takes its registers 0x20-0x8A from the configuration in flash; registers
    /// 0x40-0x4E, 0x58 and 0x5C-0x6E are not stored there.
    /// </summary>
    private void LoadRegisters()
    {
      int offset = EpsonConfigAddress;
      for (int reg = 0x20; reg <= 0x8A; reg += 2)
      {
        if ((reg >= 0x40 && reg <= 0x4E) || reg == 0x58 || (reg >= 0x5C && reg <= 0x6E))
          continue;

        registers[reg] = (ushort)(flash[offset] | (flash[offset + 1] << 8));
        offset += 2;
      }
    }

    private void Reenumerate()
    {
      IsPresent = false;
      SimulatedPnp.DeviceRemoved();
      IsPresent = true;
      SimulatedPnp.DeviceInserted();
    }

    private void Save()
    {
      if (flashFile != null)
        File.WriteAllBytes(flashFile, flash);
    }

    private static byte[] Answer(byte command, byte[] data)
    {
      var answer = new byte[3 + data.Length];
      answer[0] = command;
      answer[1] = Ack;
      answer[2] = (byte)data.Length;
      data.CopyTo(answer, 3);
      return answer;
    }

    private static byte[] Refuse(byte command)
    {
      return new byte[] { command, Nack, 0 };
    }

    private static byte[] Concat(byte[] first, byte[] second)
    {
      var all = new byte[first.Length + second.Length];
      first.CopyTo(all, 0);
      second.CopyTo(all, first.Length);
      return all;
    }
  }
}
