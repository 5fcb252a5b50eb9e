/*
 * Confirmation dialog whose response is an EarSide: the assigned view model becomes the binding
 * source, and GetResponse reads its accepted flag and side choice.
 */
namespace CyveZo.Fuse.UI.Tsg.Views
{
    using System.Windows;
    using CyveZo.Fuse.Common;
    using Support.ViewModelSupport;
    using Tsg.ViewModels;

    public partial class ConfirmTsgLink : Window, IResponseWindow<EarSide>
    {
        private ConfirmTsgLinkViewModel _ViewModel;

        public ViewModelBase ViewModel
        {
            get { return _ViewModel; }
            set { SetViewModel(value); }
        }

        public ConfirmTsgLink()
        {
            InitializeComponent();
        }

        public EarSide GetResponse()
        {
            // No view model or not accepted gives NO_EARS; otherwise IsRightSelected picks the
            // side.
            return _ViewModel != null && _ViewModel.IsAccepted
              ? _ViewModel.IsRightSelected
                ? EarSide.RIGHT_EAR
                : EarSide.LEFT_EAR
              : EarSide.NO_EARS;
        }

        public void SetDefaultResponse(EarSide defaultResponse)
        {
            // Only a LEFT_EAR default acts, and only after ViewModel is set.
            if (_ViewModel != null && defaultResponse == EarSide.LEFT_EAR)
            {
                _ViewModel.IsRightSelected = false;
            }
        }

        private void OnViewModelDisposing()
        {
            if (_ViewModel != null)
            {
                _ViewModel.Commands["Cancel"].Execute(this);
            }
        }

        private void SetViewModel(ViewModelBase value)
        {
            // Other types, and null, are ignored; the current view model stays.
            if (value != null && value is ConfirmTsgLinkViewModel)
            {
                if (_ViewModel != null)
                {
                    // Unhook the old view model so its disposal no longer cancels this window.
                    _ViewModel.Disposing -= OnViewModelDisposing;
                }

                DataContext = _ViewModel = (ConfirmTsgLinkViewModel) value;
                _ViewModel.Disposing += OnViewModelDisposing;
            }
        }
    }
}
