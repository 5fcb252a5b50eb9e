using System.Collections.Generic;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.C7Strategies
{
    internal sealed partial class I2CC7DramStrategy
    {
        /// <summary>
        /// The read counterpart of WriteUsingDebug: R0 is pointed at the address, then each 16-bit
        /// word is read and R0 incremented; for an odd count the high half of the last word is
        /// dropped.
        /// </summary>
        private void ReadUsingDebug(Side side, int address, IList<byte> array, int offset, int count)
        {
            var readWord = new byte[] {34, 0, 0};
            var readReg41IncrementB1 = new byte[] {24, 0, 0};
            var word = new byte[2];

            I2CC7SuperDebugSetR0ToAddress(side, address);

            using (var batch = new I2CCommunicationDeviceBatch(Device, side))
            {
                var emulatorReset = new byte[] {19, 0, 0};
                batch.Send(0x28, emulatorReset);
                batch.Execute();
                for (var i = 0; i < count; i += 2)
                {
                    batch.Send(0x28, readWord);
                    batch.Receive(0x28, word);
                    batch.Send(0x28, readReg41IncrementB1);
                    batch.Execute();

                    array[offset + i] = word[0];
                    if (i + 1 < count)
                    {
                        array[offset + i + 1] = word[1];
                    }
                }
            }
        }
    }
}
