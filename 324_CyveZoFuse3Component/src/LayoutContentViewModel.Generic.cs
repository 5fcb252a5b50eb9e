using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component
{
    /// <summary>
    /// A layout content view model.
    /// </summary>
    public class LayoutContentViewModel<T> : LayoutContentViewModel, ILayoutContentViewModel<T>
    {
        /// <summary>
        /// Holds default(T), null for reference types, until first set.
        /// </summary>
        private T _Content;
        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        public T Content
        {
            get => _Content;
            // Raises PropertyChanged only when the value differs by default equality; assigning an
            // equal value notifies nothing.
            set => SetProperty(ref _Content, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutContentViewModel{T}"/> class.
        /// </summary>
        /// <param name="presentationFactory">The presentation factory.</param>
        protected internal LayoutContentViewModel(IPresentationFactory presentationFactory)
            : base(presentationFactory, true)
        {
        }
    }
}
