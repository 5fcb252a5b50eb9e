/*
 * Treats radio firmware as a certified firmware item in the ArmFlash memory space and wraps the
 * base read and write in boot handling over a Channel. Before either transfer, VerifyArm raises
 * the do-not-boot flag, boots and detects the platform. After a write, CheckHash reboots and
 * requires a passing hash check before clearing the flag, while Read just clears it.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using System;
    using System.Linq;

    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.NvramLayout;

    public class CertifiedRadioFirmwareItem : CertifiedFirmwareItem
    {
        /// <summary>
        /// Passes 32768 and 125648 in the startAddress and initialSize positions of the other
        /// constructor.
        /// </summary>
        public CertifiedRadioFirmwareItem()
            : base("RadioFirmware", 32768, 125648)
        {
            this.MemorySpace = "ArmFlash";
        }

        public CertifiedRadioFirmwareItem(string name, int startAddress, int initialSize)
            : base(name, startAddress, initialSize)
        {
            // the CertifiedRadioFirmwareItem is an ARM binary with ARM memory space
            this.MemorySpace = "ArmFlash";
        }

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
            this.SetBootIndicator(channel, true);

            channel.Boot(BootType.Normal);

            bool writeComplete = channel.CheckHash(this.MemorySpace);

            // A failed check throws before the flag is cleared, so the flag stays set.
            if (!writeComplete)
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

            this.VerifyArm(channel);

            base.Read(channel);

            this.SetBootIndicator(channel, false);
        }

        private void VerifyArm(Channel channel)
        {
            //Verify if the boot sector is ready
            this.SetBootIndicator(channel, true);
            channel.Boot(BootType.Normal);

            //Verify that the xrom is the correct one
            channel.DetectPlatform();
        }

        private void SetBootIndicator(Channel channel, bool value)
        {
            // Matches only an item whose exact runtime type is FixedSizeLayoutItem, not a
            // subclass, with this display name. If none exists, the flag is silently skipped.
            LayoutItem storageItem = this.StorageLayout.LayoutItems.Values
                .FirstOrDefault(p => p.GetType() == typeof(FixedSizeLayoutItem) && p.DisplayName == "RadioDoNotBootFlag");

            if (storageItem != null)
            {
                // Writes 1 or 0 as a two-byte Int16 at offset 0, in the running machine's
                // BitConverter byte order.
                storageItem.SetRange(0, BitConverter.GetBytes((System.Int16)(value == true ? 1 : 0)));

                storageItem.Write(channel);
            }
        }
    }
}
