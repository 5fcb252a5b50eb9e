/*
 * Holds the bindable state for an item with a title text and two thumbnails. It combines a title
 * model from the presentation factory, two new material items, and flags that a view reads to size
 * and show those thumbnails. Properties backed by SetProperty raise change notification only when
 * the value actually changes; the plain auto-properties never notify.
 */
using Prism.Mvvm;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component
{
    public class ActionItemViewModel : BindableBase, IActionItemViewModel
    {
        public ITextViewModel Title { get; }

        public IMaterialItem TitleThumbnail { get; }
        public IMaterialItem ContentThumbnail { get; }

        private bool _IsTitleThumbnailSizeRestrictedToTitle;
        public bool IsTitleThumbnailSizeRestrictedToTitle
        {
            get => _IsTitleThumbnailSizeRestrictedToTitle;
            set => SetProperty(ref _IsTitleThumbnailSizeRestrictedToTitle, value);
        }

        private bool _IsContentThumbnailSizeRestrictedToTitle;
        public bool IsContentThumbnailSizeRestrictedToTitle
        {
            get => _IsContentThumbnailSizeRestrictedToTitle;
            set => SetProperty(ref _IsContentThumbnailSizeRestrictedToTitle, value);
        }

        public bool IsActionItemWithContetViewModel { get; private set; }

        private bool _IsContentThumbnailVisible;
        public bool IsContentThumbnailVisible
        {
            get => _IsContentThumbnailVisible;
            set => SetProperty(ref _IsContentThumbnailVisible, value);
        }

        public bool UseContentThumbnailMargins { get; set; }

        protected internal ActionItemViewModel(IPresentationFactory presentationFactory)
        {
            // Title is null when no factory is passed. The wrapping and trimming below are then
            // skipped, and Title stays null for the object's lifetime because it has no setter.
            Title = presentationFactory?.CreateTextViewModel();
            if (Title != null)
            {
                Title.TextWrapping = TextWrapping.WrapWithOverflow;
                Title.TextTrimming = TextTrimming.WordEllipsis;
            }
            TitleThumbnail = new MaterialItem();
            ContentThumbnail = new MaterialItem();
            // Both of these start true. The two size-restriction flags start false because their
            // fields are not assigned here.
            UseContentThumbnailMargins = true;
            IsContentThumbnailVisible = true;
        }

        /// <summary>
        /// Runs the one-argument constructor first, so all the defaults are in place before the
        /// flag is stored.
        /// </summary>
        internal ActionItemViewModel(IPresentationFactory presentationFactory, bool isActionItemWithContetViewModel) :
            this(presentationFactory)
        {
            IsActionItemWithContetViewModel = isActionItemWithContetViewModel;
        }
    }
}
