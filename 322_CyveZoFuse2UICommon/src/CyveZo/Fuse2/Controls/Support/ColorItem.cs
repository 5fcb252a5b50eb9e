namespace CyveZo.Fuse2.Controls.Support
{
    /// <summary>
    /// A colour the drawing screens offer, as "#AARRGGBB" text, with the colour of its border.
    /// </summary>
    public class ColorItem
    {
        public string Color { get; set; }

        public string BorderColor { get; set; }
    }
}
