/*
 * Base bindable state for a layout row: a thumbnail material item, a title text model, the spacing
 * between them and a shared size group name. The thumbnail and title objects are created once and
 * cannot be replaced; only their contents change. Properties backed by SetProperty raise
 * PropertyChanged only when the value differs.
 */
using Prism.Mvvm;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component
{
    public class LayoutViewModel : BindableBase, ILayoutViewModel
    {
        public IMaterialItem Thumbnail { get; }

        public ITextViewModel Title { get; }

        private bool _IsThumbnailSizeRestrictedToTitle;
        public bool IsThumbnailSizeRestrictedToTitle
        {
            get => _IsThumbnailSizeRestrictedToTitle;
            set => SetProperty(ref _IsThumbnailSizeRestrictedToTitle, value);
        }

        private MaterialAllSizes _ThumbnailTitleSpacing;
        public MaterialAllSizes ThumbnailTitleSpacing
        {
            get => _ThumbnailTitleSpacing;
            set => SetProperty(ref _ThumbnailTitleSpacing, value);
        }

        private string _TitleSharedSizeGroup;
        public string TitleSharedSizeGroup
        {
            get => _TitleSharedSizeGroup;
            set => SetProperty(ref _TitleSharedSizeGroup, value);
        }

        /// <summary>
        /// Set only through the two-argument constructor. It stays false otherwise and never raises
        /// change notification.
        /// </summary>
        public bool IsActionItemWithContetViewModel { get; private set; }

        protected internal LayoutViewModel(IPresentationFactory presentationFactory)
        {
            Thumbnail = new MaterialItem(true);
            // Title is null when no presentation factory is given.
            Title = presentationFactory?.CreateTextViewModel();
            ThumbnailTitleSpacing = MaterialAllSizes.Empty;
            TitleSharedSizeGroup = "LayoutViewModel_Thumbnail_SharedSizeGroup";
        }

        /// <summary>
        /// Chains to the one-argument constructor so that all defaults are set before the flag is
        /// stored.
        /// </summary>
        internal LayoutViewModel(IPresentationFactory presentationFactory, bool isActionItemWithContetViewModel) :
            this(presentationFactory)
        {
            IsActionItemWithContetViewModel = isActionItemWithContetViewModel;
        }
    }
}
