/*
 * A text entry for the physical properties combo boxes. It holds a text view model from the
 * presentation factory, styled small and semi-bold, next to the base item's enabled flag and
 * automation id.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    public class PhysicalPropertiesComboBoxItemTextViewModel : PhysicalPropertiesComboBoxItemViewModel
    {
        #region Content

        /// <summary>
        /// The Content
        /// </summary>
        private ITextViewModel _Content;

        /// <summary>
        /// The Content
        /// </summary>
        public ITextViewModel Content
        {
            get { return _Content; }
            set { SetProperty(ref _Content, value); }
        }

        #endregion

        #region Constructor

        public PhysicalPropertiesComboBoxItemTextViewModel(IPresentationFactory presentationFactory, ILogger logger) : base(logger)
        {
            this.Content = presentationFactory?.CreateTextViewModel();
            // Styling is set on the new text view model right after it is created, so every text
            // item built here gets the same font size and weight.
            this.Content.FontSize = Fuse3.Presentation.Interfaces.FontSize.Small;
            this.Content.FontWeight = Fuse3.Bindable.Interfaces.FontWeight.SemiBold;
        }

        #endregion
    }
}
