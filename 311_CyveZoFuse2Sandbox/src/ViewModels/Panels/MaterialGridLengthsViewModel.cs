/*
 * Pairs a read-only title and MaterialGridLength with an editable list of named nullable lengths
 * and a check state. Setting IsChecked goes through SetProperty with Checked as its callback. That
 * callback runs CheckedCommand, passing this view model, only when the new state is checked and
 * the command allows it; unchecking runs nothing. The parameterless constructor leaves Title and
 * MaterialGridLength null.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Panels
{
    public class MaterialGridLengthsViewModel : MaterialBindableBaseViewModel
    {

        private readonly ObjectName _Title;
        public ObjectName Title
        {
            get => _Title;
        }

        private readonly MaterialGridLength _MaterialGridLength;
        public MaterialGridLength MaterialGridLength
        {
            get => _MaterialGridLength;
        }

        /// <summary>
        /// Not filled in this class; the owner supplies it, and each entry's length may be null.
        /// </summary>
        private ObservableCollection<BinableKeyValuePairViewModel<ObjectName, double?>> _GridLengths;
        public ObservableCollection<BinableKeyValuePairViewModel<ObjectName, double?>> GridLengths
        {
            get => _GridLengths;
            set => SetProperty(ref _GridLengths, value);
        }

        private bool _IsChecked;
        public bool IsChecked
        {
            get => _IsChecked;
            set => SetProperty(ref _IsChecked, value, Checked);
        }

        private ICommand _CheckedCommand;
        public ICommand CheckedCommand
        {
            get => _CheckedCommand;
            set => SetProperty(ref _CheckedCommand, value);
        }

        public MaterialGridLengthsViewModel()
            : this(null, null)
        {
        }

        public MaterialGridLengthsViewModel(ObjectName title, MaterialGridLength materialGridLength)
        {
            _Title        = title;
            _MaterialGridLength = materialGridLength;
        }

        private void Checked()
        {
            // All three conditions must hold; a null command or a refused CanExecute skips the
            // call without error.
            if (IsChecked && CheckedCommand != null && CheckedCommand.CanExecute(this))
            {
                // Passing this lets the handler know which item was checked.
                CheckedCommand.Execute(this);
            }
        }
    }
}
