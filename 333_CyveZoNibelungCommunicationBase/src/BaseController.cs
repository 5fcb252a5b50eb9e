using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// The basic controller
    /// </summary>
    public abstract class BaseController
    {
        /// <summary>
        /// The logger is required, and every log call is gated on its level checks.
        /// </summary>
        private readonly NLog.Logger _logger;
        private readonly string _logPrefix;
        private readonly string _toString;
        /// <summary>
        /// The placeholders are filled once in the constructor, so the address and handle are fixed
        /// for the life of the controller.
        /// </summary>
        private const string PrefixFormat = "(#ADDRESS#, #HANDLE#): ";
        private const string DefaultToStringFormat = "#CONTROLLER# #ADDRESS#, Connection Handle: ConnectionHandle #HANDLE#";

        /// <summary>
        /// Gets the connection info.
        /// </summary>
        /// <value>
        /// The connection info.
        /// </value>
        protected IConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// Gets the connection handle.
        /// </summary>
        /// <value>
        /// The connection handle.
        /// </value>
        public ConnectionHandle ConnectionHandle => ConnectionInfo.ConnectionHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseController"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="connectionInfo">The connection info.</param>
        /// <exception cref="System.ArgumentNullException">
        /// connectionInfo
        /// or
        /// logger
        /// </exception>
        /// <exception cref="System.ArgumentException">Missing address</exception>
        protected BaseController(NLog.Logger logger, IConnectionInfo connectionInfo)
        {
            // Null checks run before any use, because the prefix and ToString text are built from
            // the address and handle.
            if (connectionInfo == null)
            {
                throw new System.ArgumentNullException(nameof(connectionInfo));
            }

            // The address is cast below to AddressWithoutType, so a null address is rejected here
            // rather than failing later.
            if (connectionInfo.Address == null)
            {
                throw new System.ArgumentException("Missing address", nameof(connectionInfo));
            }

            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));

            ConnectionInfo = connectionInfo;

            // This is a direct cast, so an address of any other type throws InvalidCastException
            // during construction.
            var address = ((global::Nibelung.Domain.AddressWithoutType)ConnectionInfo.Address).AddressBytesAsString();
            var handle = ConnectionInfo.ConnectionHandle.ToString();

            _logPrefix = PrefixFormat.Replace("#ADDRESS#", address).Replace("#HANDLE#", handle);
            // GetType() gives the runtime subclass name, so each derived controller shows its own
            // type name.
            _toString = DefaultToStringFormat.Replace("#ADDRESS#", address).Replace("#HANDLE#", handle)
                .Replace("#CONTROLLER#", GetType().Name);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is controller debug enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is controller debug enabled; otherwise, <c>false</c>.
        /// </value>
        protected bool IsControllerDebugEnabled => _logger.IsDebugEnabled;

        /// <summary>
        /// Logs the API call.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        protected void LogApiCall(string format, params object[] args)
        {
            // This path goes through the shared helper and does not add the connection prefix.
            ApiLoggingHelpers.LogApiCall(_logger, format, args);
        }

        /// <summary>
        /// Logs the API call.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void LogApiCall(string message)
        {
            ApiLoggingHelpers.LogApiCall(_logger, message);
        }

        /// <summary>
        /// Controllers the log trace.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        protected void ControllerLogTrace(string format, params object[] args)
        {
            // Checking the level first skips building the prefixed string when trace logging is
            // off.
            if (_logger.IsTraceEnabled)
            {
                // The prefix is joined to the format string itself, so any braces in the address
                // or handle text would be read as format items.
                _logger.Trace(_logPrefix + format, args);
            }
        }

        /// <summary>
        ///  Trace log with prefix
        /// </summary>
        /// <param name="exception">The exception to log</param>
        /// <param name="format">The format with exception information</param>
        /// <param name="args">The arguments to use for formatting</param>
        protected void ControllerLogTrace(System.Exception exception, string format, params object[] args)
        {
            if (_logger.IsTraceEnabled)
            {
                _logger.Trace(exception, _logPrefix + format, args);
            }
        }

        /// <summary>
        /// Controllers the log debug.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void ControllerLogDebug(string message)
        {
            if (_logger.IsDebugEnabled)
            {
                // This overload takes a message with no arguments, so it is logged as given,
                // without formatting arguments.
                _logger.Debug(_logPrefix + message);
            }
        }

        /// <summary>
        /// Controllers the log debug.
        /// </summary>
        /// <param name="format">The string.</param>
        /// <param name="args">The arguments.</param>
        protected void ControllerLogDebug(string format, params object[] args)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(_logPrefix + format, args);
            }
        }


        /// <summary>
        /// Debug log with prefix
        /// </summary>
        /// <param name="exception">The exception to log</param>
        /// <param name="format">The format</param>
        /// <param name="args">The arguments to use for formatting</param>
        protected void ControllerLogDebug(System.Exception exception, string format, params object[] args)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug(exception, _logPrefix + format, args);
            }
        }

        /// <summary>
        /// Controllers the log information.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        protected void ControllerLogInfo(string format, params object[] args)
        {
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(_logPrefix + format, args);
            }
        }

        /// <summary>
        /// Info log with prefix
        /// </summary>
        /// <param name="exception">The exception to log</param>
        /// <param name="format">The format with exception information</param>
        /// <param name="args">The arguments to use for formatting</param>
        protected void ControllerLogInfo(System.Exception exception, string format, params object[] args)
        {
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(exception, _logPrefix + format, args);
            }
        }

        /// <summary>
        /// Controllers the log warn.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        protected void ControllerLogWarn(string format, params object[] args)
        {
            if (_logger.IsWarnEnabled)
            {
                _logger.Warn(_logPrefix + format, args);
            }
        }

        /// <summary>
        /// Controllers the log warn.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        protected void ControllerLogWarn(System.Exception exception, string format, params object[] args)
        {
            if (_logger.IsWarnEnabled)
            {
                _logger.Warn(exception, _logPrefix + format, args);
            }
        }

        /// <summary>
        /// Controllers the log error.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        protected void ControllerLogError(string format, params object[] args)
        {
            if (_logger.IsErrorEnabled)
            {
                _logger.Error(_logPrefix + format, args);
            }
        }

        /// <summary>
        /// Controllers the log error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="format">The string.</param>
        /// <param name="args">The arguments.</param>
        protected void ControllerLogError(System.Exception exception, string format, params object[] args)
        {
            if (_logger.IsErrorEnabled)
            {
                _logger.Error(exception, _logPrefix + format, args);
            }
        }

        /// <summary>
        /// Controllers the log fatal.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        protected void ControllerLogFatal(string format, params object[] args)
        {
            if (_logger.IsFatalEnabled)
            {
                _logger.Fatal(_logPrefix + format, args);
            }
        }

        /// <summary>
        /// Controllers the log fatal.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="format">The string.</param>
        /// <param name="args">The arguments.</param>
        protected void ControllerLogFatal(System.Exception exception, string format, params object[] args)
        {
            if (_logger.IsFatalEnabled)
            {
                _logger.Fatal(exception, _logPrefix + format, args);
            }
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Returns the text cached at construction, so changes to the connection info after
            // construction are not shown.
            return _toString;
        }
    }
}
