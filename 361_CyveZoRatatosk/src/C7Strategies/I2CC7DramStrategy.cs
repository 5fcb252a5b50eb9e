/*
 * Reads and writes a byte-addressed memory space on a C7 platform through an I2C device, and picks
 * one of three transfer paths on each call. If the platform supports fast mode and the device's
 * message limits are large enough, the whole range goes through the command-based memory helpers.
 * Otherwise the SuperDebug flag, copied from the platform in the constructor, selects either the
 * debug path or the ISI path. Both slower paths first load an address with three-byte command
 * messages and then move two-byte words, so an odd final byte needs its own handling. The execute
 * strategy also calls the R0 setup method.
 */
using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Communication;
using Buffer = System.Buffer;

namespace CyveZo.Ratatosk.C7Strategies
{
    /// <summary>
    /// This I2C strategy is inteded to be used only on DSPs.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof (I2CCommunicationDevice), typeof (C7Platform), Protocols.I2C, SpaceName = "Dram")]
    internal sealed partial class I2CC7DramStrategy : MemorySpace8Strategy
    {
        private const int BytesPerReadOrWrite = 2;
        private const int MaxWordSize = 2;

        public I2CC7DramStrategy(CommunicationDevice device, Platform platform)
        {
            // The casts let a device or platform of the wrong type fall through to the throw, so a
            // wrong type is reported as ArgumentNullException, the same as null.
            Device = (device as I2CCommunicationDevice) ?? throw new ArgumentNullException(nameof(device), "was null or of wrong type");
            Platform = (platform as C7Platform) ?? throw new ArgumentNullException(nameof(platform), "was null or of wrong type");
            // The flag is read only once, here, so a later change to the platform's ShouldUseDebug
            // does not affect this instance.
            SuperDebug = Platform.ShouldUseDebug;
        }

        private I2CCommunicationDevice Device { get; }
        private C7Platform Platform { get; }

        /// <summary>
        /// One byte per word is the word size given to the fast helpers; the 16- and 24-bit bases
        /// pass byte offsets to this strategy.
        /// </summary>
        public int WordSizeInBytes => 1;

        /// <summary>
        /// Fast write needs the device to send more than 7 bytes (6 + word size) and fast read
        /// needs it to receive more than 3 (2 + word size); smaller devices use the slower paths
        /// even when fast mode is supported.
        /// </summary>
        public override bool CanFastWrite => Platform.IsI2CFastModeSupported && Device.MaxSendBytes > 6 + WordSizeInBytes;
        public override bool CanFastRead => Platform.IsI2CFastModeSupported && Device.MaxReceiveBytes > 2 + WordSizeInBytes;

        public override void Read(Side side, int address, byte[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            if (CanFastRead)
            {
                // The helper fills a fresh buffer from index 0, so the result is then copied into
                // the caller's array at offset.
                var buffer = new byte[count];
                I2CC7CommandBasedStrategy.ReadMemory(Device,
                                                     side,
                                                     Platform.HostI2CMaxMessageSize,
                                                     40,
                                                     address,
                                                     buffer,
                                                     WordSizeInBytes);
                Buffer.BlockCopy(buffer, 0, array, offset, count);
            }
            else if (SuperDebug)
                ReadUsingDebug(side, address, array, offset, count);
            else
                ReadUsingIsi(side, address, array, offset, count);
        }

        public override void Write(Side side, int address, byte[] array, int offset, int count)
        {
            C7InputValidation.Validate(count, array, address, offset);

            if (CanFastWrite)
            {
                // Copying the requested slice gives the helper an array that starts at index 0 and
                // holds exactly count bytes.
                var buffer = new byte[count];
                System.Buffer.BlockCopy(array, offset, buffer, 0, count);
                I2CC7CommandBasedStrategy.WriteMemory(Device,
                                                      side,
                                                      Platform.HostI2CMaxMessageSize,
                                                      40,
                                                      address,
                                                      buffer,
                                                      WordSizeInBytes);
            }
            else if (SuperDebug)
                WriteUsingDebug(side, address, array, offset, count);
            else
                WriteUsingIsi(side, address, array, offset, count);
        }

        /// <summary>
        /// Splits the 32-bit address into two 16-bit halves sent low half first, each staged by its
        /// own message and followed by its own word-send command, then adds two more commands, all
        /// executed as one batch. Example: address 0x00012345 gives {44, 0x45, 0x23} for the low
        /// half and {44, 0x01, 0x00} for the high half.
        /// </summary>
        public void I2CC7SuperDebugSetR0ToAddress(Side side, int address)
        {
            using (var batch = new I2CCommunicationDeviceBatch(Device, side))
            {
                var setReg41ToAddressLow = new byte[]
                {
                    44, (byte) (address), (byte) (address >> 8)
                };
                var setReg41ToAddressHigh = new byte[]
                {
                    44, (byte) (address >> 16), (byte) (address >> 24)
                };
                var ar5SendWord = new byte[] {14, 0, 0};
                var ar6SendWord = new byte[] {15, 0, 0};
                var ar7SendWord = new byte[] {18, 0, 0};
                var emulatorStopThenReset = new byte[] {17, 0, 0};

                // Both halves are staged with the same leading byte, so each one is sent just
                // before the word-send that follows it, and the order of these sends is kept as
                // written.
                batch.Send(40, setReg41ToAddressLow);
                batch.Send(40, ar5SendWord);
                batch.Send(40, setReg41ToAddressHigh);
                batch.Send(40, ar6SendWord);
                batch.Send(40, ar7SendWord);
                batch.Send(40, emulatorStopThenReset);
                batch.Execute();
            }
        }

        /// <summary>
        /// Executes the address setup as one batch, then receives two-byte words in chunks and
        /// copies only the requested bytes into the array at offset. Despite its name, bytesRead
        /// counts words. Example: count 5 gives 3 words, which is 6 bytes received, and the sixth
        /// byte is dropped.
        /// </summary>
        private void ReadUsingIsi(Side side, int address, IList<byte> array, int offset, int count)
        {
            int bytesRead = 0;
            int wordsToRead = (count + 1) / 2;
            // For example, a device that receives 32 bytes allows 16 words per receive.
            int maxWordsPerRead = Device.MaxReceiveBytes / 2;

            using (var batch = new I2CCommunicationDeviceBatch(Device, side))
            {
                var setReg41ToAddress = new byte[]
                {
                    54, (byte) (address), (byte) (address >> 8)
                };
                var setReg41ToBaseAddress = new byte[]
                {
                    56, (byte) (address >> 16), (byte) (address >> 24)
                };
                var loadAr0WithD = new byte[]
                {
                    58, 6, 0
                };
                var loadAr0WithDM = new byte[]
                {
                    60, 0, 0
                };

                // The address and load messages run as their own batch before any data is
                // received.
                batch.Send(0x28, setReg41ToAddress, 0, 3); // set reg41 address
                batch.Send(0x28, setReg41ToBaseAddress, 0, 3); // set reg41 base address
                batch.Send(0x28, loadAr0WithD, 0, 3);
                batch.Send(0x28, loadAr0WithDM, 0, 3);
                batch.Execute();

                while (bytesRead < wordsToRead)
                {
                    // Example: count 7 needs 4 words; with a limit of 3 words per receive, there
                    // is one receive of 3 words and then one of 1 word.
                    var wordsThisRead = Math.Min(maxWordsPerRead, wordsToRead - bytesRead);
                    var values = new byte[2 * wordsThisRead];
                    batch.Receive(0x28, values);
                    batch.Execute();

                    // Copying stops at the end of the requested range, which discards the padding
                    // byte of an odd count.
                    for (int i = 0; i < values.Length && 2 * bytesRead + i < count; i++)
                        array[offset++] = values[i];
                    bytesRead += wordsThisRead;
                }
            }
        }

        /// <summary>
        /// After the address setup, sends data messages that start with byte 60 followed by word
        /// bytes, each message capped by (MaxSendBytes - 1) / 2 words because the leading byte
        /// takes one place. An odd final byte goes in a separate message padded with zero, after
        /// setReg41Auto's second byte is changed from 1 to 2.
        /// </summary>
        private void WriteUsingIsi(Side side, int address, IList<byte> array, int offset, int count)
        {
            var bytesWritten = 0;
            var maxWordsPerWrite = (Device.MaxSendBytes - 1) / 2;

            using (var batch = new I2CCommunicationDeviceBatch(Device, side))
            {
                var setReg41ToAddress = new byte[]
                {
                    54, (byte) (address), (byte) (address >> 8)
                };
                var setReg41ToBaseAddress = new byte[]
                {
                    56, (byte) (address >> 16), (byte) (address >> 24)
                };
                var setReg41Auto = new byte[]
                {
                    58, 1, 0
                };
                batch.Send(0x28, setReg41ToAddress);
                batch.Send(0x28, setReg41ToBaseAddress);
                batch.Send(0x28, setReg41Auto);
                batch.Execute();

                while (bytesWritten < count)
                {
                    // Only the last byte of an odd count can reach this branch, because the other
                    // branch always advances by whole pairs.
                    if (count - bytesWritten == 1)
                    {
                        // last odd write
                        var lastWrite = new byte[]
                        {
                            60, 0, 0
                        };
                        setReg41Auto[1] = 2;
                        batch.Send(0x28, setReg41Auto);
                        lastWrite[1] = array[bytesWritten + offset];
                        batch.Send(0x28, lastWrite);
                        batch.Execute();
                        ++bytesWritten;
                    }
                    else
                    {
                        // Trace with count 9 and a limit of 3 words: 4 is capped to 3 (6 bytes);
                        // with 3 bytes left, 4 is capped to 3, then cut to 1 word (2 bytes); the
                        // final byte goes through the odd branch.
                        var wordsThisWrite = count / 2;
                        if (wordsThisWrite > maxWordsPerWrite)
                            wordsThisWrite = maxWordsPerWrite;
                        if (count - bytesWritten < wordsThisWrite * 2)
                            wordsThisWrite = (count - bytesWritten) / 2;

                        var writeValues = new byte[1 + 2 * wordsThisWrite];
                        writeValues[0] = 60;

                        for (var i = 0; i < wordsThisWrite; i++)
                        {
                            writeValues[1 + 2 * i] = array[offset + bytesWritten++];
                            writeValues[2 + 2 * i] = array[offset + bytesWritten++];
                        }

                        batch.Send(0x28, writeValues);
                        batch.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// For an odd count, first reads the byte just past the range so that the last word can be
        /// written as a full pair. It then sets R0 to address, sends a reset, and sends each pair
        /// followed by the increment command, with one batch executed per pair.
        /// </summary>
        private void WriteUsingDebug(Side side, int address, IReadOnlyList<byte> array, int offset, int count)
        {
            var countWritten = 0;
            var oddReadback = new byte[1];
            var writeWords = new byte[] {44, 0, 0};
            var writeReg41IncrementB1 = new byte[] {24, 0, 0};

            // Example: count 5 reads the byte at address + 5, writes two full pairs, and then
            // pairs the fifth byte with that read-back value.
            if ((count & 1) != 0) // odd number of bytes
                ReadUsingDebug(side, address + count, oddReadback, 0, 1);

            I2CC7SuperDebugSetR0ToAddress(side, address);
            
            using (var batch = new I2CCommunicationDeviceBatch(Device, side))
            {
                var emulatorReset = new byte[] {19, 0, 0};
                batch.Send(0x28, emulatorReset);
                batch.Execute();
                while (count > 1)
                {
                    writeWords[1] = array[countWritten + offset];
                    ++countWritten;
                    writeWords[2] = array[countWritten + offset];
                    ++countWritten;
                    count -= 2;
                    batch.Send(0x28, writeWords);
                    // Write emulator register 41 to increment b1. This will:
                    //  * select incremental addressing for DMEM (to allow block write)
                    //  * increment the DSP's R0
                    batch.Send(0x28, writeReg41IncrementB1);
                    batch.Execute();
                }

                // count is 1 here only when it was odd at the start, which is the only case where
                // oddReadback was filled.
                if (count == 1)
                {
                    writeWords[1] = array[countWritten + offset];
                    writeWords[2] = oddReadback[0];
                    batch.Send(0x28, writeWords);
                    batch.Send(0x28, writeReg41IncrementB1);
                    batch.Execute();
                }
            }
        }
    }
}
