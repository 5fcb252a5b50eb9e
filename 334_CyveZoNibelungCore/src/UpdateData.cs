/*
 * Holds a block of bytes together with its start address and provides the chunking and alignment
 * steps that prepare firmware data for writing. Each UpdateData owns a private copy of its bytes;
 * the static helpers read that buffer directly and return new instances. GetFirmwareChunksToWrite
 * selects the blocks that start inside an address window and merges contiguous ones into chunks.
 * AlignAndPadUpdateData makes each block start on an even address and span a multiple of 16 bytes
 * by adding 0xff bytes.
 */
namespace CyveZo.Nibelung.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    [SuppressMessage("Style", "IDE0290:Use primary constructor", Justification = "Keeping consistency with the rest of the file.")]
    public readonly struct UpdateData
    {
        /// <summary>
        /// Read-only view over the private copy; it is the same array as _buffer.
        /// </summary>
        public IReadOnlyCollection<byte> Data { get; }

        public int Address { get; }

        private readonly byte[] _buffer;

        public UpdateData(byte[] data, int address)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (address < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(address));
            }

            // Copying means later changes to the caller's array are not seen by this instance.
            _buffer = data.ToArray();
            Data = _buffer;
            Address = address;
        }

        public static int TotalLength(UpdateData[] updates)
        {
            if (updates == null)
            {
                throw new ArgumentNullException(nameof(updates));
            }

            // Sums the byte counts of all the given updates.
            return updates.Sum(u => u._buffer.Length);
        }

        public static List<UpdateData> GetFirmwareChunksToWrite(IEnumerable<UpdateData> updateData, int address, int length)
        {
            if (updateData == null)
            {
                throw new ArgumentNullException(nameof(updateData));
            }

            if (address < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(address));
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            var result = new List<UpdateData>();
            // current counts the bytes collected for the chunk being built, nextAddress is where
            // contiguous data would continue, and currentAddress is where that chunk begins.
            var endAddress = address + length;
            var buffer = new byte[length];
            var current = 0;
            var nextAddress = address;
            var currentAddress = address;

            // Only blocks whose start address lies in [address, address + length) are taken, in
            // ascending address order; a block may still run past the end of the window.
            foreach (var item in updateData.Where(u => u.Address >= address && u.Address < endAddress)
                                           .OrderBy(u => u.Address))
            {
                // A gap or an overlap ends the current chunk; for example, with address 0 and
                // length 32, blocks at 0 (16 bytes) and 20 (8 bytes) give one chunk at 0 with 16
                // bytes and another at 20 with 8 bytes.
                if (item.Address != nextAddress)
                {
                    if (current > 0)
                    {
                        result.Add(new UpdateData(buffer.Take(current).ToArray(), currentAddress));
                        current = 0;
                    }

                    nextAddress = currentAddress = item.Address;
                }

                // Copies at most the space left in the length-sized buffer, so no chunk grows
                // beyond length bytes.
                var numBytes = Math.Min(item.Data.Count, length - current);
                Buffer.BlockCopy(item._buffer, 0, buffer, current, numBytes);
                current += numBytes;
                nextAddress += numBytes;
            }

            // Flushes the last chunk; when no blocks match, the list is returned empty.
            if (current > 0)
            {
                result.Add(new UpdateData(buffer.Take(current).ToArray(), currentAddress));
            }

            return result;
        }

        public static List<UpdateData> AlignAndPadUpdateData(IEnumerable<UpdateData> updateData)
        {
            if (updateData == null)
            {
                throw new ArgumentNullException(nameof(updateData));
            }

            // Applies the single-update overload to each item.
            return updateData.Select(AlignAndPadUpdateData).ToList();
        }

        /// <summary>
        /// Ensures the given update is aligned and padded such that it will pass VerifyDataAlignment.  Alignment and padding
        /// is done by inserting 0xff if needed, and decrementing address if needed.
        /// </summary>
        /// <param name="updateData">The update data to ensure aligned and padded</param>
        /// <returns></returns>
        /// <remarks>
        /// We could add a By-Ref overload to alter the input in place, but then we have to loop and create a new copy if those
        /// changed anyway, so that optimization would add code for only a very small perf benefit.  Not worth it unless needed, I think.
        /// </remarks>
        public static UpdateData AlignAndPadUpdateData(UpdateData updateData)
        {
            var address = updateData.Address;
            var buffer = updateData._buffer;

            // An odd start address gets one 0xff byte in front and moves down by one, so the
            // original bytes keep their addresses.
            if ((address & 1) == 1)
            {
                var aligned = new byte[buffer.Length + 1];
                aligned[0] = 0xff;
                Buffer.BlockCopy(buffer, 0, aligned, 1, buffer.Length);

                buffer = aligned;
                address -= 1;
            }

            // Pads with 0xff up to the next multiple of 16; for example, address 0x101 with 5
            // bytes becomes address 0x100 with 6 bytes, and then 10 more bytes bring it to 16.
            var modulo = buffer.Length % 16;
            if (modulo > 0)
            {
                modulo = 16 - modulo;
                var padded = new byte[buffer.Length + modulo];
                Buffer.BlockCopy(buffer, 0, padded, 0, buffer.Length);

                for (var i = buffer.Length; i < buffer.Length + modulo; i++)
                {
                    padded[i] = 0xff;
                }

                buffer = padded;
            }

            // The constructor copies buffer again, so the result never shares an array with the
            // input.
            return new UpdateData(buffer, address);
        }

        /// <summary>
        /// Combines a hash of the byte contents with the address, so equal bytes at different
        /// addresses usually hash differently.
        /// </summary>
        public override int GetHashCode() => (HashHelpers.ComputeHash(_buffer) * 397) ^ Address;
    }
}
