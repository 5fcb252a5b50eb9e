/*
 * Provides 16-bit words on top of the byte-level DRAM strategy. Each word takes three DRAM bytes:
 * a zero byte, then the value's low byte, then its high byte. Word address n maps to AddressOffset
 * + 3n, and subclasses supply AddressOffset. Reads fetch count × 3 bytes and skip the first byte
 * of each group.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.C7Strategies
{
    internal abstract class I2CC7MemorySpace16StrategyBase : MemorySpace16Strategy
    {
        #region Fields

        private const int WordSizeInBytes = 3;
        private readonly I2CC7DramStrategy _cc7DramStrategy;

        #endregion Fields

        #region Constructors

        public I2CC7MemorySpace16StrategyBase(CommunicationDevice device, Platform platform)
        {
            _cc7DramStrategy = new I2CC7DramStrategy(device, platform);
        }

        #endregion Constructors

        #region Public Properties

        protected abstract int AddressOffset { get; }

        #endregion Public Properties

        #region Public Methods

        public override void Read(Side side, int address, short[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            var valueArray = new byte[count * WordSizeInBytes];
            _cc7DramStrategy.Read(side, AddressMappingToDMem(address), valueArray, 0, (count * WordSizeInBytes));

            for (int i = 0; i < count; i++)
                array[offset + i] = (short)(valueArray[i * 3 + 1] + (valueArray[i * 3 + 2] << 8));
        }

        public override void Write(Side side, int address, short[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            var valueArray = new byte[count * WordSizeInBytes];
            for (int i = 0; i < count; i++)
            {
                // The first byte of every three-byte group is always written as zero.
                valueArray[i * 3 + 0] = 0x00;
                valueArray[i * 3 + 1] = (byte)array[offset + i];
                valueArray[i * 3 + 2] = (byte)(array[offset + i] >> 8);
            }
            _cc7DramStrategy.Write(side, AddressMappingToDMem(address), valueArray, 0, valueArray.Length);
        }

        #endregion Public Methods

        #region Private Methods

        private int AddressMappingToDMem(int address)
        {
            // Example: with AddressOffset 0, word address 5 maps to byte 15.
            return AddressOffset + (address * WordSizeInBytes);
        }

        #endregion Private Methods
    }
}
