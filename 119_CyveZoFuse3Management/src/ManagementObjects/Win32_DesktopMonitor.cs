namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_DesktopMonitor WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_DesktopMonitor
    {
        public string? Name { get; set; }
    }
}
