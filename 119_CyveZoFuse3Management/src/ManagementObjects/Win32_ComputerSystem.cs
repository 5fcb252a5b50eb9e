namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_ComputerSystem WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_ComputerSystem
    {
        public string? DNSHostName { get; set; }
        public string? Manufacturer { get; set; }
        public string? Model { get; set; }
        public string? Name { get; set; }
        public string? SystemFamily { get; set; }
        public string? SystemSKUNumber { get; set; }
    }
}
