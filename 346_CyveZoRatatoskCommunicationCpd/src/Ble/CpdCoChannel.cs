using System.IO;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble
{
    /// <summary>
    /// CoChannel implementation for CPD CoC devices
    /// </summary>
    internal sealed class CpdCoChannel : ICoChannel
    {
        private readonly global::Nibelung.CPD.Device.COC.ICoChannel _coChannel;
        private readonly CpdReadStream _readStream;
        private readonly CpdWriteStream _writeStream;

        /// <summary>
        /// Constructor for CPD CoCDevice
        /// </summary>
        /// <param name="device"></param>
        /// <param name="cpdDevice"></param>
        /// <param name="psm">The PSM that will be opened.</param>
        public CpdCoChannel(IBleDevice device, global::Nibelung.CPD.Device.IBleDevice cpdDevice, int psm)
        {
            this.Device = device;
            this.Psm = psm;
            // The channel is opened on the given PSM with the fixed arguments 256 and 65535, both
            // cast to ushort. A psm outside 0..65535 is truncated by the cast and is not rejected.
            this._coChannel = cpdDevice.CreateCoChannel((ushort)psm, (ushort)256, (ushort)65535);
            // Both streams wrap the same channel. The read stream subscribes to data events and
            // the write stream subscribes to disconnect events.
            this._readStream = new CpdReadStream(_coChannel);
            this._writeStream = new CpdWriteStream(_coChannel);
        }

        public IBleDevice Device { get; }
        public int Psm { get; }

        public Stream InputStream => this._readStream;
        public Stream OutputStream => this._writeStream;

        /// <inheritdoc/>
        public System.Threading.Tasks.Task Close()
        {
            // Close streams
            this._readStream?.Dispose();
            this._writeStream?.Dispose();

            // Close channel
            this._coChannel.Close();

            // Return a dummy task. The underlying nibelung framework does not yet support async, and this function is not actually doing anything async.
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Dispose and Close share one path, so disposing the channel also disposes both streams.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
    }
}
