using System;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.Tsg.ViewModels
{
    /// <summary>
    /// The link confirmation: which ear's TSG the other takes (the right unless the left is chosen),
    /// accepted or cancelled; disposing it cancels its window.
    /// </summary>
    public class ConfirmTsgLinkViewModel : ViewModelBase
    {
        private bool _IsRightSelected = true;

        public event Action Disposing;

        public ConfirmTsgLinkViewModel(IStringServiceManager stringService, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            AddCommand("Ok", new DelegateCommand(p => { IsAccepted = true; CloseWindow(true); }));
            AddCommand("Cancel", new DelegateCommand(p => { IsAccepted = false; CloseWindow(false); }));
        }

        public bool IsAccepted { get; private set; }

        public bool IsRightSelected
        {
            get => _IsRightSelected;
            set { _IsRightSelected = value; RaisePropertyChanged(nameof(IsRightSelected)); }
        }

        public override void Dispose()
        {
            Disposing?.Invoke();
            base.Dispose();
        }
    }
}
