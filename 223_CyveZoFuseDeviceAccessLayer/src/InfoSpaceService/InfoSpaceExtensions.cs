/*
 * Converts an InfoSpaceStorage to and from bytes and XML text, and reads the ear side and data
 * version of an instrument. For bytes, DataContractSerializer writes binary XML, which is then
 * deflate-compressed. ToInfoSpaceStorage undoes these two steps in reverse order, so only output
 * of ToByteArray is expected to read back. Every method reports exceptions to ExceptionHandler and
 * returns a default instead of throwing.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.Support;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.IO.Compression;
using System.Linq;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    public static class InfoSpaceExtensions
    {
        /// <summary>
        /// Returns null for a null storage, and also when serialization or compression throws,
        /// because result is assigned only at the end of the try.
        /// </summary>
        public static Byte[] ToByteArray(this InfoSpaceStorage storage)
        {
            if (storage == null) return null;

            Byte[] result = null;

            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(InfoSpaceStorage));

                Byte[] newArray = null;

                // Binary
                using (MemoryStream ms = new MemoryStream())
                {
                    using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(ms))
                    {
                        serializer.WriteObject(writer, storage);
                    }

                    newArray = ms.ToArray();
                }

                // DeflateStream
                using (MemoryStream ms = new MemoryStream())
                {
                    using (DeflateStream defStream = new DeflateStream(ms, CompressionMode.Compress))
                    {
                        defStream.Write(newArray, 0, newArray.Length);
                        // Closing the deflate stream flushes the last compressed block into ms;
                        // reading ms before this would give truncated data.
                        defStream.Close();

                        result = ms.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return result;
        }

        public static String ToXmlString(this InfoSpaceStorage storage)
        {
            if (storage == null) return null;

            String result = null;

            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(InfoSpaceStorage));

                using (MemoryStream ms = new MemoryStream())
                {
                    using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(ms))
                    {
                        serializer.WriteObject(writer, storage);
                        // Flushing before rewinding moves all written text into the MemoryStream,
                        // so ReadToEnd sees the whole document.
                        writer.Flush();

                        ms.Position = 0;
                        result = new StreamReader(ms).ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return result;
        }

        /// <summary>
        /// Never returns null: empty, null or zero-led input gives a new empty storage, and a
        /// failed read also leaves that empty storage in result.
        /// </summary>
        public static InfoSpaceStorage ToInfoSpaceStorage(this Byte[] data)
        {
            var result = new InfoSpaceStorage();

            if (data == null || data.Length == 0 || data[0] == 0x0)
                return result;

            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(InfoSpaceStorage));

                using (MemoryStream sourceMs = new MemoryStream(data))
                using (Stream decompressMs = new DeflateStream(sourceMs, CompressionMode.Decompress))
                using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(decompressMs, XmlDictionaryReaderQuotas.Max))
                {
                    result = (InfoSpaceStorage)serializer.ReadObject(reader);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Copies in 1000-byte chunks until Read returns 0 and returns the byte count; for example,
        /// a 2500-byte source is read as 1000, 1000 and 500, giving 2500. Null streams copy nothing
        /// and give 0.
        /// </summary>
        public static Int64 CopyTo(this Stream source, Stream target)
        {
            if (source == null || target == null) return 0;

            const int bufferSize = 1000;
            var buffer = new byte[bufferSize];
            long total = 0;

            int count;
            while ((count = source.Read(buffer, 0, bufferSize)) > 0)
            {
                target.Write(buffer, 0, count);
                total += count;
            }
            return total;
        }

        /// <summary>
        /// Gives null when the instrument is null, has no storage, or the lookup throws.
        /// </summary>
        public static Int16? GetInfoSpaceVersion(this IRatatoskProduct instrument)
        {
            if (instrument == null) return null;

            Int16? result = null;

            try
            {
                var infoSpaceStorage = InfoSpace.GetStorage(instrument);
                if (infoSpaceStorage != null) result = infoSpaceStorage.DataVersion;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return result;
        }

        public static void SetInfoSpaceVersion(this IRatatoskProduct instrument, Int16 dataVersion)
        {
            if (instrument == null) return;

            try
            {
                var infoSpaceStorage = InfoSpace.GetStorage(instrument);
                // Changes only the storage object returned by GetStorage; with no storage, nothing
                // is set and no error is raised.
                if (infoSpaceStorage != null) infoSpaceStorage.DataVersion = dataVersion;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The comparison ignores case, so "right" and "Right" both match. Any other value, or a
        /// value that is not a string, gives EarSide.NO_EARS.
        /// </summary>
        public static EarSide GetSide(this IRatatoskProduct instrument)
        {
            // A null instrument, or any exception while reading the identification field, also
            // yields NO_EARS.
            if (instrument == null) return EarSide.NO_EARS;

            EarSide side = EarSide.NO_EARS;

            try
            {
                var sideObj = instrument.GetIdentificationField(IdentificationInfo.FittingSide);

                if (sideObj is string)
                {
                    var value = sideObj as string;
                    if (value != null && value.ToUpperInvariant() == "RIGHT")
                        side = EarSide.RIGHT_EAR;
                    else if (value != null && value.ToUpperInvariant() == "LEFT")
                        side = EarSide.LEFT_EAR;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return side;
        }
    }
}
