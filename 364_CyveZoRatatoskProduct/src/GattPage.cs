/*
 * Maps one fixed-size page inside a GATT database byte image to an 8-byte header followed by a
 * payload, reading and writing both through a channel's "Nvram" memory. Read loads the header,
 * then the payload, into the image, keeps a copy of the payload, and marks the page used only when
 * the stored checksum matches a CRC of the header tail plus the payload. Before any write,
 * BeforeWrite must refresh the version and checksum of a used page, or fill the header with 0xff
 * for an unused one. WriteHeader sends the header, and Write then sends the payload only when it
 * differs from the copy taken at read time. SetBytes and the Payload setter change only the
 * in-memory image and grow DataLength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Class to represent a page on Ratatosk.
    /// </summary>
    internal class GattPage : IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Header layout: bytes 0-3 checksum, byte 4 logical page number, byte 5 version, bytes 6-7
        /// data length.
        /// </summary>
        private const int HeaderSize = 8;

        internal static readonly int PageSize = 2048;
        /// <summary>
        /// 2048 - 8 = 2040 usable payload bytes per page.
        /// </summary>
        internal static readonly int MaxPayloadSize = PageSize - HeaderSize;

        private GattDatabaseLayoutItem gattDB;
        internal bool ShouldCheckPageVersion { get; set; }

        private readonly Crc32 _crc32 = new Crc32();

        /// <summary>
        /// Payload bytes as last read from the channel; HasChanged compares against them to decide
        /// whether Write must send the payload.
        /// </summary>
        private byte[] cachedPage;

        internal GattPage(GattDatabaseLayoutItem gattDB, byte physicalPageNumber)
        {
            if (gattDB == null)
            {
                throw new ArgumentException("Argument is invalid");
            }
            GattDB = gattDB;
            PhysicalPageNumber = physicalPageNumber;
            IsUsed = false;
        }

        internal GattDatabaseLayoutItem GattDB
        {
            get
            {
                return gattDB;
            }
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Value of GattDB is null");
                }
                gattDB = value;
            }
        }

        /// <summary>
        /// For physical page 3 this is 3 * 2048 + 8 = 6152 bytes into the database image.
        /// </summary>
        private int PayloadOffsetInDB => PageStart + HeaderSize;

        internal byte[] Payload
        {
            get
            {
                // Returns only DataLength bytes, not the whole 2040-byte area.
                return gattDB.GetRange(PayloadOffsetInDB, DataLength);
            }
            set
            {
                if (value == null || value.Length > MaxPayloadSize)
                {
                    throw new ArgumentException("Wrong number of bytes");
                }
                gattDB.SetRange(PayloadOffsetInDB, value);
                // The bytes go into the image before the length is stored; the DataLength setter
                // checks the 0..2040 range again.
                DataLength = (short)value.Length;
            }
        }

        internal byte[] PayloadBuffer
        {
            get
            {
                return gattDB.GetRange(PayloadOffsetInDB, MaxPayloadSize);
            }
        }

        /// <summary>
        /// False for unused pages; true for a used page that was never read (no cached copy) or
        /// whose payload length or bytes differ from the copy.
        /// </summary>
        private bool HasChanged
        {
            get
            {
                if (!IsUsed)
                {
                    return false;
                }

                if (cachedPage == null)
                {
                    return true;
                }

                if (cachedPage.Length != Payload.Length)
                {
                    return true;
                }

                // Payload is fetched from the image again for each compared index.
                return Enumerable.Range(0, cachedPage.Length).Any(i => cachedPage[i] != Payload[i]);
            }
        }

        private int PageStart => PhysicalPageNumber * PageSize;

        internal byte[] Header
        {
            get
            {
                return gattDB.GetRange(PageStart, HeaderSize);
            }
            private set
            {
                if (value == null || value.Length != HeaderSize)
                {
                    throw new ArgumentException("Wrong number of bytes");
                }
                gattDB.SetRange(PageStart, value);
            }
        }

        internal int Checksum
        {
            get
            {
                // BitConverter uses the machine's byte order.
                return BitConverter.ToInt32(Header, 0);
            }
            private set
            {
                SetRangeInPage(0, BitConverter.GetBytes(value));
            }
        }

        internal byte LogicalPageNumber
        {
            get
            {
                return Header[4];
            }
            set
            {
                SetRangeInPage(4, new[] { value });
            }
        }

        internal byte Version
        {
            get
            {
                return Header[5];
            }
            set
            {
                SetRangeInPage(5, new[] { value });
            }
        }

        internal short DataLength
        {
            get
            {
                // An erased header (both bytes 0xff) reads as -1.
                return BitConverter.ToInt16(Header, 6);
            }
            set
            {
                if (value < 0 || value > MaxPayloadSize)
                {
                    throw new ArgumentOutOfRangeException("Illegal data length:" + value);
                }
                SetRangeInPage(6, BitConverter.GetBytes(value));
            }
        }

        internal byte PhysicalPageNumber { get; private set; }

        internal bool IsUsed { get; set; }

        internal void Read(Channel channel)
        {
            ReadHeader(channel);
            // A version of 0xff or a length of -1 marks an erased header, and a length of 0 an
            // empty page; in these cases no payload is read.
            if (Version == 0xff || DataLength == -1 || DataLength == 0)
            {
                IsUsed = false;
                cachedPage = null;
                return;
            }

            byte[] buffer = new byte[DataLength];
            var mainMemoryOffset = GattDB.StartAddress + PayloadOffsetInDB;
            channel.Read("Nvram", mainMemoryOffset, buffer);
            Payload = buffer;

            // A separate array, so later edits through SetBytes or Payload do not alter the cached
            // copy.
            cachedPage = new List<byte>(buffer).ToArray();

            // The CRC covers header bytes 4-7 and the payload, leaving out the checksum field
            // itself.
            var checksum = _crc32.ComputeHash(Header.Skip(4).Concat(buffer).ToArray());
            IsUsed = Checksum == BitConverter.ToInt32(checksum, 0);
        }

        internal void AfterRead()
        {
            // Applies the same validity test as Read to bytes already in the image, without
            // touching the channel.
            IsUsed = Version != 0xff && DataLength != -1 && DataLength != 0 && Checksum == BitConverter.ToInt32(_crc32.ComputeHash(Header.Skip(4).Concat(Payload).ToArray()), 0);
        }

        internal void WriteHeader(Channel channel)
        {
            // BeforeWrite has to run first so that the version, checksum or erased marker in the
            // header is current.
            BeforeWrite();

            var header = Header;

            var mmOffset = GattDB.StartAddress;
            channel.Write("Nvram", mmOffset + PageStart, header);
        }

        internal void Write(Channel channel)
        {
            WriteHeader(channel);

            // The header is sent every time, but the payload only when it has changed.
            if (!HasChanged)
            {
                return;
            }

            if (IsUsed)
            {
                var mmOffset = GattDB.StartAddress;
                channel.Write("Nvram", mmOffset + PayloadOffsetInDB, Payload);
            }
        }

        internal IEnumerable<byte> GetBytes(int relativeOffsetInPayLoad, int size)
        {
            // Draws from the full 2040-byte buffer, so it can return bytes beyond DataLength, and
            // fewer than size when the range passes the buffer end.
            return PayloadBuffer.Skip(relativeOffsetInPayLoad).Take(size);
        }

        internal void SetBytes(IEnumerable<byte> data, int relativeOffsetInPayLoad)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var values = data.ToArray();
            // The offset is relative to the payload, so the header size is added; SetRangeInPage
            // throws if the write would run past the 2048-byte page.
            SetRangeInPage(HeaderSize + relativeOffsetInPayLoad, values);

            // DataLength only grows; e.g. offset 100 with 20 bytes and a length of 50 gives a new
            // length of 120.
            if (relativeOffsetInPayLoad + values.Length > DataLength)
            {
                DataLength = (short)(relativeOffsetInPayLoad + values.Length);
            }
        }

        private void ReadHeader(Channel channel)
        {
            var header = new byte[HeaderSize];

            var mmOffset = GattDB.StartAddress;
            channel.Read("Nvram", (mmOffset + PageStart), header);
            Header = header;
        }

        private void SetRangeInPage(int relativeOffsetInPage, byte[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            if (relativeOffsetInPage + values.Length > PageSize)
            {
                throw new ArgumentOutOfRangeException("relativeOffset");
            }
            gattDB.SetRange((PageStart + relativeOffsetInPage), values);
        }

        internal void BeforeWrite()
        {
            if (IsUsed)
            {
                if (ShouldCheckPageVersion)
                {
                    // When version checking is on, an odd version moves up to the next even value,
                    // e.g. 3 becomes 4; even versions stay the same.
                    if (Version % 2 != 0)
                    {
                        Version++;
                    }
                }
                // CRC over the 4 + DataLength bytes starting at header byte 4: logical number,
                // version, length and payload, the same span that Read checks.
                Checksum = BitConverter.ToInt32(_crc32.ComputeHash(gattDB.GetRange((PageStart + 4), 4 + DataLength)), 0);
            }
            else
            {
                MarkAsUnused();
            }
        }

        private void MarkAsUnused()
        {
            // Read treats this pattern as version 0xff with length -1, so the page loads as
            // unused.
            Header = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // The flag is set only on the disposing path.
                _disposed = true;
                _crc32?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
