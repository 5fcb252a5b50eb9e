namespace CyveZo.Fuse3.Management.ManagementObjects
{
    /// <summary>
    /// The Win32_OperatingSystem WMI class: each property is filled from the WMI property of the same name.
    /// </summary>
    public class Win32_OperatingSystem
    {
        public string? Caption { get; set; }
        public string? CountryCode { get; set; }
        public ulong FreePhysicalMemory { get; set; }
        public ulong FreeSpaceInPagingFiles { get; set; }
        public ulong FreeVirtualMemory { get; set; }
        public DateTime InstallDate { get; set; }
        public DateTime LastBootUpTime { get; set; }
        public string? OSArchitecture { get; set; }
        public uint OSLanguage { get; set; }
        public ulong TotalVirtualMemorySize { get; set; }
        public ulong TotalVisibleMemorySize { get; set; }
        public string? Version { get; set; }
    }
}
