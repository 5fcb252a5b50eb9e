/*
 * Builds a combo box item that shows text: the constructor gets a text view model from the
 * presentation factory, sets its font size to body and its weight to semibold, and exposes it
 * through Content, whose setter raises a property-changed notification through the inherited
 * SetProperty.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using Prism.Mvvm;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.XPlatform.Logging.Interfaces;

    public class PhysicalPropertiesComboBoxItemTextViewModel : PhysicalPropertiesComboBoxItemViewModel
    {
        private ITextViewModel _Content;

        public ITextViewModel Content
        {
            get { return this._Content; }
            set { this.SetProperty(ref this._Content, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicalPropertiesComboBoxItemTextViewModel"/> class.
        /// </summary>
        /// <param name="presentationFactory">the factory used to create presentation.</param>
        /// <param name="logger">The application logger.</param>
        public PhysicalPropertiesComboBoxItemTextViewModel(IPresentationFactory presentationFactory, ILogger logger)
            : base(logger)
        {
            this.Content = presentationFactory?.CreateTextViewModel();
            this.Content.FontSize = FontSize.Body;
            this.Content.FontWeight = CyveZo.Fuse3.Bindable.Interfaces.FontWeight.SemiBold;
        }
    }
}
