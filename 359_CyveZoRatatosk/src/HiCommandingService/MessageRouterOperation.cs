/*
 * Sends and receives message-router traffic over I2C at the fixed target address 0x40. It does
 * this by filling this operation's command list and handing the operation to the channel's
 * commanding strategy. Read and Write each take the device mutex, clear the shared list, add
 * exactly one command and run it before the mutex is released. This way the list exposed through
 * HiCommandingServiceCommands holds just that command while the strategy runs. Write first cuts
 * the payload into segments sized by the strategy's maximum send size for the channel side. Both
 * calls use a 30-second timeout unless Read is given one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.Ratatosk.ResourceManaging;

namespace CyveZo.Ratatosk.HiCommandingService
{
    /// <summary>
    ///     Specialized operation for Platform.
    /// </summary>
    public sealed class MessageRouterOperation : HiCommandingServiceOperation
    {
        /// <summary>
        /// The message router address
        /// </summary>
        private const byte MessageRouterAddress = 0x40;

        /// <summary>
        /// The default timeout
        /// </summary>
        private readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The hi commanding service commands
        /// </summary>
        private readonly List<HiCommandingServiceCommand> _hiCommandingServiceCommands =
            new List<HiCommandingServiceCommand>();

        /// <summary>
        /// The logger
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger(LoggingKeys.HiCommandingServiceLogKey);

        /// <summary>
        /// Gets the hi commanding service commands.
        /// </summary>
        /// <value>
        /// The hi commanding service commands.
        /// </value>
        public override IReadOnlyList<HiCommandingServiceCommand> HiCommandingServiceCommands => _hiCommandingServiceCommands.AsReadOnly();

        /// <summary>
        /// Reads from the specified channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="dataCallback">The data callback.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>The data read</returns>
        /// <exception cref="System.ArgumentNullException">channel</exception>
        public IReadOnlyList<byte> Read(Channel channel, Func<IReadOnlyList<byte>, bool> dataCallback, TimeSpan? timeout = null)
        {
            // Checked before logging and locking, since both dereference channel.
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            if (_logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                    $"side={channel.Side}, currentProtocol={channel.CurrentProtocol}, timeout={timeout}");
            }

            // The mutex is named per device, so two calls through this class on the same device
            // cannot interleave while the list is rebuilt and executed.
            using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(channel.Device)))
            {
                // The list is instance state reused by every call, so it is emptied first;
                // otherwise commands from an earlier Read or Write would still be in it.
                _hiCommandingServiceCommands.Clear();

                // dataCallback goes to the read command unchanged; this method never calls it
                // itself.
                _hiCommandingServiceCommands.Add(new I2CReadBufferHiCommandingServiceCommand(MessageRouterAddress, dataCallback));
                if (_logger.IsTraceEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this,
                        $"Adding {nameof(I2CReadBufferHiCommandingServiceCommand)} targeting address 0x{MessageRouterAddress:X}");
                }

                if (_logger.IsTraceEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this,
                        "Executing read command.");
                }

                // ToArray runs inside the using block, so the result is fully materialised before
                // the mutex is released; a null timeout falls back to 30 seconds.
                return channel.GetHiCommandingServiceStrategy()
                    .ExecuteCommand(this, channel.Side, timeout ?? _defaultTimeout)
                    .ToArray();
            }
        }

        /// <summary>
        /// Writes the specified channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="data">The data.</param>
        public void Write(Channel channel, IReadOnlyList<byte> data)
        {
            if (_logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                    $"side={channel.Side}, currentProtocol={channel.CurrentProtocol}");
            }

            // Same per-device lock as Read, covering both the list rebuild and the strategy write.
            using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(channel.Device)))
            {

                if (_logger.IsDebugEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                        $"Preparing to write {nameof(I2CWriteHiCommandingServiceCommand)} to 0x{MessageRouterAddress}: {{{data.ToHexString()}}}");
                }

                _hiCommandingServiceCommands.Clear();
                // Segment size follows the strategy's limit for this side, so the same data can be
                // split differently on channels with different limits.
                var command = new I2CWriteHiCommandingServiceCommand(MessageRouterAddress, data)
                {
                    // We need to add the segments (see Messagerouter protocol)
                    Segments = GenerateSegments(channel.GetHiCommandingServiceStrategy().GetMaxSendSize(channel.Side),
                        data)
                };
                _hiCommandingServiceCommands.Add(command);
                if (_logger.IsDebugEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                        "Writing...");
                }

                // Always uses the 30-second default, because Write takes no timeout argument.
                channel.GetHiCommandingServiceStrategy().Write(this, channel.Side, _defaultTimeout);
                if (_logger.IsDebugEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                        "...done writing.");
                }

            }
        }

        /// <summary>
        /// Generate segments (see Messagerouter protocol)
        /// Create "MessageRouter segments", i.e. the payload follows by a 0 based index.
        /// </summary>
        /// <param name="maxSizeToSend">Size of the maximum size to send.</param>
        /// <param name="data">The data.</param>
        /// <returns>The segments</returns>
        private IReadOnlyList<byte[]> GenerateSegments(int maxSizeToSend, IReadOnlyList<byte> data)
        {
            if (_logger.IsTraceEnabled)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this,
                    $"maxSizeToSend={maxSizeToSend} bytes, data={data.ToHexString()}");
            }

            // With an index size of 1, the division below leaves the value unchanged; the header
            // size of 2 also serves as the divisor that forces an even data length.
            const int messageRouterSegmentIndexSize = 1;
            const int messageRouterSegmentHeaderSize = 2;

            var dataWrittenSoFar = 0;
            var fullDataSize = data.Count;
            var segments = new List<byte[]>();
            var currentSegment = new List<byte>();

            if (_logger.IsTraceEnabled)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this, "Creating segments...");
            }

            // Empty data skips the loop and returns no segments. Each pass advances only when
            // maxSizeToSend is at least 4; for example, 21 gives 21 - 2 = 19, which is rounded
            // down to 18.
            while (dataWrittenSoFar < fullDataSize)
            {
                var maxSegmentSizeWithoutHeader =
                    maxSizeToSend - messageRouterSegmentHeaderSize; // header size is 2 bytes
                var maxSegmentDataSize = maxSegmentSizeWithoutHeader / messageRouterSegmentIndexSize;

                //Ensure that segment size is even for the communication failing on uneven packages size
                if (maxSegmentDataSize % messageRouterSegmentHeaderSize != 0)
                {
                    maxSegmentDataSize--;
                }

                var segmentSize = maxSegmentDataSize;
                var index = dataWrittenSoFar;

                currentSegment.Clear();
                // The 2-byte header is the byte offset of this segment's data within the whole
                // payload, written in BitConverter's platform byte order; offsets above 65535 wrap
                // in the ushort cast. With 40 bytes and maxSizeToSend 21, the offsets are 0, 18
                // and 36, giving segments of 20, 20 and 6 bytes.
                currentSegment.AddRange(BitConverter.GetBytes((ushort)index));
                // Take returns fewer bytes on the last segment when less than segmentSize remains.
                currentSegment.AddRange(data.Skip(dataWrittenSoFar).Take(segmentSize));
               if (_logger.IsTraceEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this,
                        $"Segment to add: {{{currentSegment.ToHexString()}}}");
                }

                // ToArray copies the reused buffer, which the next pass clears.
                segments.Add(currentSegment.ToArray());
                // Advances by the full segment size even after a shorter last segment, which is
                // what ends the loop.
                dataWrittenSoFar += segmentSize;
            }

            if (_logger.IsTraceEnabled)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this,
                    "...done creating segments.");
            }

            return segments;
        }
    }
}
