namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// Defines types of TickBar
    /// </summary>
    public enum TickBarType
    {
        /// <summary>
        /// No tick bar is shown.
        /// </summary>
        None,
        Label,
        Timeline,
        Volume,
    };
}
