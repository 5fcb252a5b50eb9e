using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{

    /// <summary>
    ///     A reader that reads the raw fitting data and the device model from a connected device.
    /// </summary>
    public class FittingDataAndDeviceModelReader : FittingDataReader
    {
        private readonly IDeviceModelProvider _readDeviceModelProvider;

        /// <summary>Creates instance of <see cref="FittingDataAndDeviceModelReader"/>.</summary>
        /// <param name="rawDataProvider">Raw fitting data provider.</param>
        /// <param name="deviceModelProvider">Device model provider.</param>
        /// <param name="tokenProvider">Connection token provider.</param>
        /// <param name="negotiateMtu">Should negotiate larger mtu size.</param>
        public FittingDataAndDeviceModelReader(
            [NotNull] IFittingDataRawDataProvider rawDataProvider,
            [NotNull] IDeviceModelProvider deviceModelProvider,
            [NotNull] IConnectionTokenProvider tokenProvider,
            bool negotiateMtu)
            : base(rawDataProvider, tokenProvider, negotiateMtu)
        {
            _readDeviceModelProvider = deviceModelProvider ?? throw new ArgumentNullException(nameof(deviceModelProvider));
        }

        /// <summary>Reads raw fitting data and device model from an <see cref="IBleDevice"/> based on the raw fitting data characteristic and the device model characteristic.</summary>
        /// <param name="device">Initiated and connect BLE device. The connection is a quick connection without bonding nor requesting a GAP connection updates.</param>
        /// <param name="node">The advertisement node.</param>
        /// <param name="token">The token that cancels the operation. This in tern cancels the connection and disposes the <paramref name="device"/>.</param>
        /// <returns>Returns the fitting data and device model as byte arrays if the characteristics are successfully read. Else it returns null.</returns>
        public override async Task<AdvertisementNode> ReadFittingData(IBleDevice device, AdvertisementNode node, CancellationToken token)
        {
            // The base releases its connection token before this runs, so the model read below
            // happens outside the connection limit.
            node = await base.ReadFittingData(device, node, token).ConfigureAwait(false);
            // Runs even when the fitting data read failed, so the provider has to cope with a
            // device that is not connected.
            var modelData = await _readDeviceModelProvider.GetRawDeviceModel(device, token).ConfigureAwait(false);
            var data = modelData?.ToArray();
            // Bytes are decoded as UTF-8; a missing model leaves DeviceModel null rather than an
            // empty string.
            node.DeviceModel = data == null ? null : Encoding.UTF8.GetString(data);
            
            return node;
        }
    }
}
