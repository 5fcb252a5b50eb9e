namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_NetworkAdapterConfiguration WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_NetworkAdapterConfiguration
    {
        public string? Description { get; set; }
        public string[]? IPAddress { get; set; }
        public string? MACAddress { get; set; }
    }
}
