using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Master
{
    /// <summary>
    /// A CommandManager class that uses CentralRouter to send commands.
    /// </summary>
    internal class CommandManager : ICommandManager, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IRemoteChannelCentralRouter _centralRouter;
        private readonly ICentralSettings _settings;
        public CommandManager(IRemoteChannelCentralRouter centralRouter, ILoggerFactory loggerFactory, ICentralSettings settings = null)
        {
            _centralRouter = centralRouter ?? throw new ArgumentNullException(nameof(centralRouter));
            // Null settings or a null logger factory fall back to defaults.
            _settings = settings ?? new DefaultCentralSettings();
            if (loggerFactory == null) loggerFactory = new NullLoggerFactory();
            _logger = loggerFactory.CreateLogger("CommandManager");
            _logger.Debug("CommandManager created");
        }

        /// <summary>
        /// Sends a command and return the associated CommandResponse
        /// </summary>
        /// <typeparam name="T">Type of response expected. This type must be derived from ResponseBase</typeparam>
        /// <param name="command">Command to send.</param>
        /// <returns>The command's response.</returns>
        public Task<T> SendAsync<T>(CommandBase command) where T : ResponseBase
        {
            // Checked here as well so a null command throws at the call itself, while the async
            // overload reports it through the returned task.
            if (command == null) throw new ArgumentNullException(nameof(command));
            return this.SendAsync<T>(command, _settings.CommandSendResponseTimeout);
        }

        /// <summary>
        /// Sends a command and return the associated CommandResponse
        /// </summary>
        /// <typeparam name="T">Type of response expected. This type must be derived from ResponseBase</typeparam>
        /// <param name="command">Command to send.</param>
        /// <param name="timeout">Time to wait for the response.</param>
        /// <returns>The command's response.</returns>
        public async Task<T> SendAsync<T>(CommandBase command, TimeSpan timeout) where T : ResponseBase
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            try
            {
                _logger.Debug($"Sending command {command.CommandType} : {command}");
                var response = await _centralRouter.SendAsync<T>(command, timeout).ConfigureAwait(false);

                // An error response is only warned about and still returned to the caller, not
                // turned into an exception.
                if (!response.IsSuccess())
                    _logger.Warn($"Error response received: {response}");

                return response;
            }
            catch (TimeoutException)
            {
                // Timeouts are rethrown without an error log; this catch must stay ahead of the
                // general one, or timeouts would be logged as failures.
                throw;
            }
            catch (Exception exc)
            {
                _logger.Error(exc, $"CentralRouter SendAsync for command '{command.CommandType}' threw exception: {exc.Message}");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing this manager also disposes the router passed in, so anything else
                // using that router loses it.
                _centralRouter?.Dispose();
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
