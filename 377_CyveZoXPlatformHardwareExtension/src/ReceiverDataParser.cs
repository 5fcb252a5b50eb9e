using System;
using System.Linq;

namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Parses receiver data, checks it and returns the receiver values.
    /// </summary>
    public class ReceiverDataParser
    {
        private static readonly int RequiredReceivedBytesLength = 30;

        /// <summary>
        /// Checks the given receiver data for validity etc.
        /// </summary>
        /// <param name="input">Receiver data to be parsed (30 bytes!)</param>
        /// <returns>Result containing parsed values and embedding info about the validity.</returns>
        public static ReceiverParseResult Parse(byte[] input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // The layout is exactly 30 bytes: 2 status bytes, 14 left-side bytes and 14 right-side
            // bytes.
            if (input.Length != RequiredReceivedBytesLength)
                throw new ArgumentOutOfRangeException("Length");

            byte version = input[0];
            // Only version 0 is rejected. Any higher version passes through to
            // ReceiverData.FromBytes.
            if (version < 1)
            {
                throw new NotSupportedException(string.Format("The given version, {0}, was not recognized.", version));
            }
            // The status reads the first two bytes, so it includes the version byte.
            ReceiverStatus receiverStatus = ReceiverStatus.FromByte(input.Take(2).ToArray());
            byte[] leftData = input.Skip(2).Take(14).ToArray();
            byte[] rightData = input.Skip(16).Take(14).ToArray();

            ReceiverData receiverData = null;
            // Left data is parsed only when the status reports attached, CRC valid and ROM version
            // supported. Otherwise it stays null.
            if (receiverStatus.IsReceiverAttached && receiverStatus.IsCRCValid && receiverStatus.IsRomVersionSupported)
            {
                receiverData = ReceiverData.FromBytes(leftData, version);
            }

            // Right data is parsed on every call, whatever the status flags say.
            return new ReceiverParseResult(receiverStatus, receiverData, ReceiverData.FromBytes(rightData, version));
        }
    }
}
