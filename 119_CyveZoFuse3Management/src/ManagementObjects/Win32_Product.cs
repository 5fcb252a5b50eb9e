namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_Product WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_Product
    {
        public string? Name { get; set; }
        public string? Version { get; set; }
        public string? InstallDate { get; set; }
        public string? InstallLocation { get; set; }
        public string? Vendor { get; set; }
    }
}
