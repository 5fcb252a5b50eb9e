/*
 * Holds a bootloader query reply as raw bytes without interpreting them.
 */
using System;

namespace CyveZo.Nibelung.NoahLink
{
    public class NrfQueryResponse
    {
        public byte[] RawResponse { get; private set; }

        private NrfQueryResponse()
        {

        }

        /// <summary>
        /// Stores the given array as-is and throws on null; with the constructor private, this is
        /// the only way to create an instance.
        /// </summary>
        public static NrfQueryResponse Parse(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            return new NrfQueryResponse()
            {
                RawResponse = buffer
            };
        }

    }
}
