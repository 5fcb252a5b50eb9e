using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// The security data page is the main structure for all arguably
    /// all pages per the hardware layout description in 'security_data' memory space.
    /// The size of the pages inside of this memory space is defined in the hardware layout pointers field.
    /// The page contains a header which is also 8 bytes in all cases.
    /// </summary>
    public class SecurityDataPage
    {

        /// <summary>
        /// The defined length of the header in bytes of the memory pages in _ALL_ security data memory spaces.
        /// </summary>
        public const int HeaderSizeInBytes = 8;

        /// <summary>
        /// Defined size
        /// </summary>
        private const int CrcSizeInBytes = 4;

        /// <summary>
        /// Defined offset for the 4 byte crc32
        /// </summary>
        private const int CrcRawDataOffset = 0;

        /// <summary>
        /// Defined size
        /// </summary>
        private const int VersionSizeInBytes = 2;

        /// <summary>
        /// Defined offset for the 2 byte version indicator
        /// </summary>
        private const int VersionRawDataOffset = 4;

        /// <summary>
        /// Defined size
        /// </summary>
        private const int SizeSizeInBytes = 2;

        /// <summary>
        /// Defined offset for the 2 byte size indicator
        /// </summary>
        private const int SizeRawDataOffset = 6;


        /// <summary>
        /// Gets a value indicating whether this instance is active. Meaning whether 
        /// the crc32 value matches the data or not.
        /// </summary>
        public bool IsActive { get; private set; }
        
        /// <summary>
        /// Gets or sets the CRC32 bytes read from this page on the device.
        /// </summary>
        /// <value>
        /// The CRC32 bytes.
        /// </value>
        /// <exception cref="System.ArgumentException">
        /// Crc32 cannot be null -or-
        /// Crc32 cannot be greater or smaller than 4 bytes"
        /// </exception>        
        public IEnumerable<byte> Crc32
        {
            // Bytes 0-3 of the page data.
            get { return this.Data.Skip(CrcRawDataOffset).Take(CrcSizeInBytes); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentException(Resources.NullIsNotValid, "value");
                }

                // Count() walks the whole sequence; exactly 4 bytes are required so the data
                // layout keeps its offsets.
                if (value.Count() != CrcSizeInBytes)
                {
                    throw new ArgumentException(string.Format(Resources.LengthMismatch, CrcSizeInBytes), "value");
                }

                ReplaceRange(CrcRawDataOffset, CrcSizeInBytes, value);
            }
        }

        /// <summary>
        /// The version  of a page comes from bytes 4 and 5 of the page (not the protected pointer table) as a consecutive little endian order number.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// Version cannot be smaller than 0 bytes -or- 
        /// Version cannot be greater than 2 bytes</exception>
        /// 
        public int Version
        {
            get
            {
                // Read in host order, then reversed by BitManipulations.ReverseB; the setter
                // writes the bytes reversed to match.
                var overflow = BitConverter.ToUInt16(this.Data.ToArray(), VersionRawDataOffset);

                return BitManipulations.ReverseB(overflow);
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException(string.Format(Resources.LengthPositiveForProperty, "Version"), "value");
                }

                if (value > ushort.MaxValue)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooBig, ushort.MaxValue), "value");
                }

                // The bytes are written in reversed order, mirroring the getter.
                var change = BitConverter.GetBytes((ushort)value).Reverse();

                this.ReplaceRange(VersionRawDataOffset, VersionSizeInBytes, change);
                // 0xFFFF marks an unprogrammed page, so setting it deactivates the page; any other
                // value activates it.
                this.IsActive = value != ushort.MaxValue;
            }
        }
        
        /// <summary>
        /// Gets the last version byte of the version encoded in the two version bytes at offset 4.
        /// </summary>
        internal byte LastVersionByte { get { return (byte)this.Version; } }

        /// <summary>
        /// The payload size of a page comes from bytes 6 and 7 of the page (not the protected pointer table) as a consecutive little endian order number.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// Size cannot be smaller than 0 bytes -or-
        /// Size cannot be greater than 65535 bytes. (Size takes up 2 bytes)</exception>        
        public int PayloadSize
        {
            get
            {
                // Read in host order with no reversal, unlike Version.
                var data = BitConverter.ToUInt16(this.Data.ToArray(), SizeRawDataOffset);

                return data;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException(string.Format(Resources.LengthPositiveForProperty, "Size"), "value");
                }

                if (value > ushort.MaxValue)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooBig, ushort.MaxValue), "value");
                }

                // Written in host order; only the 2 header bytes change, and the payload length is
                // not adjusted.
                var change = BitConverter.GetBytes((ushort)value);

                this.ReplaceRange(SizeRawDataOffset, SizeSizeInBytes, change);
            }
        }

        /// <summary>
        /// Gets or sets the backing data block encoded as consecutive bytes.
        /// </summary>
        /// <value>
        /// The enumerable block of data.
        /// </value>
        internal IEnumerable<byte> Data
        {
            get;
            private set;
        }

        /// <summary>
        /// Convenience constructor that makes it easy to create a new page with the specified input data.
        /// </summary>
        /// <param name="initialData">The initial data.</param>
        /// <exception cref="ArgumentException">initialData</exception>
        public SecurityDataPage(IEnumerable<byte> initialData)
        {
            // Materialized once so the length check and the stored data see the same bytes.
            var data = initialData.ToArray();

            // At least the 8-byte header plus one byte is required, so every header offset can be
            // read.
            if (data.Count() < (HeaderSizeInBytes + 1))
            {
                throw new ArgumentException(string.Format(Resources.SizeTooSmall, HeaderSizeInBytes + 1), "initialData");
            }

            Data = data;
        }

        /// <summary>
        /// Replaces part of the hardware description data block with another block of data.
        /// This method is the underlying structure on which the page read/writing is performed. It uses the capability to
        /// fully manipulate the underlying block of data without risking to corrupt it.
        /// </summary>
        /// <param name="offset">The offset. i.e. the position in the binary data.</param>
        /// <param name="regionSize">Size of the region.</param>
        /// <param name="newData">The new data.</param>
        public void ReplaceRange(int offset, int regionSize, IEnumerable<byte> newData)
        {
            // Builds a new list instead of changing Data in place, so sequences handed out earlier
            // by the getters are not affected. If newData's length differs from regionSize, the
            // page grows or shrinks; for example, replacing 0 bytes at 8 with a 5-byte payload
            // inserts it.
            var copy = new List<byte>();

            copy.AddRange(Data.Take(offset));

            copy.AddRange(newData);

            copy.AddRange(Data.Skip(offset + regionSize));

            Data = copy;
        }

        /// <summary>
        /// Reads a protected pointer table entry representation of data.
        /// </summary>
        /// <param name="channel">Unit with a live communication with a Hardware Description Server.</param>
        /// <param name="address">Address of the protected pointer table entry.</param>
        /// <param name="memorySpace">A storage layout shortname.</param>        
        public void ReadPage(Channel channel, int address, string memorySpace)
        {            
            var headerData = new byte[HeaderSizeInBytes];

            // The header is read first because PayloadSize decides how much more to read.
            channel.Read(memorySpace, address, headerData);

            // Setting Crc32 replaces only the first 4 bytes of the existing Data.
            this.Crc32 = headerData.Take(CrcSizeInBytes).ToList();

            var shortTrick = headerData.Skip(CrcSizeInBytes).Take(VersionSizeInBytes).ToArray();
            var overflow = BitConverter.ToUInt16(shortTrick, 0);
            // Setting Version also sets IsActive, which is reset below once a payload has been
            // read.
            Version = BitManipulations.ReverseB(overflow);
            PayloadSize = BitConverter.ToUInt16(headerData.Skip(CrcSizeInBytes + VersionSizeInBytes).Take(SizeSizeInBytes).ToArray(), 0);            

            //// Scenario: Page is not programmed with any data i.e. it contains FF*8
            if (this.Version == BitConverter.ToUInt16(new byte[] { 0xFF, 0xFF }, 0))
            {                
                return;
            }

            //// Scenario: Page is programmed with data but effectively just the header i.e. PayloadSize = 0x0000
            var payload = new byte[PayloadSize];
            // With a size of zero the read is skipped and an empty payload is used.
            if(PayloadSize > 0)
            {
                try
                {
                    channel.Read(memorySpace, address + HeaderSizeInBytes, payload);
                }
                catch(Exception e)
                {
                    throw new FirmwareException(
                       e,
                       "Could not read {0} bytes from the {1} memory space from address {2} on the supplied channel.",
                       this.PayloadSize,
                       memorySpace,
                       address + HeaderSizeInBytes);
                }
            }
            // Replaces all existing bytes after the header with the payload just read.
            ReplaceRange(HeaderSizeInBytes, this.Data.Count() - HeaderSizeInBytes, payload);

            //preserve crc32
            var origCrc32 = new List<byte>(this.Crc32);
            RecalculateCrc();
            
            // The page counts as active only if the CRC stored on the device matches the
            // recomputed one.
            if (origCrc32.SequenceEqual(this.Crc32))
            {
                //Active if crc matches the page.
                IsActive = true;
            }
            else
            {
                IsActive = false;
            }            
        }

        /// <summary>
        /// Writes the page.
        /// </summary>
        /// <param name="channel">  Unit with a live communication with a Hardware Description Server.</param>
        /// <param name="address">  Address of the protected pointer table entry.</param>        
        /// <param name="memorySpace">  A storage layout shortname.</param>        
        ///  <remarks>
        /// Is a page is active it will be programmed to the device, otherwise it will clear the page to FFFFFFFF's/8s.
        /// </remarks>
        public void WritePage(Channel channel, int address, string memorySpace)
        {
            if (IsActive)
            {
                // Writes the whole data block, header and payload, at the given address.
                channel.Write(memorySpace, address, this.Data.ToArray());
            }
            else
            {
                // An inactive page is written as 8 bytes of 0xFF, the unprogrammed marker that
                // ReadPage recognizes.
                channel.Write(memorySpace, address, Enumerable.Repeat((byte)0xFF, HeaderSizeInBytes).ToArray());
            }
        }

        /// <summary>
        /// Recalculates CRC.
        /// </summary>
        /// <remarks>
        /// Performs a CRC32 calc of the data following the CRC bytes.
        /// </remarks>
        public void RecalculateCrc()
        {
            using (var crc = new Crc32())
            {
                crc.Initialize();
                // The CRC covers everything from byte 4 to the end, including version, size and
                // payload.
                this.Crc32 = crc.ComputeHash(this.Data.Skip(CrcSizeInBytes).ToArray());
            }
        }
    }
}
