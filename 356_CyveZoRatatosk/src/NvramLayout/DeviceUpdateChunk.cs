/*
 * Holds one block of firmware bytes bound for a destination address, either raw or
 * deflate-compressed. It may carry a 6-byte header made of a 2-byte length and a 4-byte address.
 * The raw-data constructors check the input and compress it at once when asked. The
 * FirmwareChunkData constructor and FromXml instead take bytes already in encoded form, read the
 * address from the header and strip it. Data rebuilds the encoded form on each read, and
 * ToFirmwareChunkData and ToXml write it out from there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

// ReSharper disable once CheckNamespace
namespace CyveZo.Ratatosk.NvramLayout
{
    [CLSCompliant(false)]
    public class DeviceUpdateChunk
    {
        public const string DeviceUpdateChunkXmlNodeName = "DeviceUpdateChunk";
        private const string XmlIncludeHeaderAttribute = "IncludeHeader";
        private const string XmlIsCompressedAttribute = "IsCompressed";

        /// <summary>
        /// Size of the header written by Data: BitConverter gives 2 bytes for the ushort length and
        /// 4 for the int address. That puts the address at offset 2, which both readers depend on.
        /// </summary>
        private const int HeaderSize = 6;
        public const int MaxDataSize = 4096;
        /// <summary>
        /// If compressed output is longer than this, CompressFlashData compresses again with
        /// CompressionLevel.NoCompression.
        /// </summary>
        public const int CompressionLimit = 4102;

        /// <summary>
        /// The FirmwareChunkData constructor and FromXml fill only one of these two lists. The
        /// raw-data constructors fill rawData and, when compressing, build compressedData from it.
        /// </summary>
        private readonly List<byte> compressedData = new List<byte>();
        private readonly List<byte> rawData = new List<byte>();

        /// <summary>
        ///     The number of bytes in the chunk
        /// </summary>
        public ushort ChunkLength => (ushort)(IsCompressed ? compressedData.Count + 4 : rawData.Count + 4);

        /// <summary>
        ///     Combines all the available chunk data information and generates a single array of bytes.
        ///     Combines the 6-byte chunk size and destination address as well as the compressed or uncompressed binary data.
        /// </summary>
        public byte[] Data
        {
            // Built afresh on each read. For example, 10 uncompressed bytes with a header give
            // ChunkLength 14 and a 16-byte array: 2 length bytes, 4 address bytes, then the data.
            get
            {
                var bytes = new List<byte>();

                if (IncludeHeader)
                {
                    bytes.AddRange(BitConverter.GetBytes(ChunkLength));
                    bytes.AddRange(BitConverter.GetBytes(DestinationAddress));
                }

                if (IsCompressed)
                {
                    bytes.AddRange(compressedData);
                }
                else
                {
                    bytes.AddRange(rawData);
                }

                return bytes.ToArray();
            }
        }

        /// <summary>
        ///     The uncompressed form of the actual (uncompressed) data
        /// </summary>
        public byte[] OrignialData => rawData.ToArray();

        /// <summary>
        /// Stays 0 for a chunk read from XML without a header, because there the address is stored
        /// only inside the header.
        /// </summary>
        public int DestinationAddress { get; private set; }

        /// <summary>
        ///     Does the data chunk include a 6-byte header?
        /// </summary>
        /// <remarks>
        ///     If true, the data will include the 6-byte header.
        /// </remarks>
        public bool IncludeHeader { get; private set; }

        /// <summary>
        ///     Value used to indicate if the data for this chunk is compressed.
        /// </summary>
        public bool IsCompressed { get; private set; }

        /// <summary>
        /// Used only by FromXml, which sets the fields directly after parsing.
        /// </summary>
        private DeviceUpdateChunk()
        {
        }

        /// <summary>
        ///     Uncompressed data chunk creator
        /// </summary>
        /// <param name="destinationAddress"></param>
        /// <param name="data"></param>
        public DeviceUpdateChunk(int destinationAddress, byte[] data) :
            this(destinationAddress, data, true, true)
        {
        }

        /// <summary>
        /// Builds an uncompressed chunk with no header and address 0.
        /// </summary>
        public DeviceUpdateChunk(byte[] data) :
            this(0, data, false, false)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="destinationAddress"></param>
        /// <param name="data"></param>
        /// <param name="includeHeader"></param>
        /// <param name="isCompressed"></param>
        /// <remarks>
        /// </remarks>
        public DeviceUpdateChunk(int destinationAddress, byte[] data, bool includeHeader, bool isCompressed)
        {
            if (destinationAddress < 0)
            {
                throw new ArgumentException("destinationAddress is a negative number");
            }

            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("data is null or empty");
            }

            IncludeHeader = includeHeader;
            IsCompressed = isCompressed;
            DestinationAddress = destinationAddress;
            rawData.AddRange(data);

            // compressedData is built from rawData here, so chunks made this way always keep their
            // uncompressed bytes in rawData.
            if (IsCompressed)
            {
                CompressFlashData();
            }
        }

        /// <summary>
        /// Creates a ChunkDataObject, which is a mapping of a single chunk.
        /// </summary>
        /// <param name="chunkData"></param>
        public DeviceUpdateChunk(FirmwareChunkData chunkData)
        {
            if (chunkData == null)
            {
                throw new ArgumentNullException(nameof(chunkData));
            }

            IncludeHeader = chunkData.IncludeHeader;
            IsCompressed = chunkData.IsCompressed;

            var chunkDataIndex = 0;

            // With a header, the address is read from bytes 2 to 5 of the encoded data and the
            // payload starts after the 6 header bytes. Without one, the address comes from the
            // FirmwareChunkData property.
            if (IncludeHeader)
            {
                DestinationAddress = BitConverter.ToInt32(chunkData.Data, 2);

                chunkDataIndex = HeaderSize;
            }
            else
            {
                DestinationAddress = chunkData.DestinationAddress;
            }

            var dataToAdd = chunkData.Data.Skip(chunkDataIndex);

            // The payload is stored as given and nothing is compressed or decompressed, so for a
            // compressed chunk rawData and OrignialData stay empty.
            if (IsCompressed)
            {
                compressedData.AddRange(dataToAdd);
            }
            else
            {
                rawData.AddRange(dataToAdd);
            }
        }

        /// <summary>
        /// Data includes the header when IncludeHeader is set, which is the layout the
        /// FirmwareChunkData constructor strips.
        /// </summary>
        public FirmwareChunkData ToFirmwareChunkData()
        {
            return new FirmwareChunkData
            {
                ChunkDataLength = ChunkLength,
                DestinationAddress = DestinationAddress,
                IncludeHeader = IncludeHeader,
                IsCompressed = IsCompressed,
                Data = Data
            };
        }

        public XElement ToXml()
        {
            // The flags go in attributes and the encoded Data goes in as base64 element text, so
            // DestinationAddress is kept only inside the header bytes.
            var xml = new XElement(DeviceUpdateChunkXmlNodeName,
                new XAttribute(XmlIncludeHeaderAttribute, IncludeHeader.ToString(CultureInfo.InvariantCulture)),
                new XAttribute(XmlIsCompressedAttribute, IsCompressed.ToString(CultureInfo.InvariantCulture))
            );
            xml.SetValue(Convert.ToBase64String(Data));

            return xml;
        }

        /// <summary>
        /// A missing attribute leaves its flag false, so the text is then read as uncompressed
        /// payload with no header. bool.Parse and the base64 decoding throw FormatException on
        /// malformed values.
        /// </summary>
        public static DeviceUpdateChunk FromXml(XElement xml)
        {
            if (xml == null) throw new ArgumentNullException(nameof(xml), "Unable to read DeviceUpdateChunk from xml");

            var chunk = new DeviceUpdateChunk();
            var includeHeaderAttribute = xml.Attribute(XmlIncludeHeaderAttribute);
            if (includeHeaderAttribute != null)
            {
                chunk.IncludeHeader = bool.Parse(includeHeaderAttribute.Value);
            }
            var isCompressedAttribute = xml.Attribute(XmlIsCompressedAttribute);
            if (isCompressedAttribute != null)
            {
                chunk.IsCompressed = bool.Parse(isCompressedAttribute.Value);
            }

            var data = Convert.FromBase64String(xml.Value);

            var dataStart = 0;

            if (chunk.IncludeHeader)
            {
                chunk.DestinationAddress = BitConverter.ToInt32(data, 2);

                dataStart = HeaderSize;
            }

            var dataSegment = data.Skip(dataStart);
            if (chunk.IsCompressed)
            {
                chunk.compressedData.AddRange(dataSegment);
            }
            else
            {
                chunk.rawData.AddRange(dataSegment);
            }

            return chunk;
        }

        /// <summary>
        ///     Uncompress the compressed data (if necessary)
        /// </summary>
        /// <returns></returns>
        public byte[] Decompress()
        {
            if (!IsCompressed)
            {
                throw new InvalidOperationException("Cannot decompress chunk that is not compressed");
            }

            var bytes = Data;

            // The header is stripped so that only the deflate stream is decoded.
            if (IncludeHeader) bytes = bytes.Skip(HeaderSize).ToArray();
            try
            {
                using (var output = new MemoryStream())
                {
                    using (var input = new MemoryStream(bytes))
                    {
                        using (var decompressionStream = new DeflateStream(input, CompressionMode.Decompress))
                        {
                            // The output keeps the zero byte Compress adds to odd-length input, so
                            // 5 raw bytes come back as 6.
                            decompressionStream.CopyTo(output);
                        }
                    }

                    return output.ToArray();
                }
            }
            catch (Exception exception)
            {
                // Any failure, such as bytes that are not a valid deflate stream, is rethrown as
                // InvalidOperationException with the original exception inside.
                throw new InvalidOperationException("Unable to decompress data", exception);
            }
        }


        private void CompressFlashData()
        {
            // Cleared first, so the compressed bytes reflect only the current rawData.
            compressedData.Clear();

            if (!rawData.Any())
            {
                return;
            }

            var bytes = Compress(CompressionLevel.Optimal);
            // If the optimal output is longer than CompressionLimit, the data is compressed again
            // with NoCompression and that second result is kept whatever its size.
            if (bytes.Length > CompressionLimit)
            {
                bytes = Compress(CompressionLevel.NoCompression);
            }

            compressedData.AddRange(bytes);
        }

        private byte[] Compress(CompressionLevel level)
        {
            using (var stream = new MemoryStream())
            {
                using (var compressionStream = new DeflateStream(stream, level))
                {
                    // Copied so that the padding byte is not added to rawData itself.
                    var rawDataCopy = new List<byte>(rawData);
                    if (rawDataCopy.Count % 2 != 0)
                    {
                        // Pad array to be a multiple of 16 bits
                        rawDataCopy.Add(0);
                    }
                    compressionStream.Write(rawDataCopy.ToArray(), 0, rawDataCopy.Count);
                    // Closing flushes the final deflate block into the memory stream, so reading
                    // earlier would miss the tail. ToArray still works on the MemoryStream after
                    // the DeflateStream has closed it.
                    compressionStream.Close();
                    var compressedDataList = stream.ToArray().ToList();
                    // The compressed bytes are padded the same way, so the compressed payload
                    // always has an even length.
                    if (compressedDataList.Count % 2 != 0)
                    {
                        // Pad array to be a multiple of 16 bits
                        compressedDataList.Add(0);
                    }

                    return compressedDataList.ToArray();
                }
            }
        }
    }
}
