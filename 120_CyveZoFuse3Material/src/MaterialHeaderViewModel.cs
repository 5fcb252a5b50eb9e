/*
 * View model for a header's title and close button, holding the button's command, parameter,
 * tooltip and automation id; each setter goes through the base SetProperty.
 * Material.PerformRegistration maps IMaterialHeaderViewModel to this type.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Material
{
    public class MaterialHeaderViewModel : MaterialBindableBaseViewModel, IMaterialHeaderViewModel
    {
        private object _Title;
        /// <summary>
        /// Typed as object, so it can hold a string or any other content.
        /// </summary>
        public object Title
        {
            get => this._Title;
            set => this.SetProperty(ref this._Title, value);
        }

        private ICommand _CloseCommand;
        public ICommand CloseCommand
        {
            get => this._CloseCommand;
            set => this.SetProperty(ref this._CloseCommand, value);
        }

        private object _CloseCommandParameter;
        public object CloseCommandParameter
        {
            get => this._CloseCommandParameter;
            set => this.SetProperty(ref this._CloseCommandParameter, value);
        }

        private object _CloseButtonToolTip;
        public object CloseButtonToolTip
        {
            get => this._CloseButtonToolTip;
            set => this.SetProperty(ref this._CloseButtonToolTip, value);
        }

        /// <summary>
        /// Flag for showing the close button's tooltip while the button is disabled.
        /// </summary>
        private bool _CloseButtonToolTipServiceShowOnDisabled;
        public bool CloseButtonToolTipServiceShowOnDisabled
        {
            get => this._CloseButtonToolTipServiceShowOnDisabled;
            set => this.SetProperty(ref this._CloseButtonToolTipServiceShowOnDisabled, value);
        }

        private string _CloseButtonAutomationId;
        public string CloseButtonAutomationId
        {
            get => this._CloseButtonAutomationId;
            set => this.SetProperty(ref this._CloseButtonAutomationId, value);
        }

        public MaterialHeaderViewModel()
            : base()
        {
            // The automation id starts as an empty string; every other field stays at its default
            // until set.
            this.CloseButtonAutomationId = string.Empty;
        }
    }
}
