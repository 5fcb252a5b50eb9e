/*
 * Provides 24-bit words on top of the byte-level DRAM strategy. Each word takes three consecutive
 * DRAM bytes, and word address n maps to AddressOffset + 3n, with AddressOffset supplied by
 * subclasses. Writes split each int into three bytes, low byte first. Reads fetch count × 3 bytes
 * and turn each group into a number with the GetNumber extension.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Extensions;

namespace CyveZo.Ratatosk.C7Strategies
{
    internal abstract class I2CC7MemorySpace24StrategyBase : MemorySpace24Strategy
    {
        #region Fields

        private const int WordSizeInBytes = 3;
        private readonly I2CC7DramStrategy _cc7DramStrategy;

        #endregion Fields

        #region Constructors

        public I2CC7MemorySpace24StrategyBase(CommunicationDevice device, Platform platform)
        {
            _cc7DramStrategy = new I2CC7DramStrategy(device, platform);
        }

        #endregion Constructors

        #region Public Properties

        protected abstract int AddressOffset { get; }

        #endregion Public Properties

        #region Public Methods

        public override void Read(Side side, int address, int[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            byte[] valueArray = new byte[count * WordSizeInBytes];
            _cc7DramStrategy.Read(side, AddressMappingToDMem(address), valueArray, 0, (count * WordSizeInBytes));

            for(int i = 0; i < count; i++)
                array[i + offset] = (int)new[]{valueArray[i * 3], valueArray[i * 3 + 1], valueArray[i * 3 + 2]}.GetNumber(3);
        }

        public override void Write(Side side, int address, int[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            byte[] valueArray = new byte[count * WordSizeInBytes];
            for (int i = 0; i < count; i++)
            {
                // Example: 0x123456 is stored as {0x56, 0x34, 0x12}; bits above 23 are dropped, so
                // 0x01000005 is stored as {0x05, 0x00, 0x00}.
                valueArray[3 * i + 0] = (byte)array[offset + i];
                valueArray[3 * i + 1] = (byte)(array[offset + i] >> 8);
                valueArray[3 * i + 2] = (byte)(array[offset + i] >> 16);
            }
            _cc7DramStrategy.Write(side, AddressMappingToDMem(address), valueArray, 0, valueArray.Length);
        }

        #endregion Public Methods

        #region Private Methods

        private int AddressMappingToDMem(int address)
        {
            // Example: with AddressOffset 0x10, word address 2 maps to byte 0x16.
            return AddressOffset + (address * WordSizeInBytes);
        }

        #endregion Private Methods
    }
}
