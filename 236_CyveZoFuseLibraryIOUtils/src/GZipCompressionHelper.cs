/*
 * Compresses and decompresses files, byte arrays and BinaryFormatter-serialized objects with GZip,
 * holding all data in memory. Public methods validate arguments and delegate to private helpers.
 * Compression ends in GZIPCompressByteArray and decompression in GZipByteArrayToByteArray, while
 * the object paths serialize before compressing or deserialize after decompressing. UtilsCommon
 * supplies whole-file reads and writes. No state is kept between calls, and input to the object
 * decompress methods must come from the matching object compress methods.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace CyveZo.Fuse.Library.IOUtils
{
    /// <summary>
    /// GZip Compression helper. You can Compress file, byte array or object in a file or byte array
    /// To Decompress method use function prefixed Decompress, this function will return bye array or object
    /// </summary>
    public static class GZipCompressionHelper
    {
        /// <summary>
        /// Compress the specified file
        /// </summary>
        /// <param name="InputFilename">File to compress The File will be compressed with Gzip and use static method UtilsCommon.ReadFileToByteArray to create out file, </param>
        /// <param name="OutputFilename">Output Compressed file </param>
        public static void CompressFile(string InputFilename, string OutputFilename)
        {
            if (String.IsNullOrWhiteSpace(InputFilename) || String.IsNullOrWhiteSpace(OutputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            // The case-insensitive name comparison keeps a call from overwriting its own input
            // with the compressed result.
            if (String.Compare(InputFilename, OutputFilename, true) == 0)
                throw new
                    ArgumentException("output file name has to be different than input file name ");

            // The whole input file is loaded into memory before compression starts.
            GZIPCompressByteArrayToFile(UtilsCommon.ReadFileToByteArray(InputFilename), OutputFilename);
        }

        /// <summary>
        /// Compress byte array to an outfile
        /// </summary>
        /// <param name="data">Byte array to GZip</param>
        /// <param name="OutputFilename"> Output Compressed file name</param>
        public static void CompressByteArrayToFile(byte[] data, string OutputFilename)
        {
            if (data == null)
                throw new
                    ArgumentNullException("data cannot be null");
            if (String.IsNullOrWhiteSpace(OutputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            GZIPCompressByteArrayToFile(data, OutputFilename);

        }

        /// <summary>
        /// Serialize an objet using,  BinaryFormatter and compress the output Byte Array with GZip.Write writes to Output file 
        /// </summary>
        /// <param name="data">Object to serialize and compress</param>
        /// <param name="Filename"> Output Compressed file name</param>
        public static void CompressObjectToFile(object data, string Filename)
        {
            if (data == null)
                throw new
                    ArgumentNullException("data cannot be null");
            if (String.IsNullOrWhiteSpace(Filename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            GZIPCompressObjectToFile(data, Filename);

        }

        /// <summary>
        /// Compress to byte array
        /// </summary>
        /// <param name="data"> Object to serialize and compress</param>
        /// <returns>Byte array with the data</returns>
        public static byte[] CompressObjectToByteArray(object data)
        {
            if (data == null)
                throw new
                    ArgumentNullException("data cannot be null");

            return GZIPCompressObjectToByteArray(data);
        }

        /// <summary>
        /// Compress to byte array
        /// </summary>
        /// <param name="data"> Byte array to compress</param>
        /// <returns>Compressed byte array with the data</returns>
        public static byte[] CompressByteArray(byte[] data)
        {
            if (data == null)
                throw new
                    ArgumentNullException("data cannot be null");

            return GZIPCompressByteArray(data);
        }

        private static void GZIPCompressObjectToFile(object data, string Filename)
        {
            UtilsCommon.WriteByteArrayToFile(GZIPCompressObjectToByteArray(data), Filename);
        }

        private static void GZIPCompressByteArrayToFile(byte[] data, string Filename)
        {
            UtilsCommon.WriteByteArrayToFile(GZIPCompressByteArray(data), Filename);
        }

        /// <summary>
        /// Unlike the DES helper, an empty array is not turned into null here; it goes through
        /// GZipStream like any other input.
        /// </summary>
        private static byte[] GZIPCompressByteArray(byte[] data)
        {
            if (data == null) return null;

            MemoryStream ms = new MemoryStream();
            // The GZipStream must be disposed before ms is read, because disposing writes the
            // remaining compressed data and the GZip trailer. Calling ToArray inside the using
            // block would return truncated output.
            using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }
            // Disposing the GZipStream already closes ms by default; ToArray still returns the
            // bytes of a closed MemoryStream.
            ms.Close();
            return ms.ToArray();
        }

        private static byte[] GZIPCompressObjectToByteArray(object data)
        {
            // No null check here; the public callers reject null first. BinaryFormatter throws a
            // SerializationException for types not marked serializable.
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream memStream = new MemoryStream();
            bf.Serialize(memStream, data);

            return GZIPCompressByteArray(memStream.ToArray());
        }

        /// <summary>
        /// Decompress the specified file
        /// </summary>
        /// <param name="InputFilename">File to decompress The File will be decompressed with Gzip and use static method WriteByteArrayToFile to create out file. </param>
        /// <param name="OutputFilename">Output Decompressed file. The method used to write the output will be UtilsCommon.WriteByteArrayToFile</param>
        public static void DecompressFile(string InputFilename, string OutputFilename)
        {
            if (String.IsNullOrWhiteSpace(InputFilename) || String.IsNullOrWhiteSpace(OutputFilename))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");

            if (String.Compare(InputFilename, OutputFilename, true) == 0)
                throw new
                    ArgumentException("output file name has to be different than input file name ");

            // The input is fully decompressed in memory before the output file is created.
            UtilsCommon.WriteByteArrayToFile(DecompressByteArray(UtilsCommon.ReadFileToByteArray(InputFilename)), OutputFilename);
        }

        /// <summary>
        /// Deserializer a file with internal struct to a object
        /// </summary>
        /// <param name="fileName">File name with internal struct and compress with Gzip</param>
        /// <returns>Object deserialize</returns>
        public static object DecompressFileToObject(String fileName)
        {
            if (String.IsNullOrWhiteSpace(fileName))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");
            return GZipFileToObject(fileName);
        }

        /// <summary>
        /// Reads the whole file and returns its decompressed bytes without deserializing them;
        /// blank names are rejected before any file access.
        /// </summary>
        public static byte[] DecompressFileToByteArray(String fileName)
        {
            if (String.IsNullOrWhiteSpace(fileName))
                throw new
                    ArgumentNullException("filename should have at least one non white space caracter");
            return GZipByteArrayToByteArray(UtilsCommon.ReadFileToByteArray(fileName));
        }
        /// <summary>
        /// Deserializer a file with internal struct to a byte object
        /// </summary> 
        /// <param name="zipped">byte array compressed with Gzip</param>
        /// <returns>Object deserialize</returns>
        public static object DecompressByteArrayToObject(byte[] zipped)
        {
            if (zipped == null)
                throw new
                    ArgumentNullException("data cannot be null");

            return GZipByteArrayToObject(zipped);

        }

        /// <summary>
        /// Deserializer a byte array  in a to a byte array
        /// </summary>
        /// <param name="zipped">byte array  compressed with Gzip</param>
        /// <returns>byte array decompress </returns>
        public static byte[] DecompressByteArray(byte[] zipped)
        {
            if (zipped == null)
                throw new
                    ArgumentNullException("data cannot be null");

            return GZipByteArrayToByteArray(zipped);

        }
        /// <summary>
        /// Decompresses and then deserializes with BinaryFormatter, so the input must come from
        /// CompressObjectToFile or CompressObjectToByteArray; compressed raw bytes make Deserialize
        /// throw.
        /// </summary>
        private static object GZipByteArrayToObject(byte[] zipped)
        {
            if (zipped == null)
                return null;
            byte[] bytes = GZipByteArrayToByteArray(zipped);
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream memStream = new MemoryStream(bytes);
            object retVal = bf.Deserialize(memStream);
            memStream.Close();
            return retVal;
        }

        private static byte[] GZipByteArrayToByteArray(byte[] zipped)
        {
            if (zipped == null)
                return null;

            MemoryStream ms = new
                MemoryStream();
            MemoryStream inputStream = new MemoryStream(zipped);
            // Decompression reads the whole input through GZipStream; data that is not GZip makes
            // the read throw an InvalidDataException.
            using (GZipStream gzip
                = new GZipStream(inputStream, CompressionMode.Decompress))
            {
                // CopyTo drains the decompressed output into ms until the end of the GZip data.
                gzip.CopyTo(ms);
                gzip.Close();
            }
            inputStream.Close();
            ms.Close();

            // ms was closed above, but ToArray still returns its contents.
            return ms.ToArray();
        }

        /// <summary>
        /// Has no name check of its own; its only caller, DecompressFileToObject, validates
        /// fileName first.
        /// </summary>
        private static object GZipFileToObject(String fileName)
        {
            return GZipByteArrayToObject(UtilsCommon.ReadFileToByteArray(fileName));
        }
    }
}
