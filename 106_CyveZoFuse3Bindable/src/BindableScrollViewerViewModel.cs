/*
 * Adds a nullable flag to the content control base; as a bool? it has three states, and it starts
 * null because the constructor sets nothing.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableScrollViewerViewModel<T> : BindableContentControlViewModel<T>, IBindableScrollViewerViewModel<T>
    {
        private bool? _ScrollToEndUpdate;

        public bool? ScrollToEndUpdate
        {
            get { return _ScrollToEndUpdate; }
            set { SetProperty(ref _ScrollToEndUpdate, value); }
        }

        protected internal BindableScrollViewerViewModel() { }
    }
}
