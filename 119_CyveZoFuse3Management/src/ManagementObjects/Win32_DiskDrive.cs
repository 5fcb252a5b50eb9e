namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_DiskDrive WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_DiskDrive
    {
        public string? Caption { get; set; }
        public string? DeviceID { get; set; }
        public string? InterfaceType { get; set; }
        public string? Name { get; set; }
        public string? PNPDeviceID { get; set; }
        public ulong Size { get; set; }
        public string? Status { get; set; }
    }
}
