using System;
using System.Text;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Stores custom data values as Base64 text, so that any text goes into an SQL literal unchanged.
    /// </summary>
    internal static class CustomDataEncoder
    {
        public static string Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        public static string Decode(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value ?? string.Empty));
        }
    }
}
