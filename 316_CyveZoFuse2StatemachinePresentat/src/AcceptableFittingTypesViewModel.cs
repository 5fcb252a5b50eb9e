/*
 * Holds the bindable state for choosing an acceptable fitting type: a label, a tooltip and a combo
 * box whose entries each wrap a FittingTypes value. Every setter goes through SetProperty, so
 * bindings are notified when a value changes.
 */
using Prism.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class AcceptableFittingTypesViewModel : BaseViewModel
    {
        private ObjectName _LabelContent;
        private ObjectName _TooltipContent;
        private IBindableComboBoxViewModel<IBindableContentControlViewModel<FittingTypes>> _ComboBox;

        /// <summary>
        /// Passes no string service manager and no dialog service to the base; the casts select the
        /// base constructor overload that takes these two types.
        /// </summary>
        public AcceptableFittingTypesViewModel()
            : base((IStringServiceManager)null, (ICyveZoDialogService)null)
        {
        }

        public ObjectName LabelContent
        {
            get => this._LabelContent;
            set => this.SetProperty(ref this._LabelContent, value);
        }

        /// <summary>
        /// The view must bind to the name TootipContent, which reads and writes _TooltipContent.
        /// </summary>
        public ObjectName TootipContent
        {
            get => this._TooltipContent;
            set => this.SetProperty(ref this._TooltipContent, value);
        }

        public IBindableComboBoxViewModel<IBindableContentControlViewModel<FittingTypes>> ComboBox
        {
            get => this._ComboBox;
            set => this.SetProperty(ref this._ComboBox, value);
        }

        /// <summary>
        /// Adds no cleanup of its own and only forwards to the base.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
