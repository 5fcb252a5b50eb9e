/*
 * Adapts the framework's ILogger to the host logger, so messages from web components reach the
 * host log tagged with the logger's category name. Every level reports as enabled, and each
 * message is written with its level mapped to the host's categories.
 */
using Microsoft.Extensions.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using System;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;
using IMSCategory = Microsoft.Extensions.Logging.LogLevel;

namespace CyveZo.Fuse3.WebHost
{
    public class WebLogger : ILogger
    {
        private readonly ICyveZoLogger _jallerixLogger;
        private readonly string _categoryName;

        public WebLogger(ICyveZoLogger jallerixLogger, string categoryName)
        {
            _jallerixLogger = jallerixLogger;
            _categoryName = categoryName;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(IMSCategory logLevel)
        {
            return true;
        }

        public void Log<TState>(IMSCategory logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (formatter == null)
            {
                throw new ArgumentNullException(nameof(formatter));
            }

            // The formatter turns the state and exception into text. An empty message with no
            // exception is dropped, but an exception with empty text is still written.
            string message = formatter(state, exception);

            if (string.IsNullOrEmpty(message) && exception == null)
            {
                return;
            }

            // The event id's name follows after a space, so a message with no event name ends in a
            // trailing space. Only the formatted text is passed on, not the exception object.
            _jallerixLogger.WebLog($"{message} {eventId.Name}", _categoryName, GetCategory(logLevel));
        }
        private Category GetCategory(IMSCategory logLevel)
        {
            // Critical folds into Error, and None or any unknown level becomes Trace. For example,
            // Warning maps to Warn.
            return logLevel switch
            {
                IMSCategory.Trace => Category.Trace,
                IMSCategory.Debug => Category.Debug,
                IMSCategory.Information => Category.Info,
                IMSCategory.Warning => Category.Warn,
                IMSCategory.Error => Category.Error,
                IMSCategory.Critical => Category.Error,
                IMSCategory.None => Category.Trace,
                _ => Category.Trace
            };
        }
    }
}
