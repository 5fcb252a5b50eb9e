/*
 * Learns which protocol versions the peripheral supports by sending a version query through the
 * central router, then picks the version both sides will use. The query is tried up to five times,
 * and failures surface as BleCommandException. Resolution compares the peripheral's range with the
 * central's own supported range and throws ConnectionException when they do not overlap.
 */
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Central.Master;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;

namespace CyveZo.XPlatform.RemoteCommunication.Central.System
{
    internal class ProtocolVersionProvider : IProtocolVersionProvider
    {
        private readonly IRemoteChannelCentralRouter _remoteChannelCentralRouter;
        private readonly ILogger                  _logger;

        public ProtocolVersionInfo CentralSupportedProtocolVersions => SupportedProtocolVersion.ProtocolVersion;

        public ProtocolVersionProvider(IRemoteChannelCentralRouter remoteChannelCentralRouter, ILoggerFactory loggerFactory)
        {
            _remoteChannelCentralRouter   = remoteChannelCentralRouter ?? throw new ArgumentNullException(nameof(remoteChannelCentralRouter));
            // A missing logger factory falls back to a null logger, so later logging calls need no
            // null checks.
            _logger                    = loggerFactory == null ? new NullLoggerFactory().CreateLogger(nameof(ProtocolVersionProvider)) : loggerFactory.CreateLogger(nameof(ProtocolVersionProvider));
            _logger.Debug($"{nameof(ProtocolVersionProvider)} created");
        }

        public async Task<ProtocolVersionInfo> GetPeripheralSupportedProtocolVersions(TimeSpan timeout)
        {
            // The command carries a zero-to-zero placeholder range; the peripheral's range is read
            // from the response instead.
            var result = new ProtocolVersionInfo(0, 0);
            var getProtocolVersionSupportCommand = new GetSupportedProtocolVersionsCommand(){Versions = result};

            try
            {
                _logger.Debug($"Sending command {getProtocolVersionSupportCommand.CommandType} : {getProtocolVersionSupportCommand}");
                // Five attempts in total: an unsuccessful response and a timeout each use one, and
                // the first successful response returns at once.
                var retry = 5;

                while (retry > 0)
                {
                    try
                    {
                        var responseObj = await _remoteChannelCentralRouter.SendAsync<GetSupportedProtocolVersionsResponse>(getProtocolVersionSupportCommand, timeout).ConfigureAwait(false);
                        if (responseObj.IsSuccess())
                        {
                            return responseObj.Versions;
                        }

                        retry--;
                    }
                    catch (TimeoutException)
                    {
                        retry--;
                    }
                }
               
                // Unless BleCommandException derives from TimeoutException, this is caught by the
                // general handler below, logged and wrapped in a second BleCommandException.
                throw new BleCommandException("Get supported protocols failed after 5 retries");
            }
            catch (TimeoutException)
            {
                // Rethrow timeout
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and rethrown as BleCommandException, with the
                // original kept as the inner exception.
                _logger.Error(ex, $"CentralRouter SendAsync for command '{getProtocolVersionSupportCommand.CommandType}' threw exception: {ex.Message}");
                throw new BleCommandException($"CentralRouter SendAsync for command '{getProtocolVersionSupportCommand.CommandType}' threw exception: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Example: central 5 to 11 and peripheral 3 to 9 overlap, so the result is min(9, 11) = 9;
        /// a peripheral range of 2 to 4 fails the first check because 4 &lt; 5.
        /// </summary>
        public int ResolveHighestSupportProtocolVersion(ProtocolVersionInfo centralVersion, ProtocolVersionInfo peripheralVersion)
        {
            if (peripheralVersion.MaximumVersion < centralVersion.MinimumVersion)
            {
                var message = $"Incompatible protocol versions. Peripheral maximum version: {peripheralVersion.MaximumVersion} is less than central minimum version: {centralVersion.MinimumVersion}";
                _logger.Error(message);
                throw new ConnectionException(message);
            }

            if (peripheralVersion.MinimumVersion > centralVersion.MaximumVersion)
            {
                var message = $"Incompatible protocol versions. Peripheral minimum version: {peripheralVersion.MinimumVersion} is more than central maximum version: {centralVersion.MaximumVersion}";
                _logger.Error(message);
                throw new ConnectionException(message);
            }

            // Once the ranges overlap, the smaller maximum lies inside both ranges, provided each
            // range's minimum does not exceed its maximum.
            var result = Math.Min(peripheralVersion.MaximumVersion, centralVersion.MaximumVersion);

            _logger.Debug($"The highest support protocol version agreed upon is: {result}");

            return result;
        }
    }
}
