/*
 * Creates a WebLogger for each category name, all writing to the one host logger passed in.
 * Dispose has nothing to release.
 */
using Microsoft.Extensions.Logging;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse3.WebHost
{
    internal class WebLoggingProvider : ILoggerProvider
    {
        private readonly ICyveZoLogger _JallerixLogger;

        public WebLoggingProvider(ICyveZoLogger jallerixLogger)
        {
            _JallerixLogger = jallerixLogger;
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new WebLogger(_JallerixLogger, categoryName);
        }

        public void Dispose()
        {
        }
    }
}
