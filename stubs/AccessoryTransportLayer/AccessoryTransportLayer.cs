// Stand-in for the Windows USB transport of the accessories: finds the attached device by its
// interface GUID (or vendor and product id) and exchanges one report at a time with it. The device
// behind it is the simulated C4 charger (SimulatedCharger).
using System;

namespace ApolloInterface
{
  public class AccessoryTransportLayer
  {
    private readonly string vid;
    private readonly string pid;
    private readonly string devicePath;
    private SimulatedCharger device;
    private byte[] reply;

    public AccessoryTransportLayer(string vid, string pid, Guid guid)
    {
      this.vid = vid;
      this.pid = pid;
    }

    public AccessoryTransportLayer(string devicePath)
    {
      this.devicePath = devicePath;
    }

    public static string[] FindDevices(Guid guid)
    {
      var charger = SimulatedCharger.Attached;
      return (charger != null && charger.InterfaceGuid == guid) ? new[] { charger.DevicePath } : new string[0];
    }

    private SimulatedCharger Find()
    {
      var charger = SimulatedCharger.Attached;
      if (charger == null || !charger.IsPresent)
        return null;

      if (devicePath != null)
        return string.Equals(devicePath, charger.DevicePath, StringComparison.OrdinalIgnoreCase) ? charger : null;

      return (string.Equals(vid, charger.Vid, StringComparison.OrdinalIgnoreCase) && string.Equals(pid, charger.Pid, StringComparison.OrdinalIgnoreCase)) ? charger : null;
    }

    public bool IsAccessoryAttached()
    {
      return Find() != null;
    }

    public bool Open()
    {
      device = Find();
      return device != null;
    }

    public bool Close()
    {
      device = null;
      reply = null;
      return true;
    }

    /// <summary>
    /// Sends one report; the device's answer waits for Read and is dropped by the next Write.
    /// </summary>
    public bool Write(byte[] payload)
    {
      if (device == null || !device.IsPresent || payload == null)
        return false;

      reply = device.Transfer(payload);
      return true;
    }

    public byte[] Read()
    {
      var result = reply;
      reply = null;
      return result;
    }
  }
}
