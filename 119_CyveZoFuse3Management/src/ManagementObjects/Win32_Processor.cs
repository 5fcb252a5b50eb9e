namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_Processor WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_Processor
    {
        public string? Name { get; set; }
        public uint NumberOfCores { get; set; }
        public uint NumberOfEnabledCore { get; set; }
        public uint NumberOfLogicalProcessors { get; set; }
        public uint MaxClockSpeed { get; set; }
    }
}
