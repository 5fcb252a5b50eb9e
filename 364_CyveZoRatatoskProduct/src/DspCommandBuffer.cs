/*
 * Collects the 16-bit words for one transfer to the device and closes them with a buffer header
 * word. Callers check CanAddCommand before each Append and call FinalizeBuffer once at the end,
 * which adds a notify-status command unless notifications are ignored, then the header with the
 * blocking/fragment flag and the free space as Offset. GetBytes turns the words into two bytes
 * each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
	public class DspCommandBuffer
	{
        private readonly int maxSize;
        private readonly bool ignoreNotification;
        private const int NotifyStatusCmdSize = 2;
        private const int CommandHeaderSize = 1;
        private const int OverrideSizeReserve = 6;
        private const int BytesPerWord = 2;

        public bool IsBlocking { get; internal set; }
        public bool IsFragment { get; internal set; }
		public short Offset { get; private set; }

		internal bool IsEmpty
		{
			get { return this.data.Count == 0; }
		}

		public short[] Data
		{
			get { return this.data.ToArray(); }
		}


            private readonly DspCommand NotifyStatusCmd = new DspCommand(47, false, new short[1] { 0 });

		private readonly List<short> data = new List<short>();

		internal DspCommandBuffer(int maximumSize)
		{
            this.maxSize = maximumSize;
		}

        internal DspCommandBuffer(int maximumSize, bool ignoreNotification)
        {
            this.maxSize = maximumSize;
            this.ignoreNotification = ignoreNotification;
        }

        internal bool CanAddCommand(DspCommand cmd)
        {
            // Room for what FinalizeBuffer adds: one buffer header word plus, unless ignored, the
            // two-word notify-status command, so 3 words or 1.
            int sizeOfNotifyStatusCmd = CommandHeaderSize + (ignoreNotification ? 0 : NotifyStatusCmdSize);
            int sizeOfCommandToAppend = CommandHeaderSize + (cmd.IsCustom ? cmd.CustomData.Length : 0);

            // A command that cannot fit even an empty buffer throws instead of returning false,
            // since a new buffer would not help; e.g. maxSize 10 and 8 data words give 9 + 3 = 12.
            if (sizeOfCommandToAppend + sizeOfNotifyStatusCmd > this.maxSize)
            {
                throw new SynchronizationException("Command exceeds command buffer size");
            }

            // Example: maxSize 10 with 5 words used and a standard command gives 5 + 1 + 3 = 9, so
            // it fits.
            return (this.data.Count + sizeOfCommandToAppend + sizeOfNotifyStatusCmd <= this.maxSize);
        }

        internal void Append(DspCommand cmd, bool isBlocking)
        {
            this.IsBlocking = isBlocking;
            if (!cmd.IsCustom)
            {
                this.data.Add(cmd.Id);
            }
            else
            {
                // Custom header: bit 15 set, id in bits 8 to 14, word count in the low byte; id 5
                // with 3 words gives 0x8503, and unchecked lets it wrap to a negative short.
                short customCmdHeader = unchecked((short)(0x8000
                                                          | (cmd.Id << 8)
                                                          | cmd.CustomData.Length));
                this.data.Add(customCmdHeader);
                this.data.AddRange(cmd.CustomData);
            }
        }

        internal void FinalizeBuffer(bool isFragment, bool shouldOverrideSize)
        {
            if (!ignoreNotification)
            {
                this.Append(this.NotifyStatusCmd, this.IsBlocking);
            }

            this.IsFragment = isFragment;
            // Free words left after the header, e.g. maxSize 10 with 7 words gives 2; with the
            // override the 6 words the formatter held back from maxSize are added back.
            this.Offset = (short)(this.maxSize - this.data.Count - 1 + (shouldOverrideSize ? OverrideSizeReserve : 0));
            // 0 for a non-blocking buffer; for a blocking one 1 marks a fragment and 2 the last
            // buffer.
            var isFragmentBitsFlag = (IsBlocking ? (IsFragment ? 1: 2): 0);
            // Example: a blocking last buffer with Offset 2 gives 0xF000 | 2 << 10 | 2 = 0xF802.
            short bufferHeader = unchecked((short)(0xF0 << 8 | isFragmentBitsFlag << 10 | Offset));
            this.data.Add(bufferHeader);
        }

        public byte[] GetBytes()
        {
            var bytes = new List<byte>();
            foreach (var s in data)
            {
                // BitConverter gives each short's two bytes in machine byte order, low byte first
                // on little-endian machines.
                bytes.AddRange(BitConverter.GetBytes(s).Take(BytesPerWord));
            }
            return bytes.ToArray();
        }
    }
}
