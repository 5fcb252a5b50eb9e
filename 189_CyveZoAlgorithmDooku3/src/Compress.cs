using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Compresses the text a string property stores (the directionality calibration script):
    /// UTF-8, GZip, then Base64, so the compressed form is itself a string.
    /// </summary>
    public static class Compress
    {
        public static string CompressString(string text)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }

        public static string DecompressString(string compressedText)
        {
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(compressedText)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
