/*
 * Presents X and Y memory as one 32-bit space by passing the same address to the X and Y
 * strategies. The upper half of each value lives in X and the lower half in Y. Reads fetch all X
 * words, then all Y words, and combine them. Writes split every value first, then write all of X
 * before any of Y.
 */
using System.Security.Permissions;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The strategy to read and write from a Coyote4ArmXYRAM via an I2CCommunicationDevice.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.I2C, SpaceName = "Xyram")]
    public class I2CCoyote4XyramStrategy : MemorySpace32Strategy
    {
        readonly I2CCoyote4XramStrategy xramStrategy;
        readonly I2CCoyote4YramStrategy yramStrategy;

        public I2CCoyote4XyramStrategy(CommunicationDevice device)
        {
            xramStrategy = new I2CCoyote4XramStrategy(device);
            yramStrategy = new I2CCoyote4YramStrategy(device);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Read(Side side, int address, int[] array, int offset, int count)
        {
            short[] xwords = new short[count];
            xramStrategy.Read(side, address, xwords, 0, xwords.Length);

            short[] ywords = new short[count];
            yramStrategy.Read(side, address, ywords, 0, ywords.Length);

            for (int i = 0; i < count; i++)
                array[offset + i] = (xwords[i] << 16) | (ushort)ywords[i];
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void Write(Side side, int address, int[] array, int offset, int count)
        {
            short[] xwords = new short[count];
            short[] ywords = new short[count];

            for (int i = 0; i < count; i++)
            {
                xwords[i] = (short)(array[i + offset] >> 16);
                ywords[i] = (short)array[i + offset];
            }

            xramStrategy.Write(side, address, xwords, 0, xwords.Length);
            yramStrategy.Write(side, address, ywords, 0, ywords.Length);
        }
    }
}
