using System.IO;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Used to wrap the deflation process of a fitting. Deflates a stream into a new byte[].
    /// All exceptions throw in the process of decompression should be wrapped in a custom exception type in the
    /// calling methods
    /// </summary>
    public class DeflateStreamHelper
    {
        /// <summary>
        /// does a read until the desired length of bytes are read or the stream ends
        /// </summary>
        public static void Read(byte[] newBuffer, Stream deCompressor, int length)
        {
            // The buffer must hold at least length bytes, or Read throws once totalRead nears its
            // end.
            int totalRead = 0;

            // The loop bound is the buffer size while each read asks for length - totalRead; once
            // length is reached a zero-count read returns 0 and ends the loop.
            while (totalRead < newBuffer.Length)
            {
                int read = deCompressor.Read(newBuffer, totalRead, length - totalRead);
                if (read == 0)
                    break;

                totalRead += read;
            }

            // A short stream ends early and is reported as InvalidDataException rather than
            // returning partial data.
            if (totalRead != length)
                throw new InvalidDataException("Deflated data of wrong size");
        }
    }
}
