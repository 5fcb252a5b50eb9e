/*
 * Moves radio firmware in the "ArmFlash" memory space through a channel, with boot steps around
 * each transfer. Write and read both first set a do-not-boot flag, boot normally and detect the
 * platform, and only then call the base transfer. After a write the channel is booted again and
 * the hash is checked, and the flag is cleared only if the check passes. After a read the flag is
 * cleared at once. The flag is a plain FixedSizeLayoutItem named "RadioDoNotBootFlag" in the
 * storage layout; if it is missing, the flag steps are skipped.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class CertifiedRadioFirmwareItem : CertifiedFirmwareItem
    {
        public CertifiedRadioFirmwareItem()
            : base("RadioFirmware", 0x8000, 0x1EAD0)  //name, startaddr, length
        {
            // Both constructors set this memory space, which CheckHash passes to the channel.
            MemorySpace = "ArmFlash";
        }

        public CertifiedRadioFirmwareItem(string name, int startAddress, int initialSize)
            : base(name, startAddress, initialSize)
        {
            MemorySpace = "ArmFlash";
        }

        public override void Write(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Setting the flag, booting and detecting the platform happen before any firmware data
            // moves.
            VerifyArm(channel);

            base.Write(channel);
            CheckHash(channel);
        }

        private void CheckHash(Channel channel)
        {
            SetBootIndicator(channel, true);
            channel.Boot(BootType.Normal);

            // A failed check throws before the flag is cleared, so the flag stays at 1.
            if (!channel.CheckHash(MemorySpace))
            {
                throw new PlatformException("Arm hash check has failed!");
            }

            SetBootIndicator(channel, false);
        }

        public override void Read(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            VerifyArm(channel);

            base.Read(channel);
            // If base.Read throws, this line is not reached and the flag stays set.
            SetBootIndicator(channel, false);
        }

        private void VerifyArm(Channel channel)
        {
            SetBootIndicator(channel, true);
            channel.Boot(BootType.Normal);

            channel.DetectPlatform();
        }

        private void SetBootIndicator(Channel channel, bool value)
        {
           // The exact-type test leaves out subclasses of FixedSizeLayoutItem; StorageLayout must
           // be set.
           var item = this.StorageLayout.LayoutItems.Values.FirstOrDefault(p => p.GetType() == typeof(FixedSizeLayoutItem) && p.DisplayName == "RadioDoNotBootFlag");

            if (item != null)
            {
                // Update boot indicator 
                item.SetRange(0, BitConverter.GetBytes((Int16)(value ? 1 : 0)));
                item.Write(channel);
            }
        }
    }
}
