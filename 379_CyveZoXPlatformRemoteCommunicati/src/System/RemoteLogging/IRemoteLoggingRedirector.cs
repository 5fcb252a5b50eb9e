using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.RemoteCommunication.Central.System.RemoteLogging
{
    /// <summary>
    /// Writes the peripheral's log messages locally and sets the peripheral's log levels.
    /// </summary>
    public interface IRemoteLoggingRedirector : IDisposable
    {
        bool ShowExceptionStackTrace { get; set; }

        Task ConfigureRemoteLogging(LogLevel logLevel);

        Task ConfigureRemoteLogging(LogLevel logLevel, string loggerNameFilter);

        Task ConfigureRemoteLogging(params RemoteLoggingConfig[] remoteLoggingConfigs);
    }
}
