/*
 * Reads and writes radio firmware in the ArmFlash memory space by wrapping the base item's
 * transfer in ARM bootloader steps. Before either transfer, a do-not-boot flag is set, the channel
 * boots into the ARM bootloader, and the detected platform must be a Coyote4ArmPlatform. After a
 * write, the device's hash check of the memory space must pass. On success, both paths end by
 * clearing the flag. The flag lives in a storage-layout item found by display name, and if the
 * layout lacks it, every flag step is skipped silently.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using System;
    using System.Linq;
    using CyveZo.Ratatosk.NvramLayout;

    public class CertifiedRadioFirmwareItem : CertifiedFirmwareItem
    {
        public CertifiedRadioFirmwareItem() : base("RadioFirmware", 0x8000, 125648)
        {
            this.MemorySpace = "ArmFlash";
        }

        public CertifiedRadioFirmwareItem(string name, int startAddress, int initialSize) : base(name, startAddress, initialSize)
        {
            this.MemorySpace = "ArmFlash";
        }

        /// <summary>
        /// Order matters: VerifyArm leaves the ARM bootloader running for base.Write, and CheckHash
        /// runs only after the whole image is written.
        /// </summary>
        public override void Write(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            this.VerifyArm(channel);

            base.Write(channel);

            this.CheckHash(channel);
        }

        private void CheckHash(Channel channel)
        {
            // The indicator also need to be set here because we switch from the ADSP to ARM.
            this.SetBootIndicator(channel, true);

            channel.Boot(BootType.ArmBootloader);

            // A failed check throws before the flag is cleared, so the flag stays at 1.
            if (!channel.CheckHash(this.MemorySpace))
            {
                throw new PlatformException("Arm hash check has failed!");
            }

            this.SetBootIndicator(channel, false);
        }

        public override void Read(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // The read needs the same ARM bootloader state as the write, but it has no hash check,
            // so the flag is cleared right after the transfer.
            this.VerifyArm(channel);

            base.Read(channel);

            this.SetBootIndicator(channel, false);
        }

        private void VerifyArm(Channel channel)
        {
            this.SetBootIndicator(channel, true);

            channel.Boot(BootType.ArmBootloader);

            channel.DetectPlatform();

            // DetectPlatform replaces channel.Platform, so this test sees the platform reported
            // after the boot.
            if (!(channel.Platform is Coyote4ArmPlatform))
            {
                throw new PlatformException("Expect a Coyote4ArmPlatform");
            }
        }

        private void SetBootIndicator(Channel channel, bool value)
        {
            // The match uses the exact type, so subclasses of FixedSizeLayoutItem named
            // RadioDoNotBootFlag are not picked up.
            var indicator = this.StorageLayout.LayoutItems.Values.FirstOrDefault(
                p => p.GetType() == typeof(FixedSizeLayoutItem) && p.DisplayName == "RadioDoNotBootFlag");

            if (indicator != null)
            {
                // Writes a two-byte short at offset 0, 1 to raise the flag or 0 to clear it.
                indicator.SetRange(0, BitConverter.GetBytes((short)(value ? 1 : 0)));
                indicator.Write(channel);
            }
        }
    }
}
