namespace CyveZo.Fuse2.Controls.Navigation.Common
{
    public enum ItemsPanels
    {
        /// <summary>
        /// The Stacked layouts size items to their content, while the Uniform layouts give every
        /// item an equal share of the bar.
        /// </summary>
        StackedHorizontal, /**< Generate a navigation bar with NavigationItems in a StackPanel, tightly-sized horizontally. */
        StackedVertical, /**< Generate a navigation bar with NavigationItems in a StackPanel, tightly-sized vertically. */
        UniformHorizontal, /**< Generate a navigation bar with NavigationItems in a UniformPanel laid out horizontally. */
        UniformVertical /**< Generate a navigation bar with NavigationItems in a UniformPanel laid out vertically. */
    }


    /// <summary>
    /// Sets where the caret of a navigation item is drawn, or that none is drawn.
    /// </summary>
    public enum CaretPlacements
    {
        Bottom,
        RightUnderText,
        None
    }
}
