using System;
using System.IO;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces.Common;
using CyveZo.Fuse3.Logging.Interfaces.Extensions;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace CyveZo.Fuse3.Logging
{
    /// <summary>
    /// The program's logger: writes each entry through NLog to a dated file in the temp folder,
    /// unless an NLog configuration is already loaded, and reports each logged exception.
    /// </summary>
    public sealed class CyveZoLogger : ICyveZoLogger
    {
        private static readonly Lazy<CyveZoLogger> _Instance = new Lazy<CyveZoLogger>(() => new CyveZoLogger());

        private readonly NLog.Logger _Logger;

        private CyveZoLogger()
        {
            if (LogManager.Configuration == null)
            {
                var config = new LoggingConfiguration();
                var file = new FileTarget("file")
                {
                    FileName = Path.Combine(Path.GetTempPath(), $"{LogCommon.FileNamePrefix}{DateTime.Now.ToString(LogCommon.FileNameFormat)}.{LogCommon.FileNameExtension}")
                };
                config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, file);
                LogManager.Configuration = config;
            }

            _Logger = LogManager.GetLogger("JALLERIX");
        }

        public static CyveZoLogger Instance => _Instance.Value;

        public string Brand { get; set; }

        public event EventHandler<EventArgs<Exception>> ExceptionLogged;

        public void Log(string message, Category category = Category.Info)
        {
            _Logger.Log(category.ToLogLevel(), message);
        }

        public void Log(string tag, string message, Category category)
        {
            _Logger.Log(category.ToLogLevel(), $"{tag}{LogCommon.Tags}{message}");
        }

        public void LogException(Exception ex)
        {
            _Logger.Error(ex);
            ExceptionLogged?.Invoke(this, new EventArgs<Exception>(ex));
        }

        public void LogXPlatformException(Exception ex)
        {
            LogException(ex);
        }

        public void WebLog(string message, string className, Category category)
        {
            Log(className, message, category);
        }

        public void Dispose()
        {
            LogManager.Flush();
        }
    }
}
