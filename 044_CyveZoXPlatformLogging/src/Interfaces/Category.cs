namespace CyveZo.XPlatform.Logging.Interfaces
{
    /// <summary>
    /// The category a message is logged under.
    /// </summary>
    public enum Category
    {
        TRACE,
        DEBUG,
        INFO,
        WARNING,
        EXCEPTION,
        Trace,
        Debug,
        Diagnostic,
        Info,
        Information,
        InfoBusiness,
        Message,
        Normal,
        Warn,
        Warning,
        Error,
        Exception,
        AccessLayer,
        CommunicationDevice,
        Continuous,
        Fuse2DAL,
        HandsFree,
        OpenRatatoskTrace,
        Operational,
        Scheduled,
        StartUpShutDown,
        Test,
        TimeLog,
        TraceMajorEvent,
        UI,
        UserInteraction,
        Shared,
        Action,
        Event,
        Log,
        Audit,
    }
}
