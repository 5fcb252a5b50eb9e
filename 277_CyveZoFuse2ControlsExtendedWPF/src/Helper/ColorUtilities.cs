using System.Text.RegularExpressions;

namespace CyveZo.Fuse2.Controls.Extended.WPF.Helper
{
    /// <summary>
    /// Colour text helpers for the colour pickers.
    /// </summary>
    public static class ColorUtilities
    {
        /// <summary>
        /// Whether the text is a hex colour as the theme's CyveZoColor reads it ("#RGB", "#RRGGBB", "#AARRGGBB").
        /// </summary>
        public static bool IsStringHex(string text)
        {
            return !string.IsNullOrWhiteSpace(text) && Regex.IsMatch(text, "^#([A-Fa-f0-9]{8}|[A-Fa-f0-9]{6}|[A-Fa-f0-9]{3})$");
        }
    }
}
