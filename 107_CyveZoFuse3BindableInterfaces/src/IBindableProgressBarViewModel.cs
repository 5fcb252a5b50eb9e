/*
 * Range control with an indeterminate flag for progress display.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableProgressBarViewModel : IBindableRangeBaseViewModel
    {
        bool IsIndeterminate { get; set; }
    }
}
