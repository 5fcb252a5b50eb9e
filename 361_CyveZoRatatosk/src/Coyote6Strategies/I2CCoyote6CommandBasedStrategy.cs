namespace CyveZo.Ratatosk.Coyote6Strategies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// Sends framed DSP commands over I2C; every reply starts with the echoed command byte and then
    /// 0x02, which AckCheck requires before any payload is used.
    /// </summary>
    internal class I2CCoyote6CommandBasedStrategy
    {
        private const int RetryTimeout = 1000;

        /// <summary>
        /// Reads the max host message size.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="side">The side.</param>
        /// <returns>The max host message size</returns>
        /// <exception cref="CommunicationException">Ack check is failed for the command {0}, {1}</exception>
        public static int ReadMaxMessageSize(I2CCommunicationDevice device, Side side)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            using (var cdb = new I2CCommunicationDeviceBatch(device, side))
            {
                var txBuffer = new byte[] { 0x42, 0x29 };
                var rxBuffer = new byte[4];

                ////Read the DSP configuration (max message size).
                cdb.Send(0x25, txBuffer);
                cdb.ReceiveWithRetry(0x25, rxBuffer, RetryTimeout);
                cdb.Execute();

                // The reply is only trusted after the first byte echoes the command and the second
                // is 0x02.
                if (!AckCheck(rxBuffer, txBuffer[0]))
                {
                    throw new CommunicationException(side, "Ack check is failed for the command {0}, {1}", txBuffer[0], txBuffer[1]);
                }

                // The third reply byte is multiplied by two to get a byte count, e.g. 0x40 gives
                // 128.
                return rxBuffer[2] * 2;
            }
        }

        /// <summary>
        /// Sets the device mode and enable LDO.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="side">The side.</param>
        /// <exception cref="CommunicationException">Ack check is failed for the command {0}, {1}</exception>
        internal static void EnableLdo(I2CCommunicationDevice device, Side side)
        {
            using (var cdb = new I2CCommunicationDeviceBatch(device, side))
            {
                var txBuffer = new byte[] { 0x52, 0x2B };
                var rvBuffer = new byte[2];

                ////Set the device mode to Fast mode(400KHz), module remains in reset & sets ldo_en.
                cdb.Send(0x25, txBuffer);
                cdb.ReceiveWithRetry(0x25, rvBuffer, RetryTimeout);
                cdb.Execute();

                if (!AckCheck(rvBuffer, txBuffer[0]))
                {
                    throw new CommunicationException(side, "Ack check is failed for the command {0}, {1}", txBuffer[0], txBuffer[1]);
                }
            }
        }

        /// <summary>
        /// Writes one command.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="side">The side.</param>
        /// <param name="location">The location of the memory.</param>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="wordsToWrite">The words to write.</param>
        /// <param name="wordSize">Size of the word.</param>
        /// <exception cref="CommunicationException">Invalid Ack for the command 0x?? ...</exception>
        private static void WriteOneCommand(
            I2CCommunicationDevice device,
            Side side,
            byte location,
            int address,
            byte[] array,
            int offset,
            int wordsToWrite,
            int wordSize)
        {
            // Write to Dsp message.
            var txBuffer = new byte[6 + (wordsToWrite * wordSize)];
            
            // The command byte picks the word width: 0x53 for 3-byte words, 0x52 for 2-byte words.
            txBuffer[0] = wordSize == 3 ? (byte)0x53 : (byte)0x52;
            txBuffer[1] = location;
            // The word count goes into a single byte, so a chunk larger than 255 words would be
            // truncated here.
            txBuffer[2] = (byte)wordsToWrite;
            // The address goes out as three bytes, least significant first; bits above 23 are
            // dropped.
            txBuffer[3] = (byte)(address & 0xff);
            txBuffer[4] = (byte)((address >> 8) & 0xff);
            txBuffer[5] = (byte)((address >> 16) & 0xff);

            Buffer.BlockCopy(array, offset, txBuffer, 6, wordsToWrite * wordSize);

            ////Ensure Dsp sends an even number of bytes.
            if (txBuffer.Length % 2 != 0)
            {
                // Padding adds one zero byte after the payload; the header still gives the true
                // word count.
                txBuffer = txBuffer.Concat(new byte[1]).ToArray();
            }

            using (var cdb = new I2CCommunicationDeviceBatch(device, side))
            {
                var rvBuffer = new byte[2];

                cdb.Send(0x25, txBuffer);
                cdb.ReceiveWithRetry(0x25, rvBuffer, RetryTimeout);
                cdb.Execute();

                if (!AckCheck(rvBuffer, txBuffer[0]))
                {
                    throw new CommunicationException(side, "Invalid ack(0x{0:x}{1:x}) for the command 0x{2:x}, 0x{3:x}.", rvBuffer[0], rvBuffer[1], txBuffer[0], txBuffer[1]);
                }
            }
        }

        /// <summary>
        /// Write memory.
        /// </summary>
        /// <param name="device">The I2C device.</param>
        /// <param name="side">The side to read from</param>
        /// <param name="maxMessageSize">The max message size.</param>
        /// <param name="location">The location of the memory.</param>
        /// <param name="address">The address to read from</param>
        /// <param name="array">The array to write</param>
        /// <param name="wordSize">Size of the word (2 or 3 bytes)</param>
        internal static void WriteMemory(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
        {
            // The limit is rounded down to an even number before the 6-byte header is subtracted,
            // then divided into whole words. For example, a limit of 64 with 3-byte words gives
            // (64 - 6) / 3 = 19 words per chunk.
            int maxRequestWords = (Math.Min(maxMessageSize, device.MaxSendBytes) / 2 * 2 - 6) / wordSize;
            int index = 0;
            int arrayIndex = 0;
            // Trailing bytes that do not fill a whole word are never written.
            int length = array.Length / wordSize;

            while (index < length)
            {
                var wordsToRead = Math.Min(maxRequestWords, length - index);
                WriteOneCommand(device, side, location, address, array, arrayIndex, wordsToRead, wordSize);
                // The address moves forward in words, not bytes, so memory is word-addressed.
                address += wordsToRead;
                arrayIndex += wordsToRead * wordSize;
                index += wordsToRead;
            }
        }

        /// <summary>
        /// Writes the flash.
        /// </summary>
        /// <param name="device">The I2C device.</param>
        /// <param name="side">The side to read from</param>
        /// <param name="maxMessageSize">The max message size.</param>
        /// <param name="address">The address to read from</param>
        /// <param name="array">The array to write</param>
        internal static void WriteFlash(I2CCommunicationDevice device, Side side, int maxMessageSize, int address, byte[] array)
        {
            // Here the chunk limit is in bytes, since flash is sent as 2-byte words; an odd byte
            // count would lose its last byte through the halving below.
            int maxRequestWords = Math.Min(maxMessageSize, device.MaxSendBytes) / 2 * 2 - 6;
            int index = 0;
            int arrayIndex = 0;

            ////Issue the flash write command with Burst MOD1 is set.
            byte command = 0x23;

            while (index < array.Length)
            {
                // Progress is reported before each chunk, so 100 is only reached by the final
                // report after the loop.
                device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent((index * 100) / array.Length, "Writing flash", side));
                var wordsToRead = array.Length - index;

                if (wordsToRead > maxRequestWords)
                {
                    // Every chunk except the last is sent with 0x23; the last chunk switches to
                    // 0x24. A single-chunk write uses only 0x24.
                    wordsToRead = maxRequestWords;
                }
                else
                {
                    ////Issue the flash write command with Burst MOD0 is set.
                    command = 0x24;
                }

                WriteOneCommand(device, side, command, address, array, arrayIndex, wordsToRead / 2, 2);
                // Unlike WriteMemory, the flash address moves forward by bytes here.
                address += wordsToRead;
                arrayIndex += wordsToRead;
                index += wordsToRead;
            }

            device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(100, "Writing flash", side));
        }

        /// <summary>
        /// Writes the register.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="side">The side.</param>
        /// <param name="maxMessageSize">Maximum size of the message.</param>
        /// <param name="location">The location.</param>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="wordSize">Size of the word.</param>
        internal static void WriteRegister(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
        {
            int maxRequestWords = (Math.Min(maxMessageSize, device.MaxSendBytes) / 2 * 2 - 6) / wordSize;
            int index = 0;
            int arrayIndex = 0;
            int length = array.Length / wordSize;

            while (index < length)
            {
                var wordsToRead = Math.Min(maxRequestWords, length - index);
                WriteOneCommand(device, side, location, address, array, arrayIndex, wordsToRead, wordSize);
                // The address is not advanced, so every chunk goes to the same register address.
                arrayIndex += wordsToRead * wordSize;
                index += wordsToRead;
            }
        }

        /// <summary>
        /// Reads the one command.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="side">The side.</param>
        /// <param name="location">The location.</param>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="wordsToRead">The words to read.</param>
        /// <param name="wordSize">Size of the word.</param>
        /// <exception cref="CommunicationException">Message was not acknowledged with code 2</exception>
        private static void ReadOneCommand(
            I2CCommunicationDevice device, 
            Side side,
            byte location, 
            int address, 
            byte[] array, 
            int offset, 
            int wordsToRead, 
            int wordSize)
        {
            // Read from Dsp message.
            var txBuffer = new byte[6];
            // The reply holds a 2-byte ack followed by the payload.
            var rvBuffer = new byte[2 + (wordsToRead * wordSize)];
            
            // Ensure Dsp reply will have an even number of bytes.
            if (rvBuffer.Length % 2 != 0)
            {
                rvBuffer = rvBuffer.Concat(new byte[1]).ToArray();
            }

            txBuffer[0] = wordSize == 3 ? (byte)0x43 : (byte)0x42;
            txBuffer[1] = location;
            txBuffer[2] = (byte)wordsToRead;
            txBuffer[3] = (byte)(address & 0xff);
            txBuffer[4] = (byte)((address >> 8) & 0xff);
            txBuffer[5] = (byte)((address >> 16) & 0xff);

            using (var cdb = new I2CCommunicationDeviceBatch(device, side))
            {
                cdb.Send(0x25, txBuffer);
                cdb.ReceiveWithRetry(0x25, rvBuffer, RetryTimeout);
                cdb.Execute();

                if (!AckCheck(rvBuffer, txBuffer[0]))
                {
                    throw new CommunicationException(side, "Invalid ack(0x{0:x}{1:x}) for the command 0x{2:x}, 0x{3:x}.", rvBuffer[0], rvBuffer[1], txBuffer[0], txBuffer[1]);
                }
            }
            
            // The data is copied out only after the ack passes, so the caller's array is left
            // untouched when the ack fails.
            Buffer.BlockCopy(rvBuffer, 2, array, offset, wordsToRead * wordSize);
        }

        /// <summary>
        /// Reads the memory.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="side">The side.</param>
        /// <param name="maxMessageSize">The maximum message size.</param>
        /// <param name="location">The location.</param>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="wordSize">Size of the word.</param>
        internal static void ReadMemory(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
        {
            // Only the 2-byte ack is subtracted here, because the limit applies to the reply size
            // rather than to the request.
            int maxRequestWordCount = (Math.Min(maxMessageSize, device.MaxReceiveBytes) / 2 * 2 - 2) / wordSize;
            int index = 0;
            int arrayIndex = 0;
            int length = array.Length / wordSize;

            while (index < length)
            {
                var wordsToRead = Math.Min(maxRequestWordCount, length - index);
                ReadOneCommand(device, side, location, address, array, arrayIndex, wordsToRead, wordSize);
                address += wordsToRead;
                arrayIndex += wordsToRead * wordSize;
                index += wordsToRead;
            }
        }

        /// <summary>
        /// Reads the register.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="side">The side.</param>
        /// <param name="maxMessageSize">Maximum size of the message.</param>
        /// <param name="location">The location.</param>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="wordSize">Size of the word.</param>
        internal static void ReadRegister(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
        {
            int maxRequestWordCount = (Math.Min(maxMessageSize, device.MaxReceiveBytes) / 2 * 2 - 2) / wordSize;
            int index = 0;
            int arrayIndex = 0;
            int length = array.Length / wordSize;

            while (index < length)
            {
                int wordsToRead = Math.Min(maxRequestWordCount, length - index);
                ReadOneCommand(device, side, location, address, array, arrayIndex, wordsToRead, wordSize);
                arrayIndex += wordsToRead * wordSize;
                index += wordsToRead;
            }
        }

        /// <summary>
        /// Reads the flash.
        /// </summary>
        /// <param name="device">The I2C device.</param>
        /// <param name="side">The side to read from</param>
        /// <param name="maxMessageSize">The max message size.</param>
        /// <param name="address">The address to read from</param>
        /// <param name="array">The array to write</param>
        internal static void ReadFlash(I2CCommunicationDevice device, Side side, int maxMessageSize, int address, byte[] array)
        {
            // The limit is in bytes; each ReadOneCommand call asks for half as many 2-byte words.
            int maxRequestWordCount = (Math.Min(maxMessageSize, device.MaxReceiveBytes) / 2 * 2) - 2;
            int index = 0;
            int arrayIndex = 0;

            while (index < array.Length)
            {
                device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent((index * 100) / array.Length, "Reading flash", side));
                var wordsToRead = array.Length - index;
                if (wordsToRead > maxRequestWordCount)
                {
                    wordsToRead = maxRequestWordCount;
                }

                // Location 0x23 is used for every flash read chunk, including the last one.
                ReadOneCommand(device, side, 0x23, address, array, arrayIndex, wordsToRead / 2, 2);
                address += wordsToRead;
                arrayIndex += wordsToRead;
                index += wordsToRead;
            }

            device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(100, "Reading flash", side));
        }

        /// <summary>
        /// Ack check.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="command">The command.</param>
        /// <returns><c>true</c> if the ack is valid</returns>
        private static bool AckCheck(IReadOnlyList<byte> buffer, byte command)
        {
            return buffer != null && buffer.Count >= 2 && buffer[0] == command && buffer[1] == 0x02;
        }

        /// <summary>
        /// Performs a read to see if the I2C fast mode is supported
        /// </summary>
        /// <param name="platform">The platform</param>
        /// <param name="device">The device</param>
        /// <param name="side">The side</param>
        /// <returns>true if I2C fast mode is supported</returns>
        internal static bool DetectI2CFastMode(Coyote6Platform platform, I2CCommunicationDevice device, Side side)
        {
            // Fast mode is cleared first, so the result reflects only this probe; if the read
            // fails, the cleared state is kept.
            platform.ClearI2CFastMode(device, side);

            try
            {
                if (device != null)
                {
                    // Any failure, including a missing device, leaves fast mode unsupported rather
                    // than throwing.
                    platform.HostI2CMaxMessageSize = ReadMaxMessageSize(device, side);
                }
            }
            catch
            {
                ////Do not care
            }

            return platform.IsI2CFastModeSupported;
        }
    }
}
