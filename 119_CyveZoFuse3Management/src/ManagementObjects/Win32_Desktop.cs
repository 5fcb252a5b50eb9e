namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_Desktop WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_Desktop
    {
        public string? Name { get; set; }
    }
}
