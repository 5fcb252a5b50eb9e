namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_VideoController WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_VideoController
    {
        public string? AdapterDACType { get; set; }
        public uint AdapterRAM { get; set; }
        public DateTime DriverDate { get; set; }
        public string? DriverVersion { get; set; }
        public string? Name { get; set; }
        public string? PNPDeviceID { get; set; }
        public string? VideoModeDescription { get; set; }
        public string? VideoProcessor { get; set; }
    }
}
