/*
 * Content presenter view model with a settable selection flag.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableContentPresenterSelectionViewModel : IBindableContentPresenterViewModel
    {
        bool IsSelected { get; set; }
    }
}
