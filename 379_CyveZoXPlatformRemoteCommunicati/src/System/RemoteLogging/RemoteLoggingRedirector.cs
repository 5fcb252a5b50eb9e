/*
 * Writes log messages carried by MessageLoggedEvent to local loggers, and sends commands that set
 * which logger names and levels the remote side reports. Each event is handled on its own
 * thread-pool task. The task finds or creates a local logger of the same name under a lock, then
 * writes the message, with the remote exception attached as an exception object or appended as
 * text. ConfigureRemoteLogging packs filter/level pairs into one command and throws unless the
 * response reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Central.Master;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging;

namespace CyveZo.XPlatform.RemoteCommunication.Central.System.RemoteLogging
{
    public class RemoteLoggingRedirector : IRemoteLoggingRedirector, IDisposable
    {
        private readonly object _lock = new object();
        private readonly ICommandManager _commandManager;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IDispatcher _eventDispatcher;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds one local logger per remote logger name, compared ordinally, so names differing
        /// only in case get separate loggers; entries are never removed.
        /// </summary>
        private readonly Dictionary<string, ILogger> _remoteLoggerByLoggerName;

        /// <summary>
        /// Set to true in the constructor; when false, remote stack traces are dropped and only the
        /// exception message is appended to the text.
        /// </summary>
        public bool ShowExceptionStackTrace { get; set; }

        /// <summary>
        /// Carries a remote message and stack trace into a local exception object; StackTrace is
        /// overridden because an exception that was never thrown has none of its own.
        /// </summary>
        private sealed class RemoteCustomLogException : Exception
        {
            public RemoteCustomLogException(string message, string stackTrace) : base(message ?? String.Empty)
            {
                StackTrace = stackTrace ?? String.Empty;
            }

            public override string StackTrace { get; }
        }

        public RemoteLoggingRedirector(ICommandManager commandManager, ILoggerFactory loggerFactory, IDispatcher eventDispatcher)
        {
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _eventDispatcher = eventDispatcher ?? throw new ArgumentNullException(nameof(eventDispatcher));

            _remoteLoggerByLoggerName = new Dictionary<string, ILogger>(StringComparer.Ordinal);

            _logger = loggerFactory.CreateLogger("RemoteLoggingRedirector");

            eventDispatcher.RegisterManagerEventListener<MessageLoggedEvent>(MessageLoggedListener);

            ShowExceptionStackTrace = true;
        }

        private Task MessageLoggedListener(object sender, MessageLoggedEvent args)
        {
            // Each event gets its own task, so two messages can be written concurrently and their
            // order is not guaranteed.
            return Task.Run(() =>
            {
                ILogger remoteLogger;
                string loggerName = args.LoggerName;
                                
                string logMessage = args.LogMessage;

                // The lock covers only the lookup and insert, so concurrent events create at most
                // one logger per name; writing happens outside it.
                lock (_lock)
                {
                    if (!_remoteLoggerByLoggerName.TryGetValue(loggerName, out remoteLogger))
                    {
                        remoteLogger = _loggerFactory.CreateLogger(loggerName);
                        _remoteLoggerByLoggerName.Add(loggerName, remoteLogger);
                    }
                }

                // Example: with the flag true, message "x", exception message "boom" and a
                // nonempty trace, the logger gets "x" plus the custom exception. With the flag
                // false it gets "x\nExceptionMessage: boom" and no exception object. An empty
                // trace always takes the text path.
                if (ShowExceptionStackTrace == true && String.IsNullOrEmpty(args.ExceptionStackTrace) == false)
                {
                    var remoteCustomException = new RemoteCustomLogException(args.ExceptionMessage, args.ExceptionStackTrace);

                    remoteLogger.WriteLog(args.LogLevel, remoteCustomException, logMessage);
                }

                else
                {
                    if (String.IsNullOrEmpty(args.ExceptionMessage) == false)
                    {
                        logMessage += "\nExceptionMessage: " + args.ExceptionMessage;
                    }

                    remoteLogger.WriteLog(args.LogLevel, logMessage);
                }
            });
        }

        public Task ConfigureRemoteLogging(LogLevel logLevel)
        {
            return ConfigureRemoteLogging(logLevel, "*");
        }

        public Task ConfigureRemoteLogging(LogLevel logLevel, string loggerNameFilter)
        {
            return ConfigureRemoteLogging(new RemoteLoggingConfig(loggerNameFilter, logLevel));
        }

        /// <summary>
        /// Sends one command holding all pairs, and an empty array still sends a command. A null or
        /// unsuccessful response becomes BleCommandException; that error, or any failure from
        /// sending, is logged and rethrown unchanged.
        /// </summary>
        public async Task ConfigureRemoteLogging(params RemoteLoggingConfig[] remoteLoggingConfigs)
        {
            var remoteLoggingParameters = remoteLoggingConfigs.Select(config => new RemoteLoggingParameter(config.LoggerNameFilter, config.LogLevel)).ToArray();
            var command = new ConfigureRemoteLoggingCommand(remoteLoggingParameters);

            try
            {
                var response = await _commandManager.SendAsync<ConfigureRemoteLoggingResponse>(command).ConfigureAwait(false);

                if (response == null || response.IsSuccess() == false)
                {
                    throw new BleCommandException("ConfigureRemoteLogging failed");
                }

                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug($"Remote Logging Configured:\r\n  {command}");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "ConfigureRemoteLogging failed");
                throw;
            }
        }

        #region IDisposable

        /// <summary>
        /// Only the manager-level listener is removed; cached loggers are kept.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _eventDispatcher.UnregisterManagerEventListener<MessageLoggedEvent>();
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
