namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_NetworkAdapter WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_NetworkAdapter
    {
        public string? AdapterType { get; set; }
        public string? MACAddress { get; set; }
        public string? Manufacturer { get; set; }
        public string? Name { get; set; }
        public string? PNPDeviceID { get; set; }
        public ulong Speed { get; set; }
    }
}
