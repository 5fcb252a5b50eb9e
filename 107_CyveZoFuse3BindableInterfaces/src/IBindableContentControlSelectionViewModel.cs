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
