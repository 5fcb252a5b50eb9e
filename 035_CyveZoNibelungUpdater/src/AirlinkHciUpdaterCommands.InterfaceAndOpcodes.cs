/*
 * Declares the single-byte AirLink opcodes for firmware version, PIC18 bootloader, nRF reboot and
 * nRF bootloader. It also declares the command set that the BLE controllers call for the serial
 * number, import credentials, flash erase, read and write, and certificates.
 */
using System.Collections.Generic;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI;

namespace CyveZo.Nibelung.Updater
{
    /// <summary>
    /// The reboot and bootloader values are cast to byte and sent alone as a one-byte AirLink
    /// command by the controllers.
    /// </summary>
    internal enum HciPicOpcode : byte
    {
        CommandFirmwareVersion = 255,
        CommandPic18Bootloader = 242,
        CommandNrfReboot = 245,
        CommandNrfBootloader = 246
    }

    /// <summary>
    /// This interface has been created to get some more flexibility and allow us to test the updater
    /// without physical hardware.
    /// </summary>
    public interface IAirlinkHciUpdaterCommands
    {
        GenericResponse<string> GetPicSerialNumber();
        GenericResponse<byte[]> GetImportCredentials(byte[] picSerialNumber, byte blockNumber);
        HciStatusResponse PutImportCredentials(byte[] credentials);
        HciStatusResponse ErasePages(int address, int length);
        GenericResponse<byte[]> Read(int address, int length);
        /// <summary>
        /// Takes the target address first. NrfBleControllerImpl.exthci_Write takes data first and
        /// swaps the two arguments when it calls this.
        /// </summary>
        HciStatusResponse Write(int address, IReadOnlyCollection<byte> data);
        HciStatusResponse TransferCertificate(byte[] certificate);
        HciStatusResponse WriteCertificate();
        byte[] GetFirmwareVersion();
        void SendNrfReboot();
    }
}
