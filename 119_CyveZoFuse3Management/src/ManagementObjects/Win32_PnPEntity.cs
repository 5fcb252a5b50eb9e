namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_PnPEntity WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_PnPEntity
    {
        public string? Manufacturer { get; set; }
        public string? Name { get; set; }
        public string? PNPClass { get; set; }
        public string? PNPDeviceID { get; set; }
        public string? Status { get; set; }
    }
}
