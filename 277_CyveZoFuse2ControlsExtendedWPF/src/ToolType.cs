namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// Defines types of Drawing tools
    /// </summary>
    public enum ToolType
    {
        /// <summary>
        /// No drawing tool is active.
        /// </summary>
        None,
        Pen,
        Ellipse,
        Eraser,
    };
}
