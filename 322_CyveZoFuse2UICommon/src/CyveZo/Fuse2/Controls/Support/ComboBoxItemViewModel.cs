/*
 * View model for one combo box entry: a display member and a value of independent generic types,
 * plus enable and visibility flags, each set through the base SetProperty. New items start enabled
 * and visible.
 */
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Controls.Support
{
    public class ComboBoxItemViewModel<TDisplayMember, TValue> : BaseViewModel
    {
        private TDisplayMember _DisplayMember;
        public TDisplayMember DisplayMember
        {
            get => _DisplayMember;
            set => SetProperty(ref _DisplayMember, value);
        }

        private TValue _Value;
        public TValue Value
        {
            get => _Value;
            set => SetProperty(ref _Value, value);
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get => _IsEnabled;
            set => SetProperty(ref _IsEnabled, value);
        }

        private bool _IsVisible;
        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        public ComboBoxItemViewModel() : base()
        {
            IsEnabled = true;
            IsVisible = true;
        }
    }
}
