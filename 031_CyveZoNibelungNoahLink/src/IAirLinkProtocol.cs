using System;
using CyveZo.Nibelung.Core.Device;
using builtInTypes = Nibelung.CPD;

namespace CyveZo.Nibelung.NoahLink
{
    public interface IAirLinkProtocol
    {
        IDevice Device { get; }

        /// <summary>
        /// The flag picks the AirLink 1 variant of the query.
        /// </summary>
        Version GetNrfVersion();
        Version GetNrfVersion(bool airLink1);

        int GetHardwareVersion();

        PicVersionInfo GetPicFirmwareInfo();

        string GetPicSerialNumber();

        /// <summary>
        /// StandardConnectStrategy passes true for its first two attempts only.
        /// </summary>
        void SafeReboot(bool withShortTimeout);
        void SafeSoftReboot(bool withShortTimeout);
        void DirectReboot();

        void SendAirLinkCommand(byte[] data);

        byte[] AirLinkReadBuffer();

        /// <summary>
        /// Flush the buffer (clear any pending incoming data)
        /// </summary>
        void AirLinkFlushBuffer();

        /// <summary>
        /// Flush the buffer (read all pending any incoming data)
        /// </summary>
        byte[] AirLinkFlushReadBuffer();

        /// <summary>
        /// A ushort limits the address to 0 to 65535.
        /// </summary>
        byte[] ReadFlash(ushort address, int length);

        void SetLeds(builtInTypes.LedPattern? left, builtInTypes.LedPattern? right);
    }
}
