/*
 * Configures log4net in code rather than from a config file. A single size-rolling file appender
 * under the common application data folder becomes the only appender on the root logger, which
 * accepts every level. Program calls it before taking any logger.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;

namespace ModuleApiService
{
    public class Log4NetConfig
    {
        public static void ConfigureLogging()
        {
            // Timestamps are written in UTC as ISO 8601, and %property{port} prints a context
            // property named port.
            var pattern = new PatternLayout
            {
                ConversionPattern = "%utcdate{ISO8601} %-5level [%t] (%property{port}) : %message%newline"
            };
            pattern.ActivateOptions();

            // The file rolls at 10 MB and two backups are kept. MinimalLock holds the file open
            // only while writing.
            var roller = new RollingFileAppender
            {
                Name = "RollingFileAppender",
                File = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Privevex", "Noah", "Logs", "ModuleApiService.log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 2,
                MaximumFileSize = "10MB",
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = pattern
            };
            roller.ActivateOptions();

            // Setup the root logger with the rolling file appender
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            // Clearing first keeps a repeated call from adding a second appender.
            hierarchy.Root.RemoveAllAppenders();
            hierarchy.Root.Level = Level.All;
            hierarchy.Root.AddAppender(roller);

            hierarchy.Configured = true;
        }
    }
}
