/*
 * A layout with a title, a thumbnail and a hyperlink. It holds a text model for the link, an
 * ICommand property for it, and a spacing value between the title and the link. The spacing and
 * group-name properties notify on change.
 */
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Windows.Input;

namespace CyveZo.Fuse3.Component
{
    public class LayoutHyperlinkViewModel : LayoutViewModel, ILayoutHyperlinkViewModel
    {
        private MaterialAllSizes _TitleHyperlinkSpacing;
        public MaterialAllSizes TitleHyperlinkSpacing
        {
            get => _TitleHyperlinkSpacing;
            set => SetProperty(ref _TitleHyperlinkSpacing, value);
        }

        private string _SpacingSharedSizeGroup;
        public string SpacingSharedSizeGroup
        {
            get => _SpacingSharedSizeGroup;
            set => SetProperty(ref _SpacingSharedSizeGroup, value);
        }

        /// <summary>
        /// HyperlinkText and HyperlinkCommand use plain setters, so replacing either one raises no
        /// PropertyChanged. A bound view keeps whatever object it read first.
        /// </summary>
        private ITextViewModel _HyperlinkText;
        public ITextViewModel HyperlinkText
        {
            get => _HyperlinkText;
            set => _HyperlinkText = value;
        }

        private ICommand _HyperlinkCommand;
        public ICommand HyperlinkCommand
        {
            get => _HyperlinkCommand;
            set => _HyperlinkCommand = value;
        }

        protected internal LayoutHyperlinkViewModel(IPresentationFactory presentationFactory) :
            base(presentationFactory)
        {
            // HyperlinkText is null when no factory is passed. HyperlinkCommand is left null for a
            // caller to assign.
            HyperlinkText = presentationFactory?.CreateTextViewModel();
            TitleHyperlinkSpacing = MaterialAllSizes.Empty;
            SpacingSharedSizeGroup = "LayoutViewModel_Thumbnail_SharedSizeGroup";
        }
    }
}
