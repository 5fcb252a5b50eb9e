/*
 * Non-generic content-control view model that adds an untyped DisplayContent, null by default, to
 * the control view model. The generic content control derives from this class, so every typed
 * content control also carries DisplayContent.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableContentControlViewModel : BindableControlViewModel, IBindableContentControlViewModel
    {
        // Constructors //

        protected internal BindableContentControlViewModel() { }

        // End Constructors //



        // Public Properties //

        private object _DisplayContent = default;
        /// <summary>
        /// DisplayContent is separate from the generic Content: setting it changes neither Content
        /// nor IsVisible.
        /// </summary>
        public object DisplayContent
        {
            get { return _DisplayContent; }
            set { SetProperty(ref _DisplayContent, value); }
        }

        // End Public Properties //
    }
}
