namespace CyveZo.Fuse3.Bindable.Interfaces
{
    /// <summary>
    /// Adds a selection flag to a content control so it can appear inside a selection list.
    /// </summary>
    public interface IBindableContentControlSelectionViewModel : IBindableContentControlViewModel
    {
        bool IsSelected { get; set; }
    }
}

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    /// <summary>
    /// Typed content control with a selection flag, for use inside a selection list.
    /// </summary>
    public interface IBindableContentControlSelectionViewModel<T> : IBindableContentControlViewModel<T>
    {
        bool IsSelected { get; set; }
    }
}
