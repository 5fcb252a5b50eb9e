/*
 * Splits a collection of commands into as many DspCommandBuffer instances as the size limit needs.
 * FormatBuffers sorts the commands, drops custom ones without data and fills buffers in order,
 * closing each full buffer as a fragment and the last as final. Each call replaces the results
 * read through Buffers. With the size override on, six words are held back from every buffer's
 * limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace CyveZo.Ratatosk.Product
{
    public class DspCommandBufferFormatter
    {
        private const int OverrideSizeReserve = 6;

        internal static Logger Logger = LogManager.GetLogger("Ratatosk.Product");

        public bool IgnoreNotification { get; private set; }
        public int MaximumSize { get; private set; }

        public bool ShouldOverrideSize { get; private set; }

        public IEnumerable<DspCommandBuffer> Buffers
        {
            get { return this.buffers; }
        }

        private readonly List<DspCommandBuffer> buffers = new List<DspCommandBuffer>();

        public DspCommandBufferFormatter(int maxSize, bool shouldOverrideSize = false)
        {
            Logger?.Trace($"{nameof(DspCommandBufferFormatter)}.{nameof(DspCommandBufferFormatter)}: maxSize: {maxSize}, shouldOverrideSize: {shouldOverrideSize}");
            if (maxSize <= 0)
            {
                throw new ArgumentOutOfRangeException("maxSize");
            }

            this.ShouldOverrideSize = shouldOverrideSize;
            // Example: maxSize 64 with the override gives each buffer a 58-word limit.
            this.MaximumSize = maxSize - (this.ShouldOverrideSize ? OverrideSizeReserve : 0);
        }

        public DspCommandBufferFormatter(int maxSize, bool ignoreNotification, bool shouldOverrideSize = false)
        {
            Logger?.Trace($"{nameof(DspCommandBufferFormatter)}.{nameof(DspCommandBufferFormatter)}: maxSize: {maxSize}, ignoreNotification: {ignoreNotification}, shouldOverrideSize: {shouldOverrideSize}");
            if (maxSize <= 0)
            {
                throw new ArgumentOutOfRangeException("maxSize");
            }

            this.ShouldOverrideSize = shouldOverrideSize;
            this.MaximumSize = maxSize - (this.ShouldOverrideSize ? OverrideSizeReserve : 0);
            this.IgnoreNotification = ignoreNotification;
        }

        public void FormatBuffers(IEnumerable<DspCommand> commands)
        {
            this.buffers.Clear();
            var buffer = new DspCommandBuffer(this.MaximumSize, this.IgnoreNotification);
            var commandList = new List<DspCommand>(commands);
            // Sort uses DspCommand's IComparable: standard commands first, then custom, each by
            // id.
            commandList.Sort();

            // One blocking command makes every buffer from this call blocking.
            bool isBlocking = commandList.Any(c => c.IsBlocking);

            // Custom commands with no data words are dropped; standard commands always pass.
            foreach (var cmd in commandList.Where(c => (!c.IsCustom || (c.CustomData.Length > 0))))
            {
                // CanAddCommand throws SynchronizationException for a command too large for any
                // buffer, ending the call with the buffers closed so far kept.
                if (buffer.CanAddCommand(cmd))
                {
                    buffer.Append(cmd, isBlocking);
                }
                else
                {
                    // The full buffer is closed as a fragment before a new one takes the command,
                    // which fits because CanAddCommand already checked it against an empty buffer.
                    buffer.FinalizeBuffer(true, this.ShouldOverrideSize);
                    this.buffers.Add(buffer);
                    buffer = new DspCommandBuffer(this.MaximumSize, this.IgnoreNotification);
                    buffer.Append(cmd, isBlocking);
                }
            }

            // If nothing passed the filter, no buffer is produced; otherwise the last buffer is
            // closed as not a fragment.
            if (!buffer.IsEmpty)
            {
                buffer.FinalizeBuffer(false, this.ShouldOverrideSize);
                this.buffers.Add(buffer);
            }
        }
    }
}
