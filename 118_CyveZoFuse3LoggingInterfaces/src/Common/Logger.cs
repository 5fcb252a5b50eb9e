/*
 * Defines a LogCategory severity scale, rising from Trace (-1) to Exception (3), and shared
 * constants for a "::" tag string and timestamped log file names.
 */
namespace CyveZo.Fuse3.Logging.Interfaces.Common
{
    public enum LogCategory
    {
        Trace = -1,
        Debug = 0,
        Info = 1,
        Warn = 2,
        Exception = 3
    }

    public static class LogCommon
    {
        public const string Tags = "::";
        public const string FileNamePrefix = "JALLERIX_";
        public const string FileNameExtension = "log";
        public const string FileNameFormat = "yyyy-MM-dd HH.mm.ss";
    }
}
