using System;
using System.Globalization;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Windows;

namespace CyveZo.Ratatosk.Communication
{
  /// <summary>
  /// Finds the SpeedLink programmers present: the device interfaces of the SpeedLink driver's
  /// class, which the setting DeviceInterfaceClass of CyveZo.Ratatosk.Communication.SpeedLink names.
  /// </summary>
  public class SpeedLinkEnumerator : CommunicationDeviceWindowsEnumerator<SpeedLink>
  {
    private static readonly Logger Logger = LogManager.GetLogger("Communication.LowLevel");

    private readonly object enumerateLock = new object();

    protected override Guid DeviceClassId =>
      Guid.TryParse(RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication.SpeedLink", "DeviceInterfaceClass", string.Empty), out var classId)
        ? classId
        : Guid.Empty;

    protected override string[] VendorIds => null;

    public override void EnumerateDevices()
    {
      lock (this.enumerateLock)
      {
        this.Clear();
        try
        {
          var devInfo = this.GetDeviceInfo();
          try
          {
            foreach (var path in this.GetDevicePaths(devInfo))
            {
              var instance = this.DevicePaths.Count.ToString(CultureInfo.InvariantCulture);
              this.DevicePaths.Add(path);
              this._deviceIds.Add(new CommunicationDeviceId("SpeedLink", instance, path));
            }
          }
          finally
          {
            UnsafeNativeMethods.SetupDiDestroyDeviceInfoList(devInfo);
          }
        }
        catch (CommunicationException ex)
        {
          Logger.Warn(ex, "W SpeedLink enumeration failed: {0}", ex.Message);
        }
      }
    }

    public override CommunicationDevice CreateDevice(CommunicationDeviceId deviceId)
    {
      return new SpeedLink(deviceId.InstanceName);
    }

    /// <summary>
    /// Whether the device path is among the SpeedLinks present now.
    /// </summary>
    public bool IsSpeedLinkThere(string devicePath)
    {
      this.EnumerateDevices();
      return this.DevicePaths.Any(path => string.Equals(path, devicePath, StringComparison.OrdinalIgnoreCase));
    }
  }
}
