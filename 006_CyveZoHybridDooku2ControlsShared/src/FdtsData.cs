/*
 * Reads and writes production data of a device through layout items of the blackboard's storage
 * layout, or over BLE GATT for some values. Each method first validates the channel and then
 * checks access. Most require direct memory access, while ReadPcbaPartNo also accepts the Tekelek
 * protocol and falls back to BLE otherwise. Layout items are found by type and display name, read
 * from the channel and decoded. The image hash instead goes straight to Nvram at the item's start
 * address. Both certificate request readers delegate to CertificateRequestInfo.ReadBaseInfo.
 */
using System;
using System.Linq;
using CyveZo.Hybrid.Dooku3.Controls.Shared;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    public class FdtsData : BlackboardComponent
    {
        /// <summary>
        /// Display names used for lookups. The first item with a matching type and name is taken.
        /// </summary>
        const string HardwareCalibrationDataName = "HardwareCalibrationData";
        const string PricePointCertificateKey = "PricePointCertificate";
        const string ProdImageHashKey = "ProductionImageHash";

        public uint ReadPcbaPartNo(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Tekelek or direct access takes the layout path. Any other protocol must be BLE.
            if (channel.CurrentProtocol == Protocols.Tekelek || channel.IsDirectMemoryAccessGranted)
            {
                var hardwareData = Blackboard.StorageLayout.LayoutItems.Values
                    .OfType<HardwareCalibrationDataItem>()
                    .FirstOrDefault(li => li.DisplayName == HardwareCalibrationDataName);

                if (hardwareData == null)
                {
                    throw new BlackboardException("Could not find layoutitem HardwareCalibrationData");
                }

                hardwareData.Read(channel);
                // Copies the configuration into a dictionary, so a missing key throws
                // KeyNotFoundException.
                var config = new System.Collections.Generic.Dictionary<string, short>(hardwareData.HardwareConfiguration);

                // PCBPartNo1 fills the upper 16 bits and PCBPartNo2 the lower 16, e.g. 0x0012 and
                // -2 (0xFFFE) give 0x0012FFFE.
                var partnumber1 = (uint)(config["PCBPartNo1"] << 16);
                // Casting through ushort keeps a negative PCBPartNo2 within the lower 16 bits.
                var partnumber2 = (uint)(ushort)config["PCBPartNo2"];

                return partnumber1 | partnumber2;
            }

            if (channel.CurrentProtocol != Protocols.Ble)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol);
            }

            // The BLE path reads four bytes through the service-mode GATT helper.
            return OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, sizeof(uint), OsEventHandlerShared.DfuCommands.PcbaPartNo);
        }

        public int GetBleIdentifierFromPricePointCert(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Direct memory access is required whatever the protocol.
            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");
            }

            var pricePointCertificate = Blackboard.StorageLayout.LayoutItems.Values
                .OfType<CertificateLayoutItem>()
                .FirstOrDefault(li => li.DisplayName == PricePointCertificateKey);

            if (pricePointCertificate == null)
            {
                throw new BlackboardException("Could not find storagelayouitem PricePointCertificate");
            }

            // The item is read from the channel before its Certificate is inspected.
            pricePointCertificate.Read(channel);

            var pricePointsAndTimerCertificate = pricePointCertificate.Certificate as PricePointAndTimerCertificate;
            if (pricePointsAndTimerCertificate == null)
            {
                throw new BlackboardException("PricePointCertificate.Certificate is not of type PricePointAndTimerCertificate.");
            }

            // The price point is cast to int and passed through SwapUpperAndLower16Bits before it
            // is returned.
            return ((int)pricePointsAndTimerCertificate.PricePoint).SwapUpperAndLower16Bits();
        }

        public void WriteImageHash(Channel channel, int fdiImageHash)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");
            }

            // The item is located only for its StartAddress.
            var productionImageHashStorageLayoutItem = Blackboard.StorageLayout.LayoutItems.Values
                .OfType<FixedSizeLayoutItem>()
                .FirstOrDefault(li => li.DisplayName == ProdImageHashKey);

            if (productionImageHashStorageLayoutItem == null)
            {
                throw new BlackboardException("Could not find storagelayouitem ProductionImageHash.");
            }

            // Four bytes in BitConverter's platform order go directly to the Nvram region at the
            // item's start address, and the layout item itself is not updated. ReadImageHash
            // decodes with the same order, so a value round-trips on one machine.
            var data = BitConverter.GetBytes(fdiImageHash);
            channel.Write("Nvram", productionImageHashStorageLayoutItem.StartAddress, data);
        }

        public int ReadImageHash(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");
            }

            var productionImageHashStorageLayoutItem = Blackboard.StorageLayout.LayoutItems.Values
                .OfType<FixedSizeLayoutItem>()
                .FirstOrDefault(li => li.DisplayName == ProdImageHashKey);

            if (productionImageHashStorageLayoutItem == null)
            {
                throw new BlackboardException("Could not find storagelayouitem ProductionImageHash.");
            }

            // Reads exactly four bytes back from the same address.
            var data = new byte[4];
            channel.Read("Nvram", productionImageHashStorageLayoutItem.StartAddress, data);

            return BitConverter.ToInt32(data, 0);
        }

        public bool IsWiredOnly(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                // Unlike the other methods, missing access here throws a BlackboardException
                // rather than a NotSupportedException.
                throw new BlackboardException("Direct memory access has not been enabled");
            }

            var hardwareData = Blackboard.StorageLayout.LayoutItems.Values
                .OfType<HardwareCalibrationDataItem>()
                .FirstOrDefault(li => li.DisplayName == HardwareCalibrationDataName);

            if (hardwareData == null)
            {
                throw new BlackboardException("Could not find layoutitem HardwareCalibrationData");
            }

            hardwareData.Read(channel);
            var config = new System.Collections.Generic.Dictionary<string, short>(hardwareData.HardwareConfiguration);

            // Returns true only when RadioVersion is 0. Any other value, negative included, gives
            // false.
            var radioVersion = config["RadioVersion"];
            return (radioVersion == 0);
        }
        /// <summary>
        /// Both certificate readers create a fresh CertificateRequestInfo and run ReadBaseInfo with
        /// this component's Blackboard. The channel must therefore be BLE, with the device in
        /// service mode.
        /// </summary>
        public ICertificateRequestInfo ReadInProductionCertificateRequestInfo(Channel channel)
        {
            var certificateRequestInfo = new CertificateRequestInfo();
            certificateRequestInfo.ReadBaseInfo(channel, Blackboard);

            return certificateRequestInfo;
        }

        public ICertificateRequestInfo ReadInServiceCertificateRequestInfo(Channel channel)
        {
            var certificateRequestInfo = new CertificateRequestInfo();
            certificateRequestInfo.ReadBaseInfo(channel, Blackboard);

            return certificateRequestInfo;
        }
    }
}
