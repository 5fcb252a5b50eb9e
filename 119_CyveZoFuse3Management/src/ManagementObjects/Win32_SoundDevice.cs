namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_SoundDevice WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_SoundDevice
    {
        public string? Name { get; set; }
        public string? PNPDeviceID { get; set; }
        public string? Status { get; set; }
    }
}
