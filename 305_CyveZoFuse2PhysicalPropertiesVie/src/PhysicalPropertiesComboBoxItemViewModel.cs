using Prism.Mvvm;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    /// <summary>
    /// Base for all physical-property combo box items. It carries enabled state and an automation
    /// id for UI tests.
    /// </summary>
    public class PhysicalPropertiesComboBoxItemViewModel : BindableBase
    {
        #region IsEnabled

        /// <summary>
        /// The is enabled
        /// </summary>
        private bool _IsEnabled = true;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { SetProperty(ref _IsEnabled, value); }
        }

        #endregion

        #region Automation Id

        /// <summary>
        /// The automation id
        /// </summary>
        private string _AutomationId;

        /// <summary>
        /// Gets or sets the automation id.
        /// </summary>
        /// <value>
        /// The automation id.
        /// </value>
        public string AutomationId
        {
            get { return _AutomationId; }
            set { SetProperty(ref _AutomationId, value); }
        }

        #endregion

        #region Constructor

        public PhysicalPropertiesComboBoxItemViewModel(ILogger logger)
        {
   
        }

        #endregion
    }
}
