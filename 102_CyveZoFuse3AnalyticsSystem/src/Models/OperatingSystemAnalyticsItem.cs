using System;

namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class OperatingSystemAnalyticsItem
    {
        public string? Caption { get; set; }
        public string? CountryCode { get; set; }
        public string? FreePhysicalMemory { get; set; }
        public string? FreeSpaceInPagingFiles { get; set; }
        public string? FreeVirtualMemory { get; set; }
        public DateTime InstallDate { get; set; }
        public DateTime LastBootUpTime { get; set; }
        public string? OSArchitecture { get; set; }
        public uint OSLanguage { get; set; }
        public string? TotalVirtualMemorySize { get; set; }
        public string? TotalVisibleMemorySize { get; set; }
        public string? Version { get; set; }
    }
}
