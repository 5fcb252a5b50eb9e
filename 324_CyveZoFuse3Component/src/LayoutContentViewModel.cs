/*
 * Adds two things to the base title-and-thumbnail layout: a spacing value between title and
 * content, and a shared size group name. Both raise change notification through SetProperty.
 */
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component
{
    public abstract class LayoutContentViewModel : LayoutViewModel, ILayoutContentViewModel
    {
        private MaterialAllSizes _TitleContentSpacing;
        public MaterialAllSizes TitleContentSpacing
        {
            get => _TitleContentSpacing;
            set => SetProperty(ref _TitleContentSpacing, value);
        }

        private string _SpacingSharedSizeGroup;
        public string SpacingSharedSizeGroup
        {
            get => _SpacingSharedSizeGroup;
            set => SetProperty(ref _SpacingSharedSizeGroup, value);
        }

        protected internal LayoutContentViewModel(IPresentationFactory presentationFactory) :
            base(presentationFactory)
        {
            TitleContentSpacing = MaterialAllSizes.Empty;
            // This is the same group name string that LayoutViewModel assigns to
            // TitleSharedSizeGroup.
            SpacingSharedSizeGroup = "LayoutViewModel_Thumbnail_SharedSizeGroup";
        }

        /// <summary>
        /// Unlike the one-argument constructor, this one leaves SpacingSharedSizeGroup null. It
        /// also passes the content flag through to the base constructor.
        /// </summary>
        internal LayoutContentViewModel(IPresentationFactory presentationFactory, bool isActionItemWithContetViewModel) :
            base(presentationFactory, isActionItemWithContetViewModel)
        {
            TitleContentSpacing = MaterialAllSizes.Empty;
        }
    }
}
