using System.Text;

namespace CyveZo.Fuse.Library.StringService
{
    /// <summary>
    /// Text measured in UTF-8 bytes, as an instrument or remote stores a name.
    /// </summary>
    public interface IByteString
    {
        bool IsStringWithinByteLimit(string value, int bytesLimit);
        string LimitStringByBytes(string value, int bytesLimit);
    }

    public class ByteString : IByteString
    {
        public bool IsStringWithinByteLimit(string value, int bytesLimit)
        {
            return Encoding.UTF8.GetByteCount(value ?? string.Empty) <= bytesLimit;
        }

        /// <summary>
        /// The longest start of the text that fits the byte limit (a character is never split).
        /// </summary>
        public string LimitStringByBytes(string value, int bytesLimit)
        {
            if (value == null)
            {
                return null;
            }
            int length = value.Length;
            while (length > 0 && !IsStringWithinByteLimit(value.Substring(0, length), bytesLimit))
            {
                length--;
                if (length > 0 && char.IsHighSurrogate(value[length - 1]))
                {
                    length--;
                }
            }
            return value.Substring(0, length);
        }
    }
}
