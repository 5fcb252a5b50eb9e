/*
 * A firmware item in ArmFlash whose reads and writes are wrapped in an ARM bootloader check. Both
 * Read and Write first set the RadioDoNotBootFlag item, if present, to 1. They then boot the ARM
 * bootloader and require the detected platform to be "C4Arm" before calling the base operation.
 * Write then boots the bootloader again and checks the memory space's hash, while Read clears the
 * flag right after reading. If any step throws, the flag is left at 1.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    using System;
    using System.Linq;
    using NvramLayout;

    public class CertifiedRadioFirmwareItem : CertifiedFirmwareItem
    {
        public CertifiedRadioFirmwareItem() : base("RadioFirmware", 32768, 125648)
        {
            base.MemorySpace = "ArmFlash";
        }

        public CertifiedRadioFirmwareItem(string name, int startAddress, int initialSize) : base(name, startAddress, initialSize)
        {
            base.MemorySpace = "ArmFlash";
        }

        public override void Write(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));

            VerifyArm(channel);
            base.Write(channel);
            CheckHash(channel);
        }

        private void CheckHash(Channel channel)
        {
            SetBootIndicator(channel, true);
            channel.Boot(BootType.ArmBootloader);
            // A failed hash check throws before the flag is cleared, so it stays set.
            if (!channel.CheckHash(base.MemorySpace))
            {
                throw new PlatformException("Arm hash check has failed!");
            }

            SetBootIndicator(channel, false);
        }

        public override void Read(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));
            VerifyArm(channel);
            base.Read(channel);
            SetBootIndicator(channel, false);
        }

        private void VerifyArm(Channel channel)
        {
            SetBootIndicator(channel, true);
            channel.Boot(BootType.ArmBootloader);
            channel.DetectPlatform();
            if (channel.Platform?.Name != "C4Arm")
            {
                throw new PlatformException("Expect a Coyote4ArmPlatform");
            }
        }

        private void SetBootIndicator(Channel channel, bool value)
        {
            // The type must match FixedSizeLayoutItem exactly, so subclasses are never chosen; if
            // no item matches, the flag is not touched.
            var oldFlag = base.StorageLayout.LayoutItems.Values.FirstOrDefault(p => p.GetType() == typeof(FixedSizeLayoutItem) && p.DisplayName == "RadioDoNotBootFlag");
            if (oldFlag != null)
            {
                // The flag is written as a two-byte short at offset 0 and sent to the device right
                // away.
                oldFlag.SetRange(0, BitConverter.GetBytes((short)(value ? 1 : 0)));
                oldFlag.Write(channel);
            }
        }
    }
}
