using System;

namespace CyveZo.XPlatform.Logging.Interfaces
{
    /// <summary>
    /// Logger contract that takes a category with each message; the host hands in the implementation.
    /// </summary>
    public interface ILogger
    {
        void Log(string message, Category category = Category.Info);

        void Log(string tag, string message, Category category);

        void LogException(Exception ex);
    }
}
