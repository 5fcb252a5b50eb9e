namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using Prism.Mvvm;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.XPlatform.Logging.Interfaces;

    /// <summary>
    /// List item that holds only a separator view model, used to divide groups of entries in the
    /// list.
    /// </summary>
    public class PhysicalPropertiesComboBoxItemSeparatorViewModel : PhysicalPropertiesComboBoxItemViewModel
    {
        private ISeparatorViewModel _Separator;

        public ISeparatorViewModel Separator
        {
            get { return this._Separator; }
            set { this.SetProperty(ref this._Separator, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicalPropertiesComboBoxItemSeparatorViewModel"/> class.
        /// </summary>
        /// <param name="presentationFactory">The factory used to create presentation.</param>
        /// <param name="logger">The application logger.</param>
        public PhysicalPropertiesComboBoxItemSeparatorViewModel(IPresentationFactory presentationFactory, ILogger logger)
            : base(logger)
        {
            // With a null factory the separator stays null; nothing else in this class depends on
            // it being set.
            this.Separator = presentationFactory?.CreateSeparatorViewModel();
        }
    }
}
