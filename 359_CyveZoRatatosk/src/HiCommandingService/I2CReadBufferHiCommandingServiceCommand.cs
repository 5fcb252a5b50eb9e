/*
 * Reads a response of device-declared length from a numbered buffer over I2C, in segments no
 * larger than the strategy's maximum receive size. Execute reads only when a status callback was
 * given. ReadBuffer first reads at offset 0 and takes the total length from the first two bytes.
 * It then keeps reading at the running offset until that length is collected or the callback
 * accepts the latest chunk. Each segment read goes through a two-attempt wrapper, which builds a
 * six-byte 0x42 read command, sends it to the platform's buffered host address, checks the
 * acknowledgement and strips the platform's read header from the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.Ratatosk.Core;
using NLog;

namespace CyveZo.Ratatosk.HiCommandingService
{
    internal sealed class I2CReadBufferHiCommandingServiceCommand : I2CHiCommandingServiceCommand
    {
        /// <summary>
        /// Buffer number sent as the second byte of every read command.
        /// </summary>
        private readonly byte i2CReadBufferLocation;
        /// <summary>
        /// Called with each newly read chunk, not with the whole collected result; returning true
        /// stops further reads.
        /// </summary>
        private readonly Func<IReadOnlyList<byte>, bool> statusCallback;

        public I2CReadBufferHiCommandingServiceCommand(byte targetId, Func<IReadOnlyList<byte>, bool> statusCallback)
        {
            i2CReadBufferLocation = targetId;
            this.statusCallback = statusCallback;
        }

        public IReadOnlyList<byte> Execute(Side side, IPlatform platform, I2CCommunicationDevice i2CCommunicationDevice, HiCommandingServiceStrategy hiCommandingServiceStrategy)
        {
            if (Logger?.IsDebugEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Debug(
                    Logger,
                    this,
                    $"{nameof(side)}={side}, {nameof(platform)}={platform?.Name}, {nameof(i2CCommunicationDevice)}={i2CCommunicationDevice?.Name}, {nameof(hiCommandingServiceStrategy)}={hiCommandingServiceStrategy.GetType().Name}");
            }

            // Only the callback-present path touches the device; the null path returns an empty
            // array, not null.
            if (statusCallback != null) return ReadBuffer(side, platform, i2CCommunicationDevice, hiCommandingServiceStrategy);

            if (Logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(Logger, this, "Do nothing. statusCallback was null.");
            }

            return Array.Empty<byte>();
        }

        private List<byte> ReadBuffer(Side side, IPlatform platform, I2CCommunicationDevice communicationDevice,
            HiCommandingServiceStrategy hiCommandingServiceStrategy)
        {
            if (hiCommandingServiceStrategy == null) throw new ArgumentNullException(nameof(hiCommandingServiceStrategy));

            if (Logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(
                    Logger,
                    this, $"{nameof(side)}={side}, {nameof(platform)}={platform?.Name ?? "null"}, {nameof(communicationDevice)}={communicationDevice?.Name ?? "null"}");
            }

            // Every read, including the first, requests this many bytes, so it also caps the size
            // of each chunk.
            var readingFittingBufferSegmentSize = hiCommandingServiceStrategy.GetMaxReceiveSize(side);
            var result = new List<byte>();

            //Read data and find length of response
            var readFittingBufferSegmentWithRetry = ReadFittingBufferSegmentUntilResponse(0, readingFittingBufferSegmentSize, side, platform, communicationDevice);

            if (Logger?.IsDebugEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Debug(Logger, this, "response={" + readFittingBufferSegmentWithRetry.ToHexString() + "}");
            }

            // The first two bytes hold the payload length as a signed 16-bit value in host byte
            // order, and adding 2 counts the length field itself. Example: first bytes 0A 00 on a
            // little-endian host give 10 + 2 = 12 bytes in total.
            var responseLength = BitConverter.ToInt16(readFittingBufferSegmentWithRetry.Take(2).ToArray(), 0) + 2;

            // First data received
            var readFitting = readFittingBufferSegmentWithRetry.Take(responseLength).ToArray();
            // Take trims bytes past the declared length when the first segment is larger than the
            // response; if the segment is smaller, the whole segment is kept and the loop fetches
            // the rest.
            result.AddRange(readFitting);

            // Stops once the callback accepts the latest chunk or the collected count reaches the
            // declared length. Example: length 12 with segment size 8 reads 8 bytes at offset 0,
            // then reads at offset 8 and keeps 4.
            while (!statusCallback(readFitting) && responseLength > result.Count)
            {
                readFittingBufferSegmentWithRetry = ReadFittingBufferSegmentUntilResponse(result.Count, readingFittingBufferSegmentSize,
                    side, platform,
                    communicationDevice);
                // Only the still-missing bytes of the final segment are kept, so the result never
                // grows past the declared length.
                var bytesLeftToRead = responseLength - result.Count;
                readFitting = readFittingBufferSegmentWithRetry.Take(bytesLeftToRead).ToArray();
                result.AddRange(readFitting);
            }

            if (Logger?.IsDebugEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Debug(Logger, this, "response={" + result.ToHexString() + "}");
            }
            return result;
        }

        /// <summary>
        /// Wraps ReadFittingBufferSegment in two attempts. An exception from the first attempt is
        /// discarded. A second failure becomes an InvalidOperationException that does not carry the
        /// underlying exception.
        /// </summary>
        private byte[] ReadFittingBufferSegmentUntilResponse(int byteOffset, int bytesToRead, Side side, IPlatform platform, I2CCommunicationDevice communicationDevice)
        {
            if (Logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(Logger, this,
                    $"{nameof(byteOffset)}={byteOffset}, {nameof(bytesToRead)}={bytesToRead}, {nameof(side)}={side}, {nameof(platform)}={platform?.Name ?? "null"}, {nameof(communicationDevice)}={communicationDevice?.Name ?? "null"}");
            }

            const int Attempts = 2;
            for (var attempt = 0; attempt < Attempts; attempt++)
            {
                if (Logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(Logger, this, $"Reading fitting buffer segment attempt: {attempt + 1}");
                }
                try
                {
                    return ReadFittingBufferSegment(byteOffset, bytesToRead, side, platform,
                        communicationDevice);
                }
                catch
                {
                    // Do nothing
                }
            }
            throw new InvalidOperationException("Could not read data from fitting buffer");
        }

        private byte[] ReadFittingBufferSegment(int byteOffset, int bytesToRead, Side side, IPlatform platform,
            I2CCommunicationDevice communicationDevice)
        {
            if (platform == null) throw new ArgumentNullException(nameof(platform));

            // CreateCommandBytes narrows the offset to ushort, so larger values are rejected here
            // instead of wrapping.
            if (byteOffset > 65535) throw new ArgumentOutOfRangeException(nameof(byteOffset), "Offset must be less than or equal to 65535");
            if (Logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(Logger, this,
                    $"{nameof(byteOffset)}={byteOffset}, {nameof(bytesToRead)}={bytesToRead}, {nameof(side)}={side}, {nameof(platform)}={platform.Name ?? "null"}, {nameof(communicationDevice)}={communicationDevice?.Name ?? "null"}");
            }

            var commandBytes = CreateCommandBytes(byteOffset, bytesToRead);
            if (Logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(Logger, this, "Command to send: {" + commandBytes.ToHexString() + "}");
            }
            // The reply buffer holds the platform's read header followed by the requested bytes.
            var returnData = new byte[platform.HostI2CCommandReadHeaderSize + bytesToRead];
            // An odd reply length gets one zero byte of padding; the padding is cut off again when
            // the response is extracted.
            if (returnData.Length % 2 != 0) returnData = returnData.Concat(new[] { (byte)0x0 }).ToArray();

            using (var batch = new I2CCommunicationDeviceBatch(communicationDevice, side))
            {
                if (Logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(Logger, this, "Executing send/receive.");
                }
                batch.Send(platform.HostI2CBufferedAddress, commandBytes);
                batch.ReceiveWithRetry(platform.HostI2CBufferedAddress, returnData, RetryTimeout);
                batch.Execute();
                
                // The acknowledgement is validated against the command's first byte (0x42) before
                // the payload is extracted; a mismatch throws, which lets the retry wrapper try
                // once more.
                if (!AckCheck(returnData, commandBytes[0], platform))
                {
                    throw new CommunicationException(side, $"Invalid ack(0x{returnData[0]:x}{returnData[1]:x}) for the command 0x{commandBytes[0]:x}, 0x{commandBytes[1]:x}.");
                }

                // Skips the header and takes exactly bytesToRead, dropping any padding byte.
                var response = returnData.Skip(platform.HostI2CCommandReadHeaderSize).Take(bytesToRead).ToArray();
                if (Logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(Logger, this, "Received response={" + response.ToHexString() + "}");
                }

                return response;
            }
        }

        /// <summary>
        /// Builds 0x42, the buffer number, a 16-bit size and a 16-bit offset, each in host byte
        /// order via BitConverter. Example: offset 8 and size 32 on a little-endian host give 42 xx
        /// 20 00 08 00, where xx is the buffer number.
        /// </summary>
        private byte[] CreateCommandBytes(int byteOffset, int bytesToRead)
        {
            var offsetToRead = BitConverter.GetBytes((ushort)byteOffset);

            var sizeToRead = BitConverter.GetBytes((ushort)bytesToRead);
            return new[] { (byte)0x42, i2CReadBufferLocation, sizeToRead[0], sizeToRead[1], offsetToRead[0], offsetToRead[1] };
        }
    }
}
