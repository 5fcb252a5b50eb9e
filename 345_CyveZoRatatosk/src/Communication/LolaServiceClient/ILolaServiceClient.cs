/*
 * Contract for a disposable client of a device's LOLA service. It covers initialization, device ID
 * reads, certificate upload, booting with a DSP OS, radio and DSP application image choice, memory
 * reads and writes by space and address, and info reads by kind. Status properties report
 * initialization, certificate upload, enabled capabilities and loaded info, and OnLolaProgress
 * reports transfer progress.
 */
using CyveZo.Ratatosk;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using System;

    [CLSCompliant(false)]
    public interface ILolaServiceClient : IDisposable
    {
        Version LolaServiceVersion { get; }

        bool IsInitialized { get; }

        bool IsCertificateUploaded { get; }

        int MaxPacketSize { get; set; }

        bool IsLolaReadWriteEnabled { get; }

        bool IsLolaBootEnabled { get; }

        bool IsLolaInfoLoaded { get; }

        LolaProtocolInfo LolaProtocolInfo { get; }

        LolaInfo LolaInfo { get; }

        event EventHandler<LolaProgressEventArgs> OnLolaProgress;

        bool Initialize();

        byte[] GetDeviceId();

        void UploadCertificate(byte[] certificate);

        [CLSCompliant(false)]
        void Boot(BootDspOsImage dspOsImage, BootRadioImage radioImage, BootDspAppImage dspAppImage, BootOsFlags osFlags);

        byte[] Read(SpaceMarker space, int address, int length);

        void Write(SpaceMarker space, int address, byte[] data);

        byte[] ReadLolaInfo(LolaInfoKind kind);
    }
}
