/*
 * Represents one selectable environment row together with its chosen ear side. The side command
 * sets EarSide and hands this row back to the owner through the callback given at construction.
 * Dispose drops that callback, so later commands no longer notify anyone.
 */
using System;
using System.Windows.Input;
using CyveZo.Fuse3.DomainSupport;
using Prism.Commands;
using Prism.Mvvm;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public class EnvironmentViewModel : BindableBase, IDisposable
    {
        private Action<EnvironmentViewModel> _SelectionCallBack;
       
        public EnvironmentViewModel(Action<EnvironmentViewModel> selectionCallBack)
        {
            _SelectionCallBack = selectionCallBack;
            SideSelectionCommand = new DelegateCommand<EarSide?>(OnEarSideSelected);
        }

        private DomainEnvironment _Environment;
        public DomainEnvironment Environment
        {
            get => _Environment;
            set => SetProperty(ref _Environment, value);
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get => _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }

        private EarSide _EarSide;
        public EarSide EarSide
        {
            get => _EarSide;
            set => SetProperty(ref _EarSide, value);
        }

        public ICommand SideSelectionCommand { get; set; }

        private void OnEarSideSelected(EarSide? side)
        {
            // A null parameter from the view is ignored: EarSide keeps its old value and the owner
            // is not called.
            if (side.HasValue)
            {
                EarSide = side.Value;

                // Invoked after EarSide is set, so the owner reads the new side from the row it is
                // passed.
                _SelectionCallBack?.Invoke(this);
            }
        }

        public void Dispose()
        {
            _SelectionCallBack = null;
        }
    }
}
