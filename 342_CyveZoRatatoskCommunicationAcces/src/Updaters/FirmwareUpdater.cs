using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.Accessories.Ble.Updaters
{
    /// <summary>
    /// Writes an accessory update package to a connected accessory.
    /// </summary>
    public interface IFirmwareUpdater
    {
        event EventHandler<ProgressEventArgs> OnProgress;

        Task WriteImageAsync(IBleDevice device, AccessoryUpdatePackage package, FirmwareUpdaterOptions options);
    }

    public class FirmwareUpdaterException : Exception
    {
        public FirmwareUpdaterException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class FirmwareUpdaterTimeoutException : FirmwareUpdaterException
    {
        public FirmwareUpdaterTimeoutException(string message) : base(message)
        {
        }
    }

    public class FirmwareUpdaterInvalidCertificateException : FirmwareUpdaterException
    {
        public FirmwareUpdaterInvalidCertificateException(string message) : base(message)
        {
        }
    }

    public class FirmwareUpdaterInvalidChunkDataException : FirmwareUpdaterException
    {
        public FirmwareUpdaterInvalidChunkDataException(string message) : base(message)
        {
        }
    }

    public class FirmwareUpdaterCertificateException : FirmwareUpdaterException
    {
        public FirmwareUpdaterCertificateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Sends the certificate to the accessory service, then the image chunks the way the subclass
    /// transports them, and boots the accessory when the options ask for it. The whole write must
    /// end within the accessory timeout.
    /// </summary>
    public abstract class FirmwareUpdater : IFirmwareUpdater
    {
        protected FirmwareUpdater(ILogger logger)
        {
            Logger = logger;
        }

        protected ILogger Logger { get; }

        public event EventHandler<ProgressEventArgs> OnProgress;

        public async Task WriteImageAsync(IBleDevice device, AccessoryUpdatePackage package, FirmwareUpdaterOptions options)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (package == null) throw new ArgumentNullException(nameof(package));
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (package.Certificate == null || package.Certificate.Length == 0)
                throw new FirmwareUpdaterInvalidCertificateException("The package holds no certificate");
            if (package.FirmwareChunks == null || package.FirmwareChunks.Count == 0 || package.FirmwareChunks.Any(c => c == null || c.Length == 0))
                throw new FirmwareUpdaterInvalidChunkDataException("The package holds an empty firmware chunk");

            Logger?.Debug($"Writing accessory image {package.Version} ({options})");
            var write = WriteAsync(device, package, options);
            if (await Task.WhenAny(write, Task.Delay(options.AccessoryTimeout)).ConfigureAwait(false) != write)
                throw new FirmwareUpdaterTimeoutException($"The accessory update did not end within {options.AccessoryTimeout}");
            await write.ConfigureAwait(false);
        }

        private async Task WriteAsync(IBleDevice device, AccessoryUpdatePackage package, FirmwareUpdaterOptions options)
        {
            var service = (await device.DiscoverServices(AccessoryUuids.AccessoryServiceUuid).ConfigureAwait(false)).FirstOrDefault()
                ?? throw new FirmwareUpdaterGattException($"Accessory service not found ({AccessoryUuids.AccessoryServiceUuid})");

            var certificate = await service.DiscoverCharacteristic("WriteCertificate", AccessoryUuids.WriteCertificateUuid).ConfigureAwait(false);
            try
            {
                await certificate.Write(package.Certificate, false).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new FirmwareUpdaterCertificateException("The accessory did not take the certificate", ex);
            }
            RaiseProgress(0, "Certificate written");

            await WriteChunksAsync(device, service, package).ConfigureAwait(false);

            if (options.BootAfterUpgrade)
            {
                await new ControlPoint(service).Boot().ConfigureAwait(false);
            }
            RaiseProgress(1, "Image written");
        }

        /// <summary>
        /// Sends every chunk in order; call ChunkWritten after each.
        /// </summary>
        protected abstract Task WriteChunksAsync(IBleDevice device, IBleService service, AccessoryUpdatePackage package);

        protected void ChunkWritten(int index, int count)
        {
            RaiseProgress((double)(index + 1) / (count + 1), $"Chunk {index + 1} of {count} written");
        }

        private void RaiseProgress(double progress, string text)
        {
            OnProgress?.Invoke(this, new ProgressEventArgs(progress, text));
        }
    }

    /// <summary>
    /// Writes each chunk to the image characteristic.
    /// </summary>
    public class FirmwareUpdaterGatt : FirmwareUpdater
    {
        public FirmwareUpdaterGatt(ILogger logger) : base(logger)
        {
        }

        protected override async Task WriteChunksAsync(IBleDevice device, IBleService service, AccessoryUpdatePackage package)
        {
            var image = await service.DiscoverCharacteristic("WriteImage", AccessoryUuids.WriteImageUuid).ConfigureAwait(false);
            for (var i = 0; i < package.FirmwareChunks.Count; i++)
            {
                await image.Write(package.FirmwareChunks[i], false).ConfigureAwait(false);
                ChunkWritten(i, package.FirmwareChunks.Count);
            }
        }
    }

    /// <summary>
    /// Reads the channel's PSM from its characteristic and streams the chunks over that channel.
    /// </summary>
    public class FirmwareUpdaterCoC : FirmwareUpdater
    {
        public FirmwareUpdaterCoC(ILogger logger) : base(logger)
        {
        }

        protected override async Task WriteChunksAsync(IBleDevice device, IBleService service, AccessoryUpdatePackage package)
        {
            var psmCharacteristic = await service.DiscoverCharacteristic("Psm", AccessoryUuids.PsmUuid).ConfigureAwait(false);
            psmCharacteristic.MustSupport_Read("Psm");
            var psmBytes = await psmCharacteristic.Read().ConfigureAwait(false);
            if (psmBytes == null || psmBytes.Length < 2)
                throw new FirmwareUpdaterGattException("'Psm' characteristic holds no PSM");

            var channel = await device.CreateCoChannel(BitConverter.ToUInt16(psmBytes, 0)).ConfigureAwait(false);
            try
            {
                for (var i = 0; i < package.FirmwareChunks.Count; i++)
                {
                    await channel.OutputStream.WriteAsync(package.FirmwareChunks[i], 0, package.FirmwareChunks[i].Length).ConfigureAwait(false);
                    ChunkWritten(i, package.FirmwareChunks.Count);
                }
                await channel.OutputStream.FlushAsync().ConfigureAwait(false);
            }
            finally
            {
                await channel.Close().ConfigureAwait(false);
            }
        }
    }
}
