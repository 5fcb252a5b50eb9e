using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// View model for text element
    /// </summary>
    public interface ITextElementViewModel : 
        IBindableTextElementViewModel
    {
        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>
        /// The size of the font.
        /// </value>
        FontSize? FontSize { get; set; }

        /// <summary>
        /// Gets or sets the foreground brush colors
        /// </summary>
        /// <value>
        /// The foreground.
        /// </value>
        PresentationBrush? FontForeground { get; set; }
        /// <summary>
        /// Gets or sets the background brush colors.
        /// </summary>
        /// <value>
        /// The background.
        /// </value>
        PresentationBrush? FontBackground { get; set; }
    }
}
