using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// The 18-byte layout is: byte 0 holds HistoryList, byte 1 holds Index, bytes 2-17 hold the
    /// 16-byte key.
    /// </summary>
    public class SecurityDataKeyEntry
    {
        /// <summary>
        /// The defined length in bytes of the security data key inside of a security data key entry key table.
        /// </summary>
        public const int KeyLengthInBytes = 16;

        /// <summary>
        /// The defined length in bytes of a security data key entry.
        /// </summary>
        public const int SizeInBytes = 18;

        /// <summary>
        /// Gets or sets the history list for this key which tells how many keys prior to this one we can trust is constitent.
        /// (unknown what the purpose of this is).
        /// </summary>
        /// <value>the history list value.</value>
        public byte HistoryList { get; set; }

        /// <summary>
        /// Gets or sets the index of an entry in a security key data entry key table.
        /// (unknown what the purpose of this is).
        /// </summary>
        /// <value>the security key entry value.</value>
        public byte Index { get; set; }

        /// <summary>
        /// Gets or sets the actual key in-between subsequent security key data entries using the same index.
        /// </summary>
        /// <value>An enumerable of 16 bytes containing the actual key data.</value>
        public IEnumerable<byte> Key { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityDataKeyEntry"/> class.
        /// </summary>
        public SecurityDataKeyEntry()
        {
            this.HistoryList = default(byte);
            this.Index = default(byte);
            // The default key is 16 zero bytes, which keeps ToBytes at SizeInBytes.
            this.Key = Enumerable.Repeat((byte)0, 16);
        }

        /// <summary>
        /// Creates a new security data entry key entry instance from the specified block of binary data.
        /// </summary>
        /// <param name="rawData">single block of binary data to use as input.</param>
        /// <exception cref="System.ArgumentNullException">rawData</exception>
        /// <exception cref="System.ArgumentException">rawData</exception>
        public static SecurityDataKeyEntry FromBytes(byte[] rawData)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException("rawData", Resources.NullIsNotValid);
            }

            if (rawData.Length != SizeInBytes)
            {
                throw new ArgumentException(
                    string.Format(Resources.LengthMismatch, SizeInBytes.ToString() + " bytes"),
                    "rawData");
            }

            var historyList = rawData[0];
            var index = rawData[1];
            // Skip is lazy over rawData, so later changes to that array show up in Key.
            var key = rawData.Skip(2);

            var newEntry = new SecurityDataKeyEntry()
            {
                HistoryList = historyList,
                Index = index,
                Key = key
            };

            return newEntry;
        }

        /// <summary>
        /// Converts the current security key data entry into a block of binary data.
        /// The size of the binary data is as defined by <see cref="SecurityDataKeyEntry.SizeInBytes"/>.
        /// </summary>
        /// <returns>a block of binary data representing the current security key data entry.</returns>
        public byte[] ToBytes()
        {
            // The output is 18 bytes only if Key holds exactly 16 bytes; Key's length is not
            // checked.
            var list = new List<byte> { this.HistoryList, this.Index };
            list.AddRange(this.Key);
            return list.ToArray();
        }
    }
}
