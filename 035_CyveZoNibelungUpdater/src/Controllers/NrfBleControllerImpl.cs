/*
 * Puts the nRF side into its bootloader and exposes HCI commands for certificate transfer, page
 * erase, read and write. Like BleControllerImpl, it keeps one static USB device, factory and
 * command set, created by the first Create after CloseDown. Each Create initializes and connects,
 * builds an instance, and sends the nRF bootloader command before returning. Each exthci_ method
 * turns the response into a bool, or into the data or null.
 */
using System;
using System.Collections.Generic;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Device.USB;
using CyveZo.Nibelung.HCI;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.L2CAP;

namespace CyveZo.Nibelung.Updater.Controllers
{
    [ExcludeFromCodeCoverage]
    internal class NrfBleControllerImpl : IDisposable
    {
        private readonly IProgress _progress;
        private static string _devicePath;
        private static StandardUsbDevice _device;
        private static INibelungAbstractFactory _factory;
        private static IAirlinkHciUpdaterCommands _airlinkUpdater;

        private NrfBleControllerImpl(IProgress progress)
        {
            _progress = progress;
        }

        public static NrfBleControllerImpl Create(IProgress progress, string devicePath)
        {
            // devicePath is used only when no device is stored; later calls ignore it.
            if (_devicePath == null)
            {
                _devicePath = devicePath;
                _device = new StandardUsbDevice(_devicePath, UpdaterSettings.UsbReadPipeTimeout, UpdaterSettings.UsbWritePipeTimeout);
            }

            _device.Initialize();

            if (_factory == null)
            {
                // The options match the ones used by BleControllerImpl.
                var options = new NibelungOptionsBuilder()
                    .WithL2CapSignallingMode(L2CapSignallingMode.Off)
                    .Build();
                _factory = NibelungAbstractFactory.Create(_device, false, options);
            }

            _factory.Controller.ConnectAndInitialize();

            // Bound to the first factory's controller and kept until CloseDown.
            if (_airlinkUpdater == null)
                _airlinkUpdater = new AirlinkHciUpdaterCommands(_factory.Controller);

            var res = new NrfBleControllerImpl(progress);
            // Entering the bootloader is part of creation, so every Create sends the command, even
            // when the device is reused.
            res.airlink_EnterNrfBootloader();

            return res;
        }

        public bool exthci_TransferCertificate(byte[] certificate)
        {
            return _airlinkUpdater.TransferCertificate(certificate).IsSuccess;
        }

        public bool exthci_WriteCertificate()
        {
            return _airlinkUpdater.WriteCertificate().IsSuccess;
        }

        public bool exthci_ErasePages(int address, int length)
        {
            return _airlinkUpdater.ErasePages(address, length).IsSuccess;
        }

        public IEnumerable<byte> exthci_Read(int address, int length)
        {
            GenericResponse<byte[]> response = _airlinkUpdater.Read(address, length);
            // Returns null on failure; on success it returns the byte array as an IEnumerable.
            return response.IsSuccess ? response.Data : null;
        }

        public bool exthci_Write(IReadOnlyCollection<byte> data, int address)
        {
            return _airlinkUpdater.Write(address, data).IsSuccess;
        }

        private void airlink_EnterNrfBootloader()
        {
            // The HCI reader is off while the one-byte command is sent; the reply is read and
            // thrown away.
            using (new DisableReaderThread(_factory.Controller))
            {
                _progress.UpdateReportProgress("NRF Boot-loader" );
                _factory.Controller.AirLink.SendAirLinkCommand((byte)HciPicOpcode.CommandNrfBootloader);
                _factory.Controller.AirLink.AirLinkReadBuffer();
            }
        }

        /// <summary>
        /// Disposes the shared device and factory and clears every static, so the next Create opens
        /// its devicePath from scratch.
        /// </summary>
        public static void CloseDown()
        {
            if (_device != null)
            {
                _device.Dispose();
                _device = null;
            }
            if (_factory != null)
            {
                _factory.Dispose();
                _factory = null;
            }
            _devicePath = null;
            _airlinkUpdater = null;
        }

        /// <summary>
        /// Stops the reader and closes the device but keeps the statics, so a later Create reuses
        /// them.
        /// </summary>
        public void Dispose()
        {
            _factory.Controller.Hci.StopReader();
            _device.Close();
        }
    }
}
