namespace CyveZo.Fuse3.Theme;

using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;


/// <summary>
/// Holds the color both as hex text and as ARGB bytes. Equality and hashing include the Hex text as
/// stored, so "#FFF", "#ffffff" and "#FFFFFFFF" give the same bytes yet compare unequal.
/// </summary>
public struct CyveZoColor : IEquatable<CyveZoColor>
{
    public const string HASHTAG = "#";
    public const string HEX_REGEX = "^#([A-Fa-f0-9]{8}|[A-Fa-f0-9]{6}|[A-Fa-f0-9]{3})$";

    public string Hex { get; private set; }
    public byte Alpha { get; private set; }
    public byte Red { get; private set; }
    public byte Green { get; private set; }
    public byte Blue { get; private set; }

    /// <summary>
    /// Initializes a color from a hex value.
    /// </summary>
    /// <param name="hex">A string hex value that represent a color</param>
    public CyveZoColor(string hex)
    {
        // A null value is stored as "#00000000", which is fully transparent black. Text that does
        // not match HEX_REGEX is still kept as Hex while all four bytes stay 0, since the parse
        // result is not checked.
        Hex = hex ?? "#00000000";
        Alpha = 0;
        Red = 0;
        Green = 0;
        Blue = 0;

        this.HexToArgb(this.Hex, out byte A, out byte R, out byte G, out byte B);
        this.Alpha = A;
        this.Red = R;
        this.Green = G;
        this.Blue = B;
    }

    /// <summary>
    /// Initializes a CyveZo Theme Color object out of given '<paramref name="red"/>', '<paramref name="green"/>' and '<paramref name="blue"/>' values.
    /// </summary>
    public CyveZoColor(byte red, byte green, byte blue) : this(255, red, green, blue)
    {
    }

    /// <summary>
    /// Initializes a CyveZo Theme Color object out of given '<paramref name="alpha"/>', '<paramref name="red"/>', '<paramref name="green"/>' and '<paramref name="blue"/>' values.
    /// </summary>
    public CyveZoColor(byte alpha, byte red, byte green, byte blue)
    {
        Alpha = alpha;
        Red = red;
        Green = green;
        Blue = blue;
        Hex = string.Empty;

        // The result is always the uppercase eight-digit "#AARRGGBB" form: (255, 16, 32, 48) gives
        // "#FF102030". A color built this way therefore equals one parsed from that exact text.
        this.Hex = this.ArgbToHex(this.Alpha, this.Red, this.Green, blue);
    }

    public override bool Equals(object obj) => obj is CyveZoColor other && this.Equals(other);
    public bool Equals(CyveZoColor other) => other.Hex == this.Hex && other.Alpha == this.Alpha && other.Red == this.Red && other.Green == this.Green && other.Blue == this.Blue;

    public override int GetHashCode()
    {
        int hash = 13;
        // Hex is null only in a default instance. The lifted int? sum is then null and the hash
        // restarts at 0. String hashes vary between process runs, so this value must not be
        // persisted.
        hash = ((hash * 7) + this.Hex?.GetHashCode()) ?? 0;
        hash = (hash * 7) + this.Alpha.GetHashCode();
        hash = (hash * 7) + this.Red.GetHashCode();
        hash = (hash * 7) + this.Green.GetHashCode();
        hash = (hash * 7) + this.Blue.GetHashCode();
        return hash;
    }

    public static bool operator ==(CyveZoColor left, CyveZoColor right) => left.Equals(right);

    public static bool operator !=(CyveZoColor left, CyveZoColor right) => !(left == right);

    /// <summary>
    /// Converts a ARGB color to HEX value.
    /// </summary>
    /// <param name="alpha">Transparency</param>
    /// <param name="red">Red value</param>
    /// <param name="green">Green value</param>
    /// <param name="blue">Blue value</param>
    private string ArgbToHex(byte alpha, byte red, byte green, byte blue)
    {
        return string.Format
        (
            CultureInfo.InvariantCulture,
            "{0}{1}{2}{3}{4}",
            "#",
            alpha.ToString("X2", CultureInfo.InvariantCulture),
            red.ToString("X2", CultureInfo.InvariantCulture),
            green.ToString("X2", CultureInfo.InvariantCulture),
            blue.ToString("X2", CultureInfo.InvariantCulture)
        );
    }

    /// <summary>
    /// Converts a HEX value to a collection of ARGB color byte values.
    /// </summary>
    /// <param name="hex">A valid hex color value with '#' character at the beginning</param>
    /// <param name="alpha">method's out parameter for Alpha byte value</param>
    /// <param name="red">method's out parameter for Red byte value</param>
    /// <param name="green">method's out parameter for Green byte value</param>
    /// <param name="blue">method's out parameter for Blue byte value</param>
    private bool HexToArgb(string hex, out byte alpha, out byte red, out byte green, out byte blue)
    {
        bool success = false;
        alpha = red = green = blue = 0;

        // The pattern allows one leading '#' and exactly 3, 6 or 8 hex digits. Anything else
        // leaves success false and all outputs 0.
        Regex regex = new Regex(CyveZoColor.HEX_REGEX);
        if (regex.IsMatch(hex))
        {
            hex = hex.Replace("#", string.Empty);

            // Eight digits are read with alpha first, then red, green and blue, so "#80FF0000"
            // gives alpha 128 and red 255.
            if (hex.Length == 8)
            {
                alpha = byte.Parse(hex.Substring(0, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                red = byte.Parse(hex.Substring(2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                green = byte.Parse(hex.Substring(4, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                blue = byte.Parse(hex.Substring(6, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                success = true;
            }

            // Six digits imply full opacity (alpha 255).
            if (hex.Length == 6)
            {
                alpha = 255;
                red = byte.Parse(hex.Substring(0, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                green = byte.Parse(hex.Substring(2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                blue = byte.Parse(hex.Substring(4, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                success = true;
            }
            else if (hex.Length == 3)
            {
                alpha = 255;
                red = byte.Parse($"{hex[0]}{hex[0]}", NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                green = byte.Parse($"{hex[1]}{hex[1]}", NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                blue = byte.Parse($"{hex[2]}{hex[2]}", NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                success = true;
            }
        }

        return success;
    }

}
