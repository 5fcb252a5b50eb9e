namespace CyveZo.Fuse3.Analytics.System.Models
{
    public class ProcessorAnalyticsItem
    {
        public string? Name { get; set; }
        public uint NumberOfCores { get; set; }
        public uint NumberOfEnabledCore { get; set; }
        public uint NumberOfLogicalProcessors { get; set; }
        public string? MaxClockSpeed { get; set; }
    }
}
