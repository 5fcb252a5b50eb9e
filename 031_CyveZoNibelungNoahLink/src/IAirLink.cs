/*
 * Public contract for talking to a connected AirLink-type device. It covers connecting, with
 * optional compatibility forcing and reboot bypass, and reading the PIC, nRF and hardware versions
 * and the serial number. It also covers rebooting, sending raw commands and reading or flushing
 * replies, reading flash, and setting the left and right LED patterns.
 */
using System;
using CyveZo.Nibelung.Core.Device;
using builtInTypes = Nibelung.CPD;

namespace CyveZo.Nibelung.NoahLink
{
    public interface IAirLink
    {
        IDevice Device { get; }

        bool ConnectToAirLink();
        bool ConnectToAirLink(bool forceCompatible, bool bypassReboot);

        bool IsCompatibleAirLink { get; }

        Version GetNrfVersion(bool forceReload = false);

        int GetHardwareVersion(bool forceReload = false);

        PicVersionInfo GetFirmwareVersion(bool forceReload = false);

        string GetPicSerialNumber(bool forceReload = false);

        void Reboot();

        void SendAirLinkCommand(params byte[] data);

        byte[] AirLinkReadBuffer();

        /// <summary>
        /// Flush the buffer (read all pending any incoming data)
        /// </summary>
        byte[] AirLinkReadFlushBuffer();

        byte[] ReadFlash(ushort address, int readLength);

        void SetLeds(builtInTypes.LedPattern? left, builtInTypes.LedPattern? right);
    }
}
