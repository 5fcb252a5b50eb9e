/*
 * Pairs a title with a progress bar hosted inside a material item of fixed height. The ProgressBar
 * property reads the bar back out of that item's content.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component
{
    public class ProgressViewModel : BindableProgressBarViewModel, IProgressViewModel
    {
        public IMaterialItem MaterialItem { get; }

        /// <summary>
        /// Evaluated on every read. It returns null if the content was replaced with something else
        /// or no bindable factory was given.
        /// </summary>
        public IBindableProgressBarViewModel ProgressBar => MaterialItem?.Content as IBindableProgressBarViewModel;

        public ITextViewModel Title { get; }

        public ProgressViewModel(IBindableFactory bindableFactory, IPresentationFactory presentationFactory)
        {
            Title = presentationFactory?.CreateTextViewModel();
            MaterialItem = new MaterialItem();
            MaterialItem.SetHeight(MaterialAllSizes.Size012);
            MaterialItem.Content = bindableFactory?.CreateBindableProgressBarViewModel();
        }
    }
}
