using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// View model for seperator
    /// </summary>
    public interface ISeparatorViewModel : 
        IBindableSeparatorViewModel
    {
        /// <summary>
        /// Represents Presnetation Brush
        /// </summary>
        PresentationBrush? Brush { get; set; }
    }
}
