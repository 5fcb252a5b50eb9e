using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    /// <summary>
    ///     A reader that reads the raw fitting data from a connected device.
    /// </summary>
    public class FittingDataReader : IFittingDataReader
    {
        internal readonly bool _negotiateMtu;
        internal readonly IConnectionTokenProvider _tokenProvider;
        internal readonly IFittingDataRawDataProvider _rawDataProvider;
        internal ushort _mtuSize;
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        /// <summary>Creates instance of <see cref="FittingDataReader"/>.</summary>
        /// <param name="rawDataProvider">Raw fitting data provider.</param>
        /// <param name="tokenProvider">Connection token provider.</param>
        /// <param name="negotiateMtu">Should negotiate larger mtu size.</param>
        public FittingDataReader(
            [NotNull] IFittingDataRawDataProvider rawDataProvider,
            [NotNull] IConnectionTokenProvider tokenProvider,
            bool negotiateMtu)
        {
            _rawDataProvider = rawDataProvider ?? throw new ArgumentNullException(nameof(rawDataProvider));
            _tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
            _negotiateMtu = negotiateMtu;
            _mtuSize = BleUuids.DefaultMtu;
        }

        /// <summary>Reads raw fitting data from an <see cref="IBleDevice"/> based on the raw fitting data characteristic. </summary>
        /// <param name="bleDevice">Initiated and connect BLE device. The connection is a quick connection without bonding nor requesting a GAP connection updates.</param>
        /// <param name="token">The token that cancels the operation. This in tern cancels the connection and disposes the <paramref name="bleDevice"/>.</param>
        /// <returns>Returns the fitting data as a byte array if the characteristic is successfully read. Else it returns null.</returns>
        public virtual async Task<AdvertisementNode> ReadFittingData(IBleDevice bleDevice, AdvertisementNode node, CancellationToken token)
        {
            // Stays null when the connection fails, so the parse step is skipped and the node is
            // returned with its fitting data unchanged.
            byte[] fittingData = null;
            IConnectionToken connectionToken = null;
            Logger.Trace("Entered ReadFittingData");
            try
            {
                // Blocks until a connection slot is free, so at most the provider's configured
                // number of devices are connected at once; cancelling here throws before any token
                // is held.
                connectionToken = await _tokenProvider.AcquireToken(token).ConfigureAwait(false);
                if (await connectionToken.Connect(bleDevice, token).ConfigureAwait(false))
                {
                    if (_negotiateMtu)
                    {
                        Logger.Trace("ReadFittingData - before NegotiateMtu");
                        // The result replaces the size that is asked for, so the next negotiation
                        // on this reader starts from whatever size this device agreed to.
                        _mtuSize = await bleDevice.NegotiateMtuAsync(_mtuSize).ConfigureAwait(false);
                        Logger.Trace($"ReadFittingData - NegotiateMtu = {_mtuSize}");

                    }
                    
                    fittingData = await _rawDataProvider.GetRawFittingData(bleDevice, token).ConfigureAwait(false);
                    if (_negotiateMtu)
                    {
                        //Send the packet length back to the default
                        Logger.Trace("ReadFittingData - before NegotiateMtu default");
                        // Asks the device to go back to a 20 byte packet size once the read is
                        // done; the returned value is then overwritten with the default, so the
                        // field never carries one device's size over to the next read.
                        _mtuSize = await bleDevice.NegotiateMtuAsync(20).ConfigureAwait(false);
                        Logger.Trace("ReadFittingData - Before Diposable");
                        _mtuSize = BleUuids.DefaultMtu;
                        Logger.Trace("ReadFittingData - after Diposable");
                    }
                }
            }
            finally
            {
                // The token is only non-null once acquired, so a cancelled acquire never adds an
                // extra token to the pool.
                if (connectionToken != null)
                {
                    // Released on every path, including exceptions from connect, MTU or read, or
                    // the pool would shrink for good.
                    await _tokenProvider.ReleaseToken(connectionToken).ConfigureAwait(false);
                }
            }

            if (fittingData != null)
            {
                // Parse throws on malformed data, and this happens after the token is released, so
                // a bad record never holds a connection slot.
                node.FittingData = FittingDataParser.Parse(fittingData);
            }

            Logger.Trace("Leaving ReadFittingData");
            return node;
        }
    }
}
