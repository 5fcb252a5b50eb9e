/*
 * Console tool that patches one register of a C4 charger through ApolloXinterface. Main loads the
 * firmware range, register address and target value from app settings into static fields, then
 * runs PerformUpdate. It prints the returned message with [CHARGERINFO] filled from the serial
 * number and firmware version read along the way. PerformUpdate opens the device and checks the
 * firmware range. It then enters production test mode, edits the register in the cached block,
 * persists it to flash, exits the mode and confirms the device answers a live read.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ApolloInterface;

namespace C4Updater
{
  internal class Program
  {
    private const string FallbackExecutableName = "C4Updater.exe"; 
    private const string FallbackPdfFileName = "C4Updater.pdf";

    // It's possible that the user renamed the executable, so its actual name is read at runtime.
    private static string ExecutableName
    {
      get
      {
        try
        {
          return Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
        }
        catch (Exception)
        {
          return FallbackExecutableName;
        }
      }
    }

    /// <summary>
    /// Swaps .exe for .pdf in the running name, so Tool.exe becomes Tool.pdf. Replace is
    /// case-sensitive, so a name without the exact text .exe comes back unchanged.
    /// </summary>
    private static string PdfFileName
    {
      get
      {
        try
        {
          return ExecutableName.Replace(".exe", ".pdf");
        }
        catch (Exception)
        {
          return FallbackPdfFileName;
        }
      }
    }

    private static readonly string MessageChargerNotFound = "* The C4 charger cannot be detected by the " + 
                                                            ExecutableName + " tool. \r\n" +
                                                            "* Please plug in the C4 charger and re-run " +
                                                            ExecutableName + " \r\n" +
                                                            "* If this does not solve the problem," +
                                                            " please see the " + PdfFileName + " file for" +
                                                            " further guidance.";

    /// <summary>
    /// AddChargerInfo replaces the [CHARGERINFO] placeholder before printing.
    /// </summary>
    private static readonly string MessageChargerNotUpdated = "* Your C4 charger [CHARGERINFO] cannot be updated.\r\n"
      + "* Please see the " + PdfFileName + " file for further guidance.";

    private const string MessageChargerAlreadyUpdated = "* Your C4 charger [CHARGERINFO] is already updated.";
    private const string MessageChargerUpdating = "* Your C4 charger [CHARGERINFO] is being updated, please wait...";
    private const string MessageChargerUpdated = "* Your C4 charger has been successfully updated.";

    private static string _deviceName;
    private static string _serialNumber = "??????????";
    private static Version _firmwareVersion;
    private static UInt16 _currentValue;

    private static int _address;                        // Register address to update
    private static UInt16 _valueToSet;                  // New register value

    private static bool _enableCounterPatch;

    /// <summary>
    /// Any exception from PerformUpdate is shown as the not-updated message.
    /// </summary>
    public static void Main()
    {
      Version maxFirmware;
      var minApplicableFirmware = ReadAppConfig(out maxFirmware);

      try
      {
        var result = PerformUpdate(minApplicableFirmware, maxFirmware);
        Console.WriteLine(AddChargerInfo(result));
      }
      catch (Exception)
      {
        Console.WriteLine(AddChargerInfo(MessageChargerNotUpdated));
      }

      Console.WriteLine("Press any key to finish and close this window.");
      Console.ReadKey();
    }

    private static string PerformUpdate(Version minFirmware, Version maxFirmware)
    {
      ApolloXinterface dev = new ApolloXinterface();
      if (!dev.Open())
      {
        return MessageChargerNotFound;
      }

      _firmwareVersion = dev.ReadFirmwareVersion(out _deviceName);
      if (_deviceName == "Charger" && _firmwareVersion == new Version(0, 0))
      {
        // Exit any production test mode from the previous run, if present
        dev.ExitProductionTestMode();
        _firmwareVersion = dev.ReadFirmwareVersion(out _deviceName);
      }

      _serialNumber = dev.ReadSerialNumber();
      if ((_firmwareVersion >= minFirmware) && (_firmwareVersion <= maxFirmware))
      {
        // As we want to access register 0x72 we move Epson chip to production test mode
        // and Epson configuration page into flash.
        if (!dev.SetProductionTestMode())
        {
          return MessageChargerNotUpdated;
        }

        string result = dev.QueryProductionTestMode();

        // unable to query production test mode.
        if (string.IsNullOrEmpty(result))
        {
          dev.ExitProductionTestMode();
          return MessageChargerNotUpdated;
        }

        // read all the registers
        if (!dev.ReadAllRegisters())
        {
          dev.ExitProductionTestMode();
          return MessageChargerNotUpdated;
        }

        _currentValue = dev.ReadRegisterProductionTestMode(_address);
        // Equal values mean there is nothing to write, so flash is left alone.
        if (_currentValue != _valueToSet)
        {
          Console.WriteLine(AddChargerInfo(MessageChargerUpdating));
          dev.WriteRegisterPorductionTestMode(_address, _valueToSet);
          // write all the registers back to flash
          if (!dev.PersistChanges())
          {
            dev.ExitProductionTestMode();
            return MessageChargerNotUpdated;
          }
        }
        else
        {
          dev.ExitProductionTestMode();
          return MessageChargerAlreadyUpdated;
        }

        // reset from production test mode
        if (!dev.ExitProductionTestMode())
        {
          return MessageChargerNotUpdated;
        }

        bool ok;
        // Up to three live debug reads, with pauses of 5 and then 15 seconds, give the device
        // about 20 seconds to answer. Only the ok flag decides the outcome.
        _currentValue = dev.ReadRegister(_address, out ok);

        if (!ok)
        {
          Thread.Sleep(5000);

          _currentValue = dev.ReadRegister(_address, out ok);
          if (!ok)
          {
            Thread.Sleep(15000);

            _currentValue = dev.ReadRegister(_address, out ok);
            if (!ok)
            {
              return MessageChargerNotUpdated;
            }
          }
        }
      }
      else
      {
        return MessageChargerNotUpdated;
      }

      return MessageChargerUpdated;
    }

    /// <summary>
    /// The firmware version is added unless it is null or exactly 0.0.0.0. A two-part 0.0 still
    /// prints, since it compares lower than 0.0.0.0.
    /// </summary>
    private static string AddChargerInfo(string message)
    {
      try
      {
          string chargerInfo;
          if (_firmwareVersion == null || _firmwareVersion.CompareTo(new Version(0,0,0,0)) == 0)
          {
              chargerInfo = "(SN: " + _serialNumber + ")";
          }
          else
          {
              chargerInfo = String.Format("(SN: {0}, FW Version: {1})", _serialNumber, _firmwareVersion);
          }

          return message.Replace("[CHARGERINFO]", chargerInfo);
      }
      catch (Exception)
      {
         return message.Replace("[CHARGERINFO]", "");
      }
    }

    /// <summary>
    /// Settings override the defaults in turn. A parse error stops further reading but keeps the
    /// values already applied; for example, a bad MaxFirmware keeps its default and skips the
    /// register settings.
    /// </summary>
    private static Version ReadAppConfig(out Version maxFirmware)
    {
      // defaults
      var minFirmware = Version.Parse("4.0.0.10");
      maxFirmware = Version.Parse("4.0.0.14");
      // 0x72 in hex is register 114, and 0708 is 1800.
      _address = Convert.ToInt32("0x72", 16);
      _valueToSet = Convert.ToUInt16("0708", 16);
      _enableCounterPatch = true;

      try
      {
        var minFirmwareString = ConfigurationManager.AppSettings["MinFirmware"];
        if (!string.IsNullOrEmpty(minFirmwareString))
        {
          minFirmware = Version.Parse(minFirmwareString);
        }

        var maxFirmwareString = ConfigurationManager.AppSettings["MaxFirmware"];
        if (!string.IsNullOrEmpty(maxFirmwareString))
        {
          maxFirmware = Version.Parse(maxFirmwareString);
        }

        // when the counter patch setting is given, it decides the value to set
        var enableCounterPatchReg = ConfigurationManager.AppSettings["EnableCounterPatch"];
        // Setting EnableCounterPatch returns early, so RegNumber and NewRegisterValue are ignored.
        // Any text other than true or false throws and is swallowed.
        if (!string.IsNullOrEmpty(enableCounterPatchReg))
        {
          _enableCounterPatch = Convert.ToBoolean(enableCounterPatchReg);
          _valueToSet = _enableCounterPatch ? (UInt16)1800 : (UInt16)34568; // 0x0708 or 0x8708
          return minFirmware;
        }

        var regNum = ConfigurationManager.AppSettings["RegNumber"];
        if (!string.IsNullOrEmpty(regNum))
        {
          _address = Convert.ToInt32(regNum, 16);
        }

        var regSetting = ConfigurationManager.AppSettings["NewRegisterValue"];
        if (!string.IsNullOrEmpty(regSetting))
        {
          // 0x8708 becomes 8708 and then 34568. A value above FFFF throws and is swallowed, which
          // keeps the default.
          if (regSetting.StartsWith("0x"))
          {
            regSetting = regSetting.Substring(2);
          }
          _valueToSet = Convert.ToUInt16(regSetting, 16);
        }
      }
      catch (Exception)
      {
      }

      return minFirmware;
    }
  };
}
