/*
 * Collects other factories and, for each requested name, builds one logger from every factory and
 * wraps them in a MultiLogger. Factories must be added before CreateLogger, because loggers that
 * already exist do not see later additions.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.Logging
{
    public class MultiLoggerFactory : ILoggerFactory
    {
        private readonly List<ILoggerFactory> _logFactories;

        public MultiLoggerFactory()
        {
            _logFactories = new List<ILoggerFactory>();
        }

        public void Add(params ILoggerFactory[] factories)
        {
            if(factories == null)
            {
                throw new System.ArgumentNullException(nameof(factories));
            }

            _logFactories.AddRange(factories);
        }

        public ILogger CreateLogger(string loggerName)
        {
            if(loggerName == null)
            {
                throw new System.ArgumentNullException(nameof(loggerName));
            }

            // ToList runs each factory once and keeps the results, so the MultiLogger's repeated
            // enumeration does not create new loggers.
            var loggers = _logFactories.Select(l => l.CreateLogger(loggerName)).ToList();

            var logLevel = (loggers.Any()) ? loggers.Min(x => x.LogLevel) : LogLevel.Trace;
            return new MultiLogger(loggers, logLevel);
        }
    }
}
