namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_TimeZone WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_TimeZone
    {
        public int Bias { get; set; }
        public string? Caption { get; set; }
    }
}
