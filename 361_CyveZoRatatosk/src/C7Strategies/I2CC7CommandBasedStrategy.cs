/*
 * Builds the framed command messages the C7 takes over I2C and splits memory, register and flash
 * transfers into messages that fit a size limit. Each message goes out in its own batch: a Send
 * and a ReceiveWithRetry with the same target byte, run by Execute. The first two reply bytes must
 * then pass AckCheck. The write and read wrappers work out a word limit per message from the
 * smaller of maxMessageSize and the device's send or receive limit. They then loop over the array,
 * calling WriteOneCommand or ReadOneCommand. ReadMaxMessageSize feeds DetectI2CFastMode, which
 * stores the result on the platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Common;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.C7Strategies
{
    ///<summary>
    ///  This strategy is implementing the memory access commands for its
    ///  memory strategies.
    ///  WARNING:  Don't use commands together with spinSendAndReceive, since
    ///  we might get problems with the time between consecutive i2c-packages.
    ///  The C7 strategy simply uses I2CCommunicationDeviceBatch to batch several
    ///  byte sequences together for our i2c level.
    ///</summary>
    internal class I2CC7CommandBasedStrategy
    {
        /// <summary>
        /// ReceiveWithRetry on I2CCommunicationDevice should be larger then the largest FittingProtocol overhead time on C7. 
        /// </summary>
        private const int RetryTimeout = 1000;    // ms 

        /// <summary>
        /// Returns the max message size in bytes by doubling the third reply byte; for example,
        /// 0x20 gives 64. The result is therefore even and at most 510. Throws on a null device or
        /// a failed ack.
        /// </summary>
        public static int ReadMaxMessageSize(I2CCommunicationDevice device, Side side)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
            {
                byte[] cmdBytes = { 0x42, 0x29 };
                byte[] rxBytes = new byte[4];
                batch.Send((byte)0x25, cmdBytes);
                batch.ReceiveWithRetry((byte)0x25, rxBytes, RetryTimeout); //(0x42)READ | (0x29)MAXMESSAGESIZE
                batch.Execute();

                // The first two bytes are the ACK
                if (!AckCheck(rxBytes, cmdBytes[0]))
                {
                    throw new CommunicationException(side,
                        "Ack check is failed for the command {0}, {1}",
                        cmdBytes[0],
                        cmdBytes[1]);
                }

                // The third byte of the reply is maximum size of message,
                // measured in bytes. Must be a multiple of two.
                return rxBytes[2] * 2;
            }
        }

        /// <summary>
        /// Sends the sync-signal write with argument 1 on target 0x28 and expects only the two-byte
        /// ack back.
        /// </summary>
        public static void SendWriteSentInProgramSyncSignal(I2CCommunicationDevice device, Side side)
        {
            using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
            {
                byte[] cmdBytes = { 0x30, 1 };
                byte[] rxBytes = new byte[2];
                batch.Send((byte)0x28, cmdBytes);
                batch.ReceiveWithRetry((byte)0x28, rxBytes, RetryTimeout); //(0x30)WRITE_SYNC | (0x31)SENTINPROGRAMSYNCSIGNAL
                batch.Execute();

                // The first two bytes are the ACK
                if (!AckCheck(rxBytes, cmdBytes[0]))
                {
                    throw new CommunicationException(side,
                        "Ack check is failed for the command {0}, {1}",
                        cmdBytes[0],
                        cmdBytes[1]);
                }
            }
        }

        /// <summary>
        /// Same exchange as the one above, but on target 0x25 with command byte 0x41. ResetDsp
        /// calls it to halt the DSP before the platform reset.
        /// </summary>
        public static void SendWriteCmdHaltNoResetSyncSignal(I2CCommunicationDevice device, Side side)
        {
            using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
            {
                byte[] cmdBytes = { 0x41, 1 };
                byte[] rxBytes = new byte[2];
                batch.Send((byte)0x25, cmdBytes);
                batch.ReceiveWithRetry((byte)0x25, rxBytes, RetryTimeout);
                batch.Execute();

                // The first two bytes are the ACK
                if (!AckCheck(rxBytes, cmdBytes[0]))
                {
                    throw new CommunicationException(side,
                        string.Format("Ack check is failed for the command {0}, {1}",
                        cmdBytes[0],
                        cmdBytes[1]));
                }
            }
        }

        /// <summary>
        /// Frames one write: a command byte (0x53 for 3-byte words, else 0x52), then location, word
        /// count, a 24-bit little-endian address and the payload. For example, address 0x6E00 goes
        /// out as 00 6E 00, and two 2-byte words make a 10-byte message.
        /// </summary>
        private static void WriteOneCommand(I2CCommunicationDevice device, Side side, byte location, int address, byte[] array, int offset, int wordsToWrite, int wordSize)
        {
            byte[] cmdBytes = new byte[6 + (wordsToWrite * wordSize)];

            cmdBytes[0] = wordSize == 3 ? (byte)0x53 : (byte)0x52;    // WRITE | WRITE24
            cmdBytes[1] = location;
            // The count is in words and must fit in one byte; the callers cap it at 254.
            cmdBytes[2] = (byte)wordsToWrite;
            cmdBytes[3] = (byte)(address & 0xFF);
            cmdBytes[4] = (byte)((address >> 8) & 0xFF);
            cmdBytes[5] = (byte)((address >> 16) & 0xFF);

            // Copies wordsToWrite * wordSize bytes from offset, so the array must hold that many
            // bytes past offset.
            Buffer.BlockCopy(array, offset, cmdBytes, 6, wordsToWrite * wordSize);

            // Due to the way C7 is handling i2c messages, we have to make sure 
            if (cmdBytes.Length % 2 != 0)
            {
                // Odd-length messages get one zero byte appended. For example, five 3-byte words
                // give 6 + 15 = 21 bytes, which are sent as 22.
                cmdBytes = cmdBytes.Concat(new byte[] { 0x00 }).ToArray();
            }

            using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
            {
                // The first two bytes are the ACK
                byte[] rxBytes = new byte[2];
                batch.Send((byte)0x25, cmdBytes);
                batch.ReceiveWithRetry((byte)0x25, rxBytes, RetryTimeout);
                batch.Execute();

                // The first two bytes are the ACK
                if (!AckCheck(rxBytes, cmdBytes[0]))
                {
                    // The error shows both reply bytes and the first two command bytes in hex.
                    throw new CommunicationException(side,
                        "Invalid ack(0x{0:x}{1:x}) for the command 0x{2:x}, 0x{3:x}.",
                        rxBytes[0],
                        rxBytes[1],
                        cmdBytes[0],
                        cmdBytes[1]);
                }
            }
        }

        /// <summary>
        /// Splits a memory write into messages. The address advances by one per word, so addresses
        /// count words, not bytes. Trailing bytes that don't make a whole word are not sent.
        /// </summary>
        internal static void WriteMemory(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
        {
            // Per-message word limit: round the size down to even, remove the 6-byte header,
            // divide by wordSize and cap at 254. For example, maxMessageSize 64 with wordSize 3
            // gives (64 - 6) / 3 = 19 words.
            int cmdWordsLimit = LimitToMaxEvenByte((Math.Min(maxMessageSize, device.MaxSendBytes) / 2 * 2 - 6) / wordSize);

            int totalWordsToWrite = array.Length / wordSize;
            int currentAddress = address;
            int currentSummedWords = 0;
            while (currentSummedWords < totalWordsToWrite)
            {
                int wordsToWrite = totalWordsToWrite - currentSummedWords;
                if (wordsToWrite > cmdWordsLimit)
                {
                    wordsToWrite = cmdWordsLimit;
                }

                // The byte offset into the array is the number of words already sent times
                // wordSize.
                WriteOneCommand(device, side, location, currentAddress, array, currentSummedWords * wordSize, wordsToWrite, wordSize);

                currentAddress += wordsToWrite;
                currentSummedWords += wordsToWrite;
            }
        }

        /// <summary>
        /// Writes flash one byte per word, so the address and the count both advance in bytes.
        /// Chunks before the last use location 0x23; the chunk that finishes the array uses 0x24,
        /// even when it is the only chunk. Progress events go out before each chunk and once more
        /// at 100.
        /// </summary>
        internal static void WriteFlash(I2CCommunicationDevice device, Side side, int maxMessageSize, int address, byte[] array)
        {
            int maxPacketSize = Math.Min(maxMessageSize, device.MaxSendBytes);

            // For example, a 64-byte packet leaves 58 bytes of payload per message. The cap of 254
            // also keeps the count within one byte.
            int writeMax = maxPacketSize / 2 * 2 - 6;

            int cmdWordsLimit = LimitToMaxEvenByte(writeMax);

            int currentSummedWords = 0;
            int currentAddress = address;
            byte location = 0x23;

            while (currentSummedWords < array.Length)
            {
                // The percentage uses integer division. An empty array skips the loop, so no
                // division by zero occurs and only the final 100 event fires.
                device.OnCommunicationDeviceEvent(
                    new CommunicationDeviceProgressEvent(currentSummedWords * 100 / array.Length, "Writing flash", side));
                int wordsToWrite = array.Length - currentSummedWords;
                if (wordsToWrite > cmdWordsLimit)
                {
                    wordsToWrite = cmdWordsLimit;
                }
                else
                {
                    location = 0x24;
                }

                WriteOneCommand(device, side, location, currentAddress, array, currentSummedWords, wordsToWrite, 1);

                currentAddress += wordsToWrite;
                currentSummedWords += wordsToWrite;
            }

            device.OnCommunicationDeviceEvent(
                new CommunicationDeviceProgressEvent(100, "Writing flash", side));
        }

        /// <summary>
        /// Works like WriteMemory, but every chunk goes to the same address, so a long array is
        /// written to one register in several messages.
        /// </summary>
        internal static void WriteRegister(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
        {
            int cmdWordsLimit = LimitToMaxEvenByte((Math.Min(maxMessageSize, device.MaxSendBytes) / 2 * 2 - 6) / wordSize);

            int totalWordsToWrite = array.Length / wordSize;
            int currentSummedWords = 0;
            while (currentSummedWords < totalWordsToWrite)
            {
                int wordsToWrite = totalWordsToWrite - currentSummedWords;
                if (wordsToWrite > cmdWordsLimit)
                {
                    wordsToWrite = cmdWordsLimit;
                }

                WriteOneCommand(device, side, location, address, array, currentSummedWords * wordSize, wordsToWrite, wordSize);
                currentSummedWords += wordsToWrite;
            }
        }

        /// <summary>
        /// Sends a 6-byte request framed like a write header (0x43 for 3-byte words, else 0x42).
        /// The reply must hold two ack bytes, then the data, padded to even length. Only the data
        /// bytes, not the pad, are copied into the array at offset.
        /// </summary>
        private static void ReadOneCommand(I2CCommunicationDevice device, Side side, byte location, int address, byte[] array, int offset, int wordsToRead, int wordSize)
        {
            byte[] transRequest = new byte[6];
            byte[] ack = new byte[2 + (wordsToRead * wordSize)];

            // Due to the way C7 is handling i2c messages, we have to make sure 
            if (ack.Length % 2 != 0)
            {
                // For example, one 3-byte word needs 2 + 3 = 5 reply bytes, so 6 are received.
                ack = ack.Concat(new byte[] { 0x00 }).ToArray();
            }

            transRequest[0] = wordSize == 3 ? (byte)0x43 : (byte)0x42;    // READ | READ24
            transRequest[1] = location;
            transRequest[2] = (byte)wordsToRead;
            transRequest[3] = (byte)(address & 0xFF);
            transRequest[4] = (byte)((address >> 8) & 0xFF);
            transRequest[5] = (byte)((address >> 16) & 0xFF);

            using (I2CCommunicationDeviceBatch batch = new I2CCommunicationDeviceBatch(device, side))
            {
                batch.Send((byte)0x25, transRequest);
                batch.ReceiveWithRetry((byte)0x25, ack, RetryTimeout);
                batch.Execute();

                // The first two bytes are the ACK
                if (!AckCheck(ack, transRequest[0]))
                {
                    throw new CommunicationException(side,
                        "Invalid ack(0x{0:x}{1:x}) for the command 0x{2:x}, 0x{3:x}.",
                        ack[0],
                        ack[1],
                        transRequest[0],
                        transRequest[1]);
                }
            }

            Buffer.BlockCopy(ack, 2, array, offset, wordsToRead * wordSize);
        }

        /// <summary>
        /// The limit removes the 2-byte ack instead of the 6-byte header; for example, 64 bytes
        /// with wordSize 2 gives 31 words. Addresses advance by words, as in WriteMemory.
        /// </summary>
        internal static void ReadMemory(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
        {
            int cmdWordsLimit = LimitToMaxEvenByte((Math.Min(maxMessageSize, device.MaxReceiveBytes) / 2 * 2 - 2) / wordSize);

            int totalWordsToRead = array.Length / wordSize;
            int currentAddress = address;
            int currentSummedWords = 0;
            while (currentSummedWords < totalWordsToRead)
            {
                int wordsToRead = totalWordsToRead - currentSummedWords;
                if (wordsToRead > cmdWordsLimit)
                {
                    wordsToRead = cmdWordsLimit;
                }

                ReadOneCommand(device, side, location, currentAddress, array, currentSummedWords * wordSize, wordsToRead, wordSize);

                currentAddress += wordsToRead;
                currentSummedWords += wordsToRead;
            }
        }

        /// <summary>
        /// Reads repeatedly from one fixed address and fills the array chunk by chunk.
        /// </summary>
        internal static void ReadRegister(I2CCommunicationDevice device, Side side, int maxMessageSize, byte location, int address, byte[] array, int wordSize)
        {
            int cmdWordsLimit = LimitToMaxEvenByte((Math.Min(maxMessageSize, device.MaxReceiveBytes) / 2 * 2 - 2) / wordSize);

            int totalWordsToRead = array.Length / wordSize;
            int currentSummedWords = 0;
            while (currentSummedWords < totalWordsToRead)
            {
                int wordsToRead = totalWordsToRead - currentSummedWords;
                if (wordsToRead > cmdWordsLimit)
                {
                    wordsToRead = cmdWordsLimit;
                }

                ReadOneCommand(device, side, location, address, array, currentSummedWords * wordSize, wordsToRead, wordSize);
                currentSummedWords += wordsToRead;
            }
        }

        /// <summary>
        /// Reads flash bytes from location 0x23. The limit is capped at 255 and then made even: a
        /// 64-byte limit gives 62, and a 300-byte limit gives 254. Progress is reported as in
        /// WriteFlash.
        /// </summary>
        internal static void ReadFlash(I2CCommunicationDevice device, Side side, int maxMessageSize, int address, byte[] array)
        {
            int limit = Math.Min(0xFF, Math.Min(maxMessageSize, device.MaxReceiveBytes) - 2) & ~1;

            int currentSummedWords = 0;
            int currentAddress = address;

            while (currentSummedWords < array.Length)
            {
                device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(currentSummedWords * 100 / array.Length, "Reading flash", side));
                int wordsToRead = array.Length - currentSummedWords;
                if (wordsToRead > limit)
                {
                    wordsToRead = limit;
                }

                ReadOneCommand(device, side, 0x23, currentAddress, array, currentSummedWords, wordsToRead, 1);
                currentAddress += wordsToRead;
                currentSummedWords += wordsToRead;
            }

            device.OnCommunicationDeviceEvent(new CommunicationDeviceProgressEvent(100, "Reading flash", side));
        }

        /// <summary>
        /// Caps a word count at 254 so it fits the one-byte count field.
        /// </summary>
        private static int LimitToMaxEvenByte(int value)
        {
            return Math.Min(0xFF - 1, value);
        }

        /// <summary>
        /// A reply passes only if it has at least two bytes, its first byte echoes the command byte
        /// and its second is the Ack message type. A null buffer fails.
        /// </summary>
        private static bool AckCheck(IReadOnlyList<byte> buffer, byte command)
        {
            return buffer != null && buffer.Count >= 2 && buffer[0] == command && buffer[1] == (byte)MessageType.Ack;
        }

        /// <summary>
        /// Trying send an I2C fast mode commands 
        /// </summary>
        /// <returns>
        /// Returns true if C7 I2C supports fast mode I2C
        /// In case of any error, returns false
        /// </returns>
        internal static bool DetectI2CFastMode(C7Platform platform, I2CCommunicationDevice device, Side side)
        {
            // Clear the fast mode info.
            // In case if the read (below) operation is fail,
            // We have to protect a system against to the following errors:
            // - stuck of the i2c bus
            // - bad user experience with slow performance
            platform.ClearI2CFastMode(device, side);

            // With a null device nothing is read, and any exception from the read is swallowed.
            // Either way, the answer comes from IsI2CFastModeSupported, read after the clear above
            // and after the size was stored, if it was.
            try
            {
                // Try to send an I2C fast mode commands
                if (device != null)
                {
                    platform.HostI2CMaxMessageSize = I2CC7CommandBasedStrategy.ReadMaxMessageSize(device, side);
                }
            }
            catch
            {
                // If no exception is happened, we assume DSP is supported of I2C fast mode.
            }

            return platform.IsI2CFastModeSupported;
        }


    }
}
