/*
 * Sends a fit event asking the target for its fitting block and reassembles the reply from one or
 * more response packets. Execute resets two static fields, runs the base operation with Callback
 * attached, and returns whatever Callback collected. Callback treats the first matching packet as
 * a header that carries the block length and the first payload bytes. It then appends later
 * packets until that length is reached and returns true once the collected count equals it.
 * Because the buffer and the expected size are static, every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NLog;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.HiCommandingService
{
    /// <summary>
    /// Operation for reading fitting block(s) from hi.
    /// </summary>
    public sealed class ReadFittingBlockFittingOperation : FitEventOperation
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger(LoggingKeys.HiCommandingServiceLogKey);

        /// <summary>
        /// The fitting block
        /// </summary>
        private static readonly List<byte> _fittingBlock = new List<byte>();

        /// <summary>
        /// Combined in CreateEventData: 0x01 | 0x04 | 0x08 gives 0x0D in the third byte of the
        /// fitting-mode request.
        /// </summary>
        [Flags]
        private enum Mode : byte
        {
            HostConnectedMode = 0x01,
            LoadFittingBlock = 0x04,
            SendFittingBlock = 0x08
        }

        private const byte FittingMode = 0x3D;
        /// <summary>
        /// Serves both as the first byte of the plain read request and as the operation byte a
        /// header packet must carry at index 3.
        /// </summary>
        private const byte FitSendFittingBlock = 0x37;
        /// <summary>
        /// Zero means no header has been seen yet; Callback uses this to choose between header
        /// handling and continuation handling.
        /// </summary>
        private static int _expectedFittingBlockSize;

        public ReadFittingBlockFittingOperation(bool goToFittingMode) 
            : base(CreateEventData(goToFittingMode), true, Callback)
        {
            
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException"), SuppressMessage("", "CA1508")]
        private static bool Callback(IReadOnlyCollection<byte> bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            // Requires five or more bytes; a header packet additionally needs at least six.
            if (bytes.Count <= 4)
            {
                throw new InvalidOperationException(
                    $"Response must be at least 4 bytes. Was {bytes.Count}: {bytes.ToHexString()}");
            }

            if (_logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, typeof(ReadFittingBlockFittingOperation),
                $"_expectedFittingBlockSize={_expectedFittingBlockSize} bytes");
            }

            if (_logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, typeof(ReadFittingBlockFittingOperation),
                $"Response={{{bytes.ToHexString()}}}");
            }

            var byteArray = bytes.ToArray();
            // Continuation packet: only the still-missing bytes are appended, so extra trailing
            // bytes are dropped. With 8 expected and 6 held, a 5-byte packet adds 2.
            if (_expectedFittingBlockSize > 0)
            {
                var remainingLength = Math.Min(_expectedFittingBlockSize - _fittingBlock.Count, byteArray.Length);
                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, typeof(ReadFittingBlockFittingOperation),
                        $"remaining={remainingLength} bytes");
                }

                _fittingBlock.AddRange(byteArray.Take(remainingLength));
            }
            else
            {
                // A packet that is too short, or has another main id or operation byte, returns
                // false and leaves the state unchanged, so a later packet can still be the header.
                if (byteArray.Length < 6 || byteArray[2] != BleFitCharacteristics.FitEventNotificationMainId ||
                    byteArray[3] != FitSendFittingBlock)
                {
                    if (_logger?.IsTraceEnabled == true)
                    {
                        HiCommandingServiceLoggingUtilities.Trace(_logger, typeof(ReadFittingBlockFittingOperation),
                        $"Return false. length={byteArray.Length} bytes, FITEventNotification={byteArray[2]}, op={byteArray[3]}");
                    }

                    return false;
                }

                // Bytes 0 and 1 are read as an unsigned 16-bit length in platform byte order and
                // reduced by 2; a header starting with 10 sets an expected size of 8.
                _expectedFittingBlockSize = BitConverter.ToUInt16(byteArray, 0) - 2;
                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, typeof(ReadFittingBlockFittingOperation),
                    $"_expectedFittingBlockSize set to {_expectedFittingBlockSize} bytes");
                }

                // Everything after the four leading bytes is payload, so a 10-byte header packet
                // contributes 6 bytes.
                _fittingBlock.AddRange(byteArray.Skip(4));
            }

            // True only on an exact match; in the example above, the second packet brings the
            // count from 6 to 8 and completes the block.
            return _fittingBlock.Count == _expectedFittingBlockSize;
        }

        /// <summary>
        /// Executes the specified channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>The data</returns>
        public override byte[] Execute(Channel channel, TimeSpan? timeout = null)
        {
            if (_logger?.IsDebugEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                    $"Executing operation. side={channel?.Side.ToString() ?? "unknown"}, currentProtocol={channel?.CurrentProtocol.ToString() ?? "unknown"}, timeout={timeout}");
            }

            // The reset must precede base.Execute, because the static fields still hold the
            // previous run's bytes and length.
            _expectedFittingBlockSize = 0;
            _fittingBlock.Clear();
            base.Execute(channel, timeout);
            return _fittingBlock.ToArray();
        }

        /// <summary>
        /// Creates the data for the event.
        /// </summary>
        /// <param name="goToFittingMode">if set to <c>true</c> go to fitting mode, else only read fitting block.</param>
        /// <returns></returns>
        private static byte[] CreateEventData(bool goToFittingMode)
        {
            // With goToFittingMode the request is {0x3D, 0, 0x0D, 0}; otherwise it is {0x37, 0, 0,
            // 0}.
            return goToFittingMode
                ? new[] {FittingMode, (byte) 0, (byte) (Mode.HostConnectedMode | Mode.LoadFittingBlock | Mode.SendFittingBlock), (byte) 0}
                : new[] {FitSendFittingBlock, (byte) 0, (byte) 0, (byte) 0};
        }
    }
}
