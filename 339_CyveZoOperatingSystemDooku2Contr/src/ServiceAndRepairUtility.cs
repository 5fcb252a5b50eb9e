/*
 * Gives service tools read, write and reset access to fixed items of a device's storage layout
 * over a Channel, and reads one firmware status variable. Each operation finds a layout item on
 * the Blackboard by its display name (and by type where one is needed), then reads that item from
 * the channel or writes it to the channel. ReadFittingData and WriteFittingData work as a pair:
 * the first puts a four-byte checksum in front of each scenario's raw bytes, and the second checks
 * and strips that prefix before writing. Every public method runs ValidateChannel, so the channel
 * must be non-null and must allow direct memory access.
 */
using NLog;
using CyveZo.Hybrid.Dooku2.Controls.Shared;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// Its only state is the checksum helper. Each call looks its layout item up again, so changes
    /// to Blackboard.StorageLayout between calls are picked up.
    /// </summary>
    public class ServiceAndRepairUtility : BlackboardComponent
    {
        /// <summary>
        /// Display names used to find layout items. A lookup that finds no item with the name, or
        /// none of the expected type, throws BlackboardException.
        /// </summary>
        private const string CalroVoFamilyLayoutName = "CalroVoFamilyCertificate";
        private const string HardwareCalibrationDataName = "HardwareCalibrationData";
        private const string PricePointCertificateName = "PricePointCertificate";
        private const string DeviceIdName = "DeviceId";

        /// <summary>
        /// Name of the firmware variable read by EpsonFlashParameterStatus. That method throws
        /// NotSupportedException when the firmware has no variable of this name.
        /// </summary>
        public const string OsWlEpsonFlashStatusSymbolName = "osWlEpsonFlashStatus";

        /// <summary>
        /// Shared by ReadFittingData and WriteFittingData. Both must use the same checksum, or data
        /// read by one would fail the check in the other.
        /// </summary>
        private readonly Crc32 _crcCalculator = new Crc32();

        /// <summary>
        ///     Writes the device family certificate.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="deviceFamilyCertificate">The device family certificate.</param>
        public void WriteDeviceFamilyCertificate(Channel channel, DeviceFamilyCertificate deviceFamilyCertificate)
        {
            // The channel is checked before the certificate argument, so a null channel is
            // reported first even when both arguments are null.
            ValidateChannel(channel);

            if (deviceFamilyCertificate == null)
            {
                throw new ArgumentNullException(nameof(deviceFamilyCertificate));
            }

            // Only CertificateLayoutItem instances with this display name qualify, and the first
            // match is used.
            CertificateLayoutItem layoutItem =
                Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>()
                    .FirstOrDefault(li => li.DisplayName == CalroVoFamilyLayoutName);
            if (layoutItem == null)
            {
                throw new BlackboardException($"Could not find certificate {CalroVoFamilyLayoutName}");
            }

            // The certificate is stored on the shared layout item before Write, so the item still
            // holds this certificate after the call.
            layoutItem.Certificate = deviceFamilyCertificate;
            layoutItem.Write(channel);
        }

        /// <summary>
        ///     Reads the device family certificate from the specified channel.
        /// </summary>
        /// <returns></returns>
        public DeviceFamilyCertificate ReadDeviceFamilyCertificate(Channel channel)
        {
            ValidateChannel(channel);

            CertificateLayoutItem layoutItem =
                Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>()
                    .FirstOrDefault(li => li.DisplayName == CalroVoFamilyLayoutName);
            if (layoutItem == null)
            {
                throw new BlackboardException($"Could not find certificate {CalroVoFamilyLayoutName}");
            }

            layoutItem.Read(channel);

            // The cast throws InvalidCastException if the item holds a non-null certificate of
            // another type.
            return (DeviceFamilyCertificate) layoutItem.Certificate;
        }

        /// <summary>
        ///     Reads the hybrid serial number.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        public string ReadHybridSerialNumber(Channel channel)
        {
            ValidateChannel(channel);

            HardwareCalibrationDataItem layoutItem =
                Blackboard.StorageLayout.LayoutItems.Values.OfType<HardwareCalibrationDataItem>()
                    .FirstOrDefault(li => li.DisplayName == HardwareCalibrationDataName);
            if (layoutItem == null)
            {
                throw new BlackboardException($"Could not find layoutitem {HardwareCalibrationDataName}");
            }

            layoutItem.Read(channel);

            // Each part is formatted as four upper-case hex digits. For example, 0x0012, 0x0ABC
            // and 0x0001 give 0012-0ABC-0001, and a negative part such as -1 gives FFFF.
            short serialNumberHigh = layoutItem.HardwareConfiguration["HybridSeriesNumberHigh"];
            short serialNumberMid = layoutItem.HardwareConfiguration["HybridSeriesNumberMiddle"];
            short serialNumberLow = layoutItem.HardwareConfiguration["HybridSeriesNumberLow"];

            return $"{serialNumberHigh:X4}-{serialNumberMid:X4}-{serialNumberLow:X4}";
        }

        /// <summary>
        ///     Reads the device identifier.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        public byte[] ReadDeviceId(Channel channel)
        {
            ValidateChannel(channel);

            DeviceIdLayoutItem layoutItem =
                Blackboard.StorageLayout.LayoutItems.Values.OfType<DeviceIdLayoutItem>()
                    .FirstOrDefault(li => li.DisplayName == DeviceIdName);
            if (layoutItem == null)
            {
                throw new BlackboardException($"Could not find layoutitem {DeviceIdName}");
            }

            layoutItem.Read(channel);

            return layoutItem.DeviceId;
        }

        /// <summary>
        ///     Cleans the device family certificate.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void CleanDeviceFamilyCertificate(Channel channel)
        {
            CleanCertificate(channel, CalroVoFamilyLayoutName);
        }

        /// <summary>
        ///     Cleans the price point certificate.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void CleanPricePointCertificate(Channel channel)
        {
            CleanCertificate(channel, PricePointCertificateName);
        }

        /// <summary>
        ///     Reads the fitting data.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        public Dictionary<string, byte[]> ReadFittingData(Channel channel)
        {
            ValidateChannel(channel);

            var fittingData = new Dictionary<string, byte[]>();

            // The scenario list command returns the display names of the fitting-data layout
            // items, and the result is cast to string[]. Any name without a matching layout item
            // aborts the whole read.
            var scenarios = (string[]) Blackboard.Commands["ScenarioConfiguration.ScenarioList"].Invoke(new object[] { "FittingData" });
            foreach (string scenario in scenarios)
            {
                LayoutItem layoutItem = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(li => li.DisplayName == scenario);
                if (layoutItem == null)
                {
                    throw new BlackboardException($"Could not find layout-item {scenario}");
                }

                layoutItem.Read(channel);

                // Bytes 0–3 of the output hold the first four bytes of the checksum over RawData,
                // and the rest is RawData. For example, 10 raw bytes give a 14-byte array with the
                // data at positions 4–13.
                byte[] data = new byte[layoutItem.RawData.Length + 4];
                Array.Copy(layoutItem.RawData, 0, data, 4, layoutItem.RawData.Length);
                Array.Copy(_crcCalculator.ComputeHash(layoutItem.RawData, 0, layoutItem.RawData.Length), 0, data, 0, 4);

                // Dictionary.Add throws ArgumentException if the scenario list repeats a name.
                fittingData.Add(scenario, data);
            }

            return fittingData;
        }

        /// <summary>
        ///     Writes the fitting data.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="fittingData">The fitting data.</param>
        public void WriteFittingData(Channel channel, Dictionary<string, byte[]> fittingData)
        {
            // Here fittingData is checked before the channel, unlike in the other methods.
            if (fittingData == null)
            {
                throw new ArgumentNullException(nameof(fittingData));
            }

            ValidateChannel(channel);

            // Entries are handled one at a time, so items before a failing entry have already been
            // written to the device.
            foreach (KeyValuePair<string, byte[]> layoutItem in fittingData)
            {
                LayoutItem item = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(li => li.DisplayName == layoutItem.Key);
                if (item == null)
                {
                    throw new BlackboardException($"Could not find layout-item {layoutItem.Key}");
                }

                // Fewer than four bytes cannot hold the checksum prefix. Exactly four bytes passes
                // this check with an empty payload.
                if (layoutItem.Value.Length < 4)
                {
                    throw new BlackboardException($"Layout-item {layoutItem.Key} value is to small (length={layoutItem.Value.Length})");
                }

                // Recomputes the checksum over bytes 4 onward and compares it, as an Int32 in the
                // machine's byte order, with the prefix that ReadFittingData wrote.
                int crc = BitConverter.ToInt32(_crcCalculator.ComputeHash(layoutItem.Value, 4, layoutItem.Value.Length - 4), 0);
                if (BitConverter.ToInt32(layoutItem.Value, 0) != crc)
                {
                    throw new BlackboardException($"Error in CRC for layout-item {layoutItem.Key}");
                }

                byte[] data = new byte[layoutItem.Value.Length - 4];
                Array.Copy(layoutItem.Value, 4, data, 0, layoutItem.Value.Length - 4);

                // Read(byte[]) loads the stripped payload into the item, and Write then sends it
                // to the channel.
                item.Read(data);
                item.Write(channel);
            }
        }

        /// <summary>
        /// Reads the epson flash parameter status from the firmware.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public EpsonFlashParameterStatus EpsonFlashParameterStatus(Channel channel)
        {
            ValidateChannel(channel);

            if (!Blackboard.Firmware.Variables.Keys.Contains(OsWlEpsonFlashStatusSymbolName))
            {
                throw new NotSupportedException("The key 'osWlEpsonFlashStatus' is not found as a FirmwareSymbol");
            }

            var symbol = Blackboard.Firmware.Variables[OsWlEpsonFlashStatusSymbolName];
            symbol.Read(channel);

            // The value is unboxed as short and reinterpreted as ushort, so -1 becomes 65535.
            // Unboxing throws if the stored value is not a short.
            var status = (ushort)(short)symbol.Value;

            // Values not defined in EpsonFlashParameterStatus raise BlackboardException instead of
            // producing an undefined enum value.
            if (!Enum.IsDefined(typeof(EpsonFlashParameterStatus), status))
            {
                throw new BlackboardException(
                    $"Wrong Status-value returned ({symbol.Value})");
            }

            return (EpsonFlashParameterStatus)status;
        }

        /// <summary>
        /// Cleans the certificate.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="certificateDisplayName">Display name of the certificate.</param>
        private void CleanCertificate(Channel channel, string certificateDisplayName)
        {
            ValidateChannel(channel);

            CertificateLayoutItem layoutItem =
                Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>()
                    .FirstOrDefault(li => li.DisplayName == certificateDisplayName);
            if (layoutItem == null)
            {
                throw new BlackboardException("Could not find certificate " + certificateDisplayName);
            }

            // Reset is applied to the item in memory first, and Write then stores the reset state
            // on the device. Without Write the device would keep its old certificate.
            layoutItem.Reset();
            layoutItem.Write(channel);
        }

        /// <summary>
        /// Validates the channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <exception cref="System.ArgumentNullException">channel</exception>
        /// <exception cref="CyveZo.Ratatosk.Product.BlackboardException">Direct memory access has not been enabled</exception>
        private void ValidateChannel(Channel channel)
        {
            // This guard is called by every public method. Direct memory access must already be
            // enabled on the channel, because this method only checks it and does not enable it.
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            if (!channel.CanUseDirectMemoryAccess)
            {
                throw new BlackboardException("Direct memory access has not been enabled");
            }
        }
    }
}
