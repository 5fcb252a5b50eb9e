/*
 * Reads a relocated storage identifier, a 16-byte Guid guarded by a 2-byte checksum, from either a
 * live channel or a memory block image. Both FastRead overloads first find where the identifier
 * lives through RelocatedStorageIdentifierPointer.FastRead. They then take the 18 bytes starting
 * two bytes past that target, check the checksum, and build the Guid from the last 16 bytes. A
 * checksum mismatch raises a LayoutException in both paths.
 */
using System;
using System.Linq;

using NLog;

using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// RelocatedStorageIdentifier
    /// </summary>
    [SystemLayoutItem]
    public class RelocatedStorageIdentifier : StorageIdentifier
    {
        #region Constants

        private const int Start = 28;
        /// <summary>
        /// Two checksum bytes followed by the 16 bytes the Guid is built from.
        /// </summary>
        private const short FixedSize = 2 + 16;
        private const string FixedName = "RelocatedStorageIdentifier";

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new (default) instance of the <see cref="RelocatedStorageIdentifier"/> class.
        /// </summary>
        public RelocatedStorageIdentifier()
            : base(FixedName, Start, FixedSize)
        {
        }

        #endregion

        #region Reading <static>

        public static Guid FastRead(Channel channel)
        {
            Logger logger = Logger;
            if (logger?.IsTraceEnabled == true)
            {
                logger.Trace($"{FixedName}.{nameof(FastRead)}:> channel: {channel}");
            }

            if (channel is null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            if (channel.Platform == null)
            {
                throw new CommunicationException(Resources.PlatformNotSetOnChannel);
            }

            // The identifier is found indirectly: the pointer record is read and validated first,
            // and its value is the base address used below.
            int pointerPointsTo = RelocatedStorageIdentifierPointer.FastRead(channel);

            var read = new byte[FixedSize];
            // Reads FixedSize bytes at the pointer target plus two; a false result is reported as
            // a checksum mismatch for this item.
            if (!ReadAndValidate(channel, pointerPointsTo + 2, read))
            {
                throw new LayoutException(string.Format(Resources.GuidChecksumMismatch, FixedName));
            }
            var value = new Guid(read.Skip(2).ToArray());

            logger = Logger;
            if (logger?.IsTraceEnabled == true)
            {
                logger.Trace($"{FixedName}.{nameof(FastRead)}:< guid={value}");
            }

            return value;
        }

        public static Guid FastRead(MemoryBlock mb)
        {
            Logger logger = Logger;
            if (logger?.IsTraceEnabled == true)
            {
                logger.Trace($"{FixedName}.{nameof(FastRead)}:> memoryBlock: {mb}");
            }

            if (mb is null)
            {
                throw new ArgumentNullException(nameof(mb));
            }

            const uint expectedWordsize = 1;
            // Any other word size is rejected before the pointer value is used as a byte offset
            // into Data.
            if (mb.MemorySpace.WordSize != expectedWordsize)
            {
                throw new ArgumentException($"The given memory block's word size({mb.MemorySpace.WordSize}) is not {expectedWordsize}", "wordsize");
            }

            int pointerPointsTo = RelocatedStorageIdentifierPointer.FastRead(mb);

            var read = new byte[FixedSize];
            // If the pointer plus two plus 18 runs past the end of Data, BlockCopy throws instead
            // of copying a partial record.
            Buffer.BlockCopy(mb.Data, pointerPointsTo + 2, read, 0, read.Length);
            // This is the same rule as the channel path: the Int16 in bytes 0-1 must equal the CRC
            // computed over bytes 2-17.
            if (BitConverter.ToInt16(read, 0) != LayoutItem.CalculateCrc(read.Skip(2).ToArray()))
            {
                throw new LayoutException(string.Format(Resources.GuidChecksumMismatch, FixedName));
            }
            var value = new Guid(read.Skip(2).ToArray());

            logger = Logger;
            if (logger?.IsTraceEnabled == true)
            {
                logger.Trace($"{FixedName}.{nameof(FastRead)}:< guid={value}");
            }

            return value;
        }

        #endregion
    }
}
