/*
 * Splits a BLE direct memory access into commands that each fit the memory's maximum transfer
 * length. Both methods count in whole words and advance the address by bytes divided by
 * AddressDepth. Writes to paged memory first send a chunk that runs up to the page boundary. Both
 * are iterators, so no command is built, and no ArgumentException is thrown, until the result is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.BLEStrategies
{
    class BleDirectAccessCmdFormatter
    {
        public static IEnumerable<BleDirectWriteCommand> FormatWriteCommands(BluetoothCommunicationDevice device, MemoryInfo memoryInfo, Side side, int address, Byte[] data)
        {
            int maxSizeInWords = memoryInfo.MaxWriteLength / memoryInfo.WordSize;
		
            if (memoryInfo.Protocol.HasFlag(MemoryInfo.LolaMemoryProtocol.LolaPaged))
            {
				// Make sure that we align with page boundaries
                var firstPageRest = memoryInfo.PageSize - (address % memoryInfo.PageSize);
				
                if (firstPageRest != 0)
                {
                    var firstBytes = data.Take(firstPageRest).ToArray();
                    yield return new BleDirectWriteCommand(device, memoryInfo, side, address, firstBytes);
				
                    if (data.Length - firstPageRest == 0)
                    {
                        yield break;
                    }
				
                    data = data.Skip(firstPageRest).ToArray();
                    address += firstPageRest / memoryInfo.AddressDepth;
                }
            }
			
            var wordsUsed = 0;
            var offset = 0;
            // Integer division means any bytes past the last whole word are not sent.
            var wordsCount = data.Length / memoryInfo.WordSize;
            while (wordsUsed < wordsCount)
            {
                var wordsToWrite = wordsCount - wordsUsed;
                if (wordsToWrite > maxSizeInWords)
                {
                    wordsToWrite = maxSizeInWords;
                }
                var bytesToUse = wordsToWrite * memoryInfo.WordSize;
                var bytes = data.Skip(offset).Take(bytesToUse).ToArray();
                yield return new BleDirectWriteCommand(device, memoryInfo, side, address, bytes);
                address += bytesToUse / memoryInfo.AddressDepth;
                offset += bytesToUse;
                wordsUsed += wordsToWrite;
            }
        }

        public static IEnumerable<BleDirectReadCommand> FormatReadCommands(BluetoothCommunicationDevice device, MemoryInfo memoryInfo, Side side, int address, int lengthInBytes)
        {
            var wordSize = memoryInfo.WordSize;
            if (lengthInBytes % wordSize != 0)
            {
                throw new ArgumentException("The number of bytes to read does not fit with the word size", nameof(lengthInBytes));
            }

            var maxReadLength = memoryInfo.MaxReadLength;
            // MaxReadLength is first rounded down to a multiple of LengthAlignment. Example: 250,
            // alignment 4 and word size 2 give 124 words. A 600-byte read then becomes chunks of
            // 248, 248 and 104 bytes, with the address advancing 124 per chunk when AddressDepth
            // is 2.
            var maxSizeInWords = (maxReadLength - (maxReadLength % memoryInfo.LengthAlignment)) / wordSize;

            var wordsUsed = 0;
            var wordsCount = lengthInBytes / wordSize;
            while (wordsUsed < wordsCount)
            {
                var wordsToRead = wordsCount - wordsUsed;
                if (wordsToRead > maxSizeInWords)
                {
                    wordsToRead = maxSizeInWords;
                }
                var bytesToRead = wordsToRead*wordSize;
                yield return new BleDirectReadCommand(device, memoryInfo, side, address, bytesToRead);
                address += bytesToRead/memoryInfo.AddressDepth;
                wordsUsed += wordsToRead;
            }
        }
    }
}
