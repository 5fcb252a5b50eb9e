using System.Windows.Controls;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// The height of one line of a text block: its LineHeight where set, else its font's line spacing at its font size.
    /// </summary>
    public static class TextBlockExtensions
    {
        public static double GetLineHeight(this TextBlock textBlock) =>
            double.IsNaN(textBlock.LineHeight) ? textBlock.FontFamily.LineSpacing * textBlock.FontSize : textBlock.LineHeight;
    }
}
