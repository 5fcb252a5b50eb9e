/*
 * A divider entry for the physical properties combo boxes. It wraps a separator view model from
 * the presentation factory and inherits the enabled flag and automation id from the shared item
 * base.
 */
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    public class PhysicalPropertiesComboBoxItemSeparatorViewModel : PhysicalPropertiesComboBoxItemViewModel
    {
        #region Separator

        /// <summary>
        /// The Separator
        /// </summary>
        private ISeparatorViewModel _Separator;

        /// <summary>
        /// Gets or sets the Separator.
        /// </summary>
        /// 
        /// <value>
        /// The Separator.
        /// </value>
        public ISeparatorViewModel Separator
        {
            get { return _Separator; }
            set { SetProperty(ref _Separator, value); }
        }

        #endregion

        #region Constructor

        public PhysicalPropertiesComboBoxItemSeparatorViewModel(IPresentationFactory presentationFactory, ILogger logger) : base(logger)
        {
            // The call is null-conditional, so with no factory the item is still built but
            // Separator stays null.
            this.Separator = presentationFactory?.CreateSeparatorViewModel();
            // The base class starts IsEnabled as true, and a divider switches it off.
            IsEnabled = false;
        }

        #endregion
    }
}
