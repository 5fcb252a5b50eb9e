/*
 * Pairs logging with throwing. Each method writes the message as an error through the injected
 * logger and then throws the Lola exception type that matches its name, attaching the given
 * exception as the inner one where an overload takes it. No method returns normally, so code after
 * a call runs only if the caller catches the exception.
 */
using System;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    internal class LolaExceptionHelper
    {
        private readonly ILogger _logger;

        public LolaExceptionHelper(ILogger logger)
        {
            _logger = logger;
        }

        public void LogThrowLolaException(string message)
        {
            _logger.Error(message);
            throw new LolaException(message);
        }

        public void LogThrowLolaException(Exception ex, string message)
        {
            // The log entry holds only the message; the inner exception's details go with the
            // thrown exception, not into the log.
            _logger.Error(message);
            throw new LolaException(message, ex);
        }

        public void LogThrowTimeoutException(string message)
        {
            _logger.Error(message);
            throw new LolaTimeoutException(message);
        }

        public void LogThrowTimeoutException(Exception ex, string message)
        {
            _logger.Error(message);
            throw new LolaTimeoutException(message, ex);
        }

        /// <summary>
        /// Passes Side.None together with the status code; the message-only overload below passes
        /// neither.
        /// </summary>
        public void LogThrowOperationException(LoLaStatusCode statusCode, string message)
        {
            _logger.Error(message);
            throw new LolaOperationException(Side.None, statusCode, message);
        }

        public void LogThrowOperationException(string message)
        {
            _logger.Error(message);
            throw new LolaOperationException(message);
        }

        public void LogThrowVersionException(string message)
        {
            _logger.Error(message);
            throw new LolaVersionException(message);
        }

        public void LogThrowInfoException(Exception ex, string message)
        {
            _logger.Error(message);
            throw new LolaInfoException(message, ex);
        }

        public void LogThrowCertificateException(string message)
        {
            _logger.Error(message);
            throw new LolaCertificateException(message);
        }

        public void LogThrowCertificateException(Exception ex, string message)
        {
            _logger.Error(message);
            throw new LolaCertificateException(message, ex);
        }
    }
}
