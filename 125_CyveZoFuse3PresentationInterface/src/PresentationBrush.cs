namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Enum for various Presentation brushes
    /// </summary>
    public enum PresentationBrush
    {
        /// <summary>
        /// Primary brush
        /// </summary>
        Primary, 
        /// <summary>
        /// Secondary Brush
        /// </summary>
        Secondary, 
        /// <summary>
        /// Tertiary Brush
        /// </summary>
        Tertiary, 
        /// <summary>
        /// Quaternary Brush
        /// </summary>
        Quaternary, 
        /// <summary>
        /// Generic Brush
        /// </summary>
        Generic, 
        /// <summary>
        /// Right Ear Brush
        /// </summary>
        RightEar,
        /// <summary>
        /// Left Ar Brush
        /// </summary>
        LeftEar,
        /// <summary>
        /// Brush when there are no ears
        /// </summary>
        NoEars,
        /// <summary>
        /// Brush for a good connection status
        /// </summary>
        Good,
        /// <summary>
        /// Brush for a bad connection status
        /// </summary>
        Error,
        /// <summary>
        /// Waiting brush
        /// </summary>
        Waiting, 
        /// <summary>
        /// Brush set to null
        /// </summary>
        Null,
        Transparent,
        Colorless,
        ForestPrimary,
        ColorBrush,
        ChartPink,
        ChartPurple,
        Body,
        ContentBackground
    }
}
