namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_USBController WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_USBController
    {
        public string? Name { get; set; }
    }
}
