using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Handles Content and Footer Button Types
    /// </summary>
    public interface IFooterButtonViewModel : IFooterButtonViewModel<object>
        , IBindableSimpleButtonViewModel<object>
    { 
        /// <summary>
        /// Gets or sets the type of the footer button
        /// </summary>
        FooterButtonType FooterButtonType { get; set; }
    }
}
