/*
 * Extends the lightweight security data area with a 32-byte passcode and a 2-byte HIType value,
 * both stored in the active page right after the base payload. RecalculateOffsets places both
 * fields, and the payload size overrides reserve their 34 bytes. Each setter rewrites its byte
 * range and then recalculates the page CRC so the stored checksum follows the new data.
 */
using System;
using System.Linq;

using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    public class SecurityDataAreaItem : LightWeightSecurityDataAreaItem
    {
        private const string LayoutItemDisplayName = "SecurityDataArea";
        private const int DefaultSizeInBytes = 2048;
        private const int PasscodeSizeInBytes = 32;
        private const int HiTypeSizeInBytes = 2;

        private int passcodeRawDataOffset;
        private int hiTypeRawDataOffset;

        public byte[] Passcode
        {
            get => ActivePage.Data.Skip(passcodeRawDataOffset).Take(PasscodeSizeInBytes).ToArray();
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                // Exactly 32 bytes are accepted; shorter or longer arrays are rejected rather than
                // padded or cut.
                if (value.Length != PasscodeSizeInBytes)
                {
                    throw new ArgumentException(string.Format(Resources.LengthMismatch, PasscodeSizeInBytes), nameof(value));
                }

                ActivePage.ReplaceRange(passcodeRawDataOffset, PasscodeSizeInBytes, value);
                ActivePage.RecalculateCrc();
            }
        }

        public int HIType
        {
            // Read as an unsigned 16-bit value, so the int result is always in the range 0 to
            // 65535.
            get => BitConverter.ToUInt16(ActivePage.Data.ToArray(), hiTypeRawDataOffset);
            set
            {
                // These checks bound the value to the ushort range before the cast below, so the
                // cast cannot wrap.
                if (value < 0)
                {
                    throw new ArgumentException(string.Format(Resources.LengthPositiveForProperty, nameof(HIType)), nameof(value));
                }

                if (value > ushort.MaxValue)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooBig, ushort.MaxValue), nameof(value));
                }

                ActivePage.ReplaceRange(hiTypeRawDataOffset, HiTypeSizeInBytes, BitConverter.GetBytes((ushort)value));
                ActivePage.RecalculateCrc();
            }
        }

        protected override int DefaultPayloadSize => base.DefaultPayloadSize + PasscodeSizeInBytes + HiTypeSizeInBytes;

        protected override int ConfiguredPayloadSize => base.ConfiguredPayloadSize + PasscodeSizeInBytes + HiTypeSizeInBytes;

        public SecurityDataAreaItem()
            : base(LayoutItemDisplayName, 0, DefaultSizeInBytes, false)
        {
        }

        protected override void RecalculateOffsets()
        {
            base.RecalculateOffsets();

            // The passcode sits after 8 bytes plus the base payload. With a base payload of 100,
            // for example, it takes offsets 108-139 and HIType takes 140-141.
            passcodeRawDataOffset = 8 + base.ConfiguredPayloadSize;
            hiTypeRawDataOffset = passcodeRawDataOffset + PasscodeSizeInBytes;
        }
    }
}
