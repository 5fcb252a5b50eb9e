using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Common
{
    /// <summary>
    /// Base of the chip platforms whose version register, reset and host I2C fast mode work alike
    /// and differ only in their addresses, spaces and settings.
    /// </summary>
    public abstract class PlatformCommon : Platform, IPlatformCommon
    {
        private const int SmallestHostI2CMaxMessageSize = 0x20;

        private readonly ReadOnlyCollection<PlatformMonitorTypes> availableMonitorTypes;
        private readonly ReadOnlyCollection<int> supportedFlashSizes;

        protected PlatformCommon(string name, byte tapeOutVersion, ProcessorType processorType,
            ICollection<MemorySpace> memorySpaces, ICollection<RegisterSpace> registerSpaces, int flashPageSize,
            IList<PlatformMonitorTypes> monitorTypes, IList<int> flashSizes)
            : base(name, tapeOutVersion, processorType, memorySpaces, registerSpaces)
        {
            availableMonitorTypes = new ReadOnlyCollection<PlatformMonitorTypes>(monitorTypes);
            supportedFlashSizes = new ReadOnlyCollection<int>(flashSizes);
            FlashPageSize = flashPageSize;
            ReadSettings();
        }

        /// <summary>
        /// I2C address of the register that holds the DSP version.
        /// </summary>
        internal abstract byte DspVersionAddress { get; }

        /// <summary>
        /// I2C address of the special register, the one that resets the DSP.
        /// </summary>
        internal abstract byte SpecialAddress { get; }

        internal bool ShouldUseDebug { get; set; }

        internal int DefaultBootRunningTimeout { get; set; }

        internal int DefaultBootNotHostTimeout { get; set; }

        public int PageProgramSize { get; protected set; }

        public int HostI2CMaxMessageSize { get; internal set; }

        public override bool IsI2CFastModeSupported => HostI2CMaxMessageSize >= SmallestHostI2CMaxMessageSize;

        public override ReadOnlyCollection<PlatformMonitorTypes> AvailableMonitorTypes => availableMonitorTypes;

        public override ReadOnlyCollection<int> SupportedFlashSizes => supportedFlashSizes;

        /// <summary>
        /// Reads the version register of the DSP.
        /// </summary>
        public short ReadVersion(I2CCommunicationDevice device, Side side)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            using (var batch = new I2CCommunicationDeviceBatch(device, side))
            {
                var versionReadBuffer = new byte[] { 0x00, 0x8C };
                batch.Send(DspVersionAddress, versionReadBuffer, 0, 2);
                batch.Receive(DspVersionAddress, versionReadBuffer);
                batch.Execute();

                return (short)ExConversions.ByteArray2Ushort(versionReadBuffer);
            }
        }

        /// <summary>
        /// Resets the DSP through its special register; the DSP does not acknowledge the reset.
        /// </summary>
        public void ResetDsp(I2CCommunicationDevice device, Side side)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            try
            {
                device.Send(side, SpecialAddress, new byte[] { 0x08 });
            }
            catch (CommunicationException)
            {
            }
        }

        public void ClearI2CFastMode(I2CCommunicationDevice device, Side side = Side.Both)
        {
            HostI2CMaxMessageSize = 0;
            device?.SetI2CSpeed(side, I2CSpeed.Speed100Khz);
        }

        public void UpdateFlashInfo(IFlashInfoCommon flashInfo)
        {
            if (flashInfo == null)
            {
                return;
            }

            FlashInfo = flashInfo;
            FlashPageSize = flashInfo.SectorSize;
            FlashSize = flashInfo.FlashSize;
            PageProgramSize = flashInfo.PageSize;
            FlashWriteProtectedStart = flashInfo.WriteProtectedFlashStart;
            FlashWriteProtectedEnd = flashInfo.WriteProtectedFlashEnd;
        }

        public override bool IsCompatible(Platform other)
        {
            return IsCompatible((IPlatform)other);
        }

        public override bool IsCompatible(IPlatform other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return base.IsCompatible(other) && other.FlashPageSize == FlashPageSize && other.FlashSize >= FlashSize;
        }

        /// <summary>
        /// Reads the platform's settings from the configuration.
        /// </summary>
        protected abstract void ReadSettings();
    }
}
