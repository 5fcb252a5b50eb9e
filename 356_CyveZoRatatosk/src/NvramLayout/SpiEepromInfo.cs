/*
 * Maps three consecutive 16-bit fields (SPI setup, line speed and EEPROM size) onto a six-byte
 * layout item at offsets 0, 2 and 4, read and written through GetInt16 and SetData.
 */
using System;

namespace CyveZo.Ratatosk.NvramLayout
{
    [SystemLayoutItem]
    public class SpiEepromInfo : FixedSizeLayoutItem
    {
        private const int SpiSetupOffset = 0;
        private const int SpiLineSpeedOffset = SpiSetupOffset + sizeof(short);
        private const int SpiEepromSizeOffset = SpiLineSpeedOffset + sizeof(short);

        public short SpiSetup
        {
            get => GetInt16(SpiSetupOffset);
            set => SetData(SpiSetupOffset, value);
        }

        public short SpiLineSpeed
        {
            get => GetInt16(SpiLineSpeedOffset);
            set => SetData(SpiLineSpeedOffset, value);
        }

        public short EepromSize
        {
            get => GetInt16(SpiEepromSizeOffset);
            // Negative sizes are rejected; zero is accepted.
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Eeprom size cannot be negative.");
                }

                SetData(SpiEepromSizeOffset, value);
            }
        }

        internal SpiEepromInfo()
            : base("SpiEepromInfo", 0, sizeof(short) * 3, true)
        {
            // The item carries no CRC of its own, which the true passed to the base constructor
            // already requests.
            IgnoreCrc = true;
        }
    }
}
