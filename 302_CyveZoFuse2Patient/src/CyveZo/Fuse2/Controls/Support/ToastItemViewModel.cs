/*
 * Holds one nullable integer for binding; Prism's SetProperty raises PropertyChanged only when the
 * assigned value differs.
 */
using Prism.Mvvm;

namespace CyveZo.Fuse2.Controls.Support
{
    public class ToastItemViewModel : BindableBase
    {
        private int? _ToastNotification;
        public int? ToastNotification
        {
            get => _ToastNotification;
            set
            {
                SetProperty(value: value, storage: ref _ToastNotification);
            }
        }
    }
}
