/*
 * A bindable view model that holds a label, a tooltip, a description and a combo box of preference
 * values, and stores each through the base SetProperty. It passes nulls to the base constructor,
 * and its Dispose only calls the base.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
 
namespace CyveZo.Fuse2.Patient.ViewModels
{
    public class AcceptableNoiseLevelSettingsViewModel : BaseViewModel
    {
        private ObjectName _LabelContent;
        public ObjectName LabelContent
        {
            get { return _LabelContent; }
            set { SetProperty(ref _LabelContent, value); }
        }

        private ObjectName _TooltipContent;
        /// <summary>
        /// The property is spelled TootipContent, but it reads and writes the _TooltipContent
        /// field.
        /// </summary>
        public ObjectName TootipContent
        {
            get { return _TooltipContent; }
            set { SetProperty(ref _TooltipContent, value); }
        }

        private ObjectName _Description;
        public ObjectName Description
        {
            get { return _Description; }
            set { SetProperty(ref _Description, value); }
        }

        /// <summary>
        /// Each combo box entry wraps a PreferenceValue as its content.
        /// </summary>
        private IBindableComboBoxViewModel<IBindableContentControlViewModel<PreferenceValue>> _comboBox;
        public IBindableComboBoxViewModel<IBindableContentControlViewModel<PreferenceValue>> ComboBox
        {
            get { return _comboBox; }
            set { SetProperty(ref _comboBox, value); }
        }

        public AcceptableNoiseLevelSettingsViewModel()
            : base(null, null)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
