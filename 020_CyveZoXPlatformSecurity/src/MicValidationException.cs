/*
 * Thrown when a message's four-byte MIC does not match the MAC recomputed over its decrypted
 * plaintext, or when the input is too short to hold one.
 */
using System;

namespace CyveZo.XPlatform.Security
{
    public class MicValidationException : Exception
    {
        public MicValidationException()
        {
        }

        public MicValidationException(string message)
            : base(message)
        {
        }

        public MicValidationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
