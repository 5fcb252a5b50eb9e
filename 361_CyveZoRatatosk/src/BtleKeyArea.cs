/*
 * Reads a fixed 1050-byte block from the device NVRAM over I2C and splits it into two 514-byte
 * certificate parts, a 16-byte IRK and a 6-byte BTLE address. Read sets an indicator word, boots
 * the channel, reads, clears the indicator and boots again. Any failure in that sequence is
 * rethrown as a CommunicationException for the channel's side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
    public class BtleKeyArea
    {
        private const int StartAddress = 0x7800;
        private const int Size = 1050; // 2 * 514 + 16 + 6 -- CertificatePartA + CertificatePartB + IRK + BTLE address
        private I2CCoyote4NvramStrategy4103 strategy;

        public byte[] CertificatePartA { get; private set; }
        public byte[] CertificatePartB { get; private set; }
        public byte[] IRK { get; private set; }
        public byte[] BtleAddress { get; private set; }

        public void Read(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            try
            {
                // The strategy is stored in a field because SetIndicator writes through it, so it
                // has to exist before the first SetIndicator call.
                strategy = new I2CCoyote4NvramStrategy4103(channel.Device);

                SetIndicator(channel.Side, true);
                channel.Boot(BootType.Normal);

                var buffer = new byte[Size];
                strategy.Read(channel.Side, StartAddress + 0x80000, buffer, 0, Size);

                var buffers = new List<byte>(buffer);

                CertificatePartA = buffers.GetRange(0, 514).ToArray();
                CertificatePartB = buffers.GetRange(514, 514).ToArray();
                IRK = buffers.GetRange(1028, 16).ToArray();
                // The offsets follow the Size sum: 0 to 513, 514 to 1027, 1028 to 1043, then the
                // rest from 1044, which is exactly 6 bytes of a 1050-byte buffer.
                BtleAddress = buffers.Skip(1044).ToArray(); // 6 bytes

                SetIndicator(channel.Side, false);
                channel.Boot(BootType.Normal);
            }
            catch (Exception exception)
            {
                throw new CommunicationException(channel.Side, "Failed to read BTLE key area.", exception);
            }
        }

        private void SetIndicator(Side side, bool value)
        {
            short data = value ? (short)1 : (short)0;
            strategy.Write(side, 0x2D004, BitConverter.GetBytes(data), 0, sizeof(short));
        }
    }
}
