/*
 * Base for the combo box item view models: it derives from Prism's BindableBase, so setting
 * AutomationId raises a property-changed notification only when the new value differs from the
 * stored one.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using Prism.Mvvm;
    using CyveZo.XPlatform.Logging.Interfaces;

    public class PhysicalPropertiesComboBoxItemViewModel : BindableBase
    {
        private string _AutomationId;

        public string AutomationId
        {
            get { return this._AutomationId; }
            set { this.SetProperty(ref this._AutomationId, value); }
        }

        public PhysicalPropertiesComboBoxItemViewModel(ILogger logger) { }
    }
}
