/*
 * ARGB color value that keeps both the four channel bytes and a hex string. Built from a string,
 * it parses 8-digit AARRGGBB, 6-digit RRGGBB or 3-digit RGB forms after a "#" into bytes; built
 * from bytes, it formats them as an uppercase 8-digit "#AARRGGBB" string. Equality and hashing
 * compare the Hex text together with the channels, so the hex form used to create a color counts.
 * Strings that fail the pattern keep their text in Hex while all channels stay 0.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;


namespace CyveZo.Fuse3.Material
{
    public struct MaterialColor : IEquatable<MaterialColor>
    {
        public const string HASHTAG = "#";
        /// <summary>
        /// Accepts only a leading "#" followed by exactly 8, 6 or 3 hex digits, in either letter
        /// case.
        /// </summary>
        public const string HEX_REGEX = @"^#([A-Fa-f0-9]{8}|[A-Fa-f0-9]{6}|[A-Fa-f0-9]{3})$";

        public string Hex { get; private set; }

        /// <summary>
        /// The alpha channel.
        /// </summary>
        public byte Alpha { get; private set; }
        /// <summary>
        /// The red value.
        /// </summary>
        public byte Red { get; private set; }
        /// <summary>
        /// The green value.
        /// </summary>
        public byte Green { get; private set; }
        /// <summary>
        /// The blue value.
        /// </summary>
        public byte Blue { get; private set; }

        /// <summary>
        /// Initialize a new instance of <see cref="MaterialColor"/> based on a hexadecimal color value.
        /// </summary>
        /// <param name="hex">Hexadecimal color value.</param>
        public MaterialColor(string hex)
        {
            // A null string becomes fully transparent black "#00000000", so Hex is never null
            // after this constructor.
            Hex = hex ?? "#00000000";

            // A struct constructor must assign every property before calling an instance method
            // such as HexToArgb, so the channels are zeroed first and overwritten afterwards.
            Alpha = 0;
            Red = 0;
            Green = 0;
            Blue = 0;

            HexToArgb(Hex, out byte alpha, out byte red, out byte green, out byte blue);
            Alpha = alpha;
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// Initialize a new instance of <see cref="MaterialColor"/> with the given Red, Green and Blue values.
        /// </summary>
        /// <param name="red">The red value.</param>
        /// <param name="green">The green value.</param>
        /// <param name="blue">The blue value.</param>
        public MaterialColor(byte red, byte green, byte blue)
            : this(255, red, green, blue)
        { }

        /// <summary>
        /// Initialize a new instance of <see cref="MaterialColor"/> with the given ARGB values.
        /// </summary>
        /// <param name="alpha">The alpha value.</param>
        /// <param name="red">The red value.</param>
        /// <param name="green">The green value.</param>
        /// <param name="blue">The blue value.</param>
        public MaterialColor(byte alpha, byte red, byte green, byte blue)
        {
            Alpha = alpha;
            Red = red;
            Green = green;
            Blue = blue;

            // Hex gets a placeholder so the struct is fully assigned before the instance method
            // ArgbToHex is called.
            Hex = string.Empty;
            Hex = ArgbToHex(Alpha, Red, Green, blue);
        }

        public override bool Equals(object obj)
        {
            return obj is MaterialColor other && Equals(other);
        }

        public bool Equals(MaterialColor other)
        {
            // Because Hex takes part, new MaterialColor("#FFF") and new MaterialColor(255, 255,
            // 255) differ: the first keeps "#FFF", the second gets "#FFFFFFFF", though all
            // channels match; "#ffffff" and "#FFFFFF" differ likewise.
            return other.Hex == Hex
                   && other.Alpha == Alpha
                   && other.Red == Red
                   && other.Green == Green
                   && other.Blue == Blue;
        }

        public override int GetHashCode()
        {
            int hashCode = 13;
            // Unchecked lets the multiply-and-add wrap around on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                // If Hex is null, as in default(MaterialColor), the lifted sum is null and the
                // running hash restarts from 0 before the channels are mixed in.
                hashCode = (hashCode * 7 + Hex?.GetHashCode()) ?? 0;
                hashCode = hashCode * 7 + Alpha.GetHashCode();
                hashCode = hashCode * 7 + Red.GetHashCode();
                hashCode = hashCode * 7 + Green.GetHashCode();
                hashCode = hashCode * 7 + Blue.GetHashCode();
            }
            return hashCode;
        }

        public static bool operator ==(MaterialColor left, MaterialColor right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(MaterialColor left, MaterialColor right)
        {
            return !(left == right);
        }

        private string ArgbToHex(byte alpha, byte red, byte green, byte blue)
        {
            // Each byte becomes two uppercase hex digits with alpha first; for example alpha 255,
            // red 16, green 32, blue 255 gives "#FF1020FF".
            return string.Format(CultureInfo.InvariantCulture,
                            "{0}{1}{2}{3}{4}",
                            MaterialColor.HASHTAG,
                            alpha.ToString("X2", CultureInfo.InvariantCulture),
                            red.ToString("X2", CultureInfo.InvariantCulture),
                            green.ToString("X2", CultureInfo.InvariantCulture),
                            blue.ToString("X2", CultureInfo.InvariantCulture));
        }

        private bool HexToArgb(string hex, out byte alpha, out byte red, out byte green, out byte blue)
        {
            // The returned flag is true only when one of the length branches parsed the string.
            var conv = false;
            // Out parameters must be assigned on every path, so a non-matching string leaves all
            // four channels at 0.
            alpha = red = green = blue = 0;
            var regex = new Regex(MaterialColor.HEX_REGEX);

            if (regex.IsMatch(hex))
            {
                // Strips the "#" so only the digits remain; the pattern allows just the leading
                // one.
                hex = hex.Replace(MaterialColor.HASHTAG, string.Empty);

                // Eight digits read as AARRGGBB, e.g. "80FF0000" gives alpha 128, red 255, green
                // 0, blue 0.
                if (hex.Length == 8)
                {
                    alpha = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    red = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    green = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    blue = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    conv = true;
                }

                if (hex.Length == 6)
                {
                    // Six digits carry no alpha, so the color is taken as fully opaque.
                    alpha = 255;
                    red = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    green = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    blue = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    conv = true;
                }

                else if (hex.Length == 3)
                {
                    // Each of three digits is doubled, so "1A3" reads as "11AA33": red 17, green
                    // 170, blue 51, alpha 255.
                    alpha = 255;
                    red = byte.Parse(hex[0] + "" + hex[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    green = byte.Parse(hex[1] + "" + hex[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    blue = byte.Parse(hex[2] + "" + hex[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    conv = true;
                }
            }
            return conv;
        }
    }
}
