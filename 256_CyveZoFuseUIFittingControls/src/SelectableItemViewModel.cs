/*
 * Wraps a value of any type with an IsSelected flag that raises a change notification for binding.
 */
using System.Linq.Expressions;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;

namespace CyveZo.Fuse.UI.FittingControls
{
    public class SelectableItemViewModel<T> : BaseNotifyViewModel
    {
        private bool _IsSelected;

        public T Value { get; set; }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // The base helper stores the new value and names the IsSelected property through
                // the lambda.
                ChangeAndNotifyPropertyChanged(ref _IsSelected, value, () => IsSelected);
            }
        }
    }
}
