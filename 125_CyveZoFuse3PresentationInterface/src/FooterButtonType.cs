namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Defines the type of the footer button
    /// </summary>
    public enum FooterButtonType
    {
        /// <summary>
        /// Default
        /// </summary>
        Default,
        /// <summary>
        /// Primary
        /// </summary>
        Primary,
        /// <summary>
        /// Secondary
        /// </summary>
        Secondary,
        /// <summary>
        /// Tertiary
        /// </summary>
        Tertiary,
        Normal,
        ContainedPrimary,
        TextSecondary,

    }
}
