/*
 * Contract for a grid of correction curve cells with a fixed row and column count. It has a
 * validation pattern for cell input, a dirty flag, and commands for about, close, reset and save.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using CyveZo.Fuse2.CurveAdjustmentControl;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Pediatrics.ViewModels.Interfaces
{
    public interface IDSLv5ABRCorrectionsViewModel : IBaseViewModel
    {
        ObservableCollection<ICurveCell> Cells { get; }

        bool IsPreferenceDialog { get; }

        ICommand AboutCommand { get; }

        ICommand CloseCommand { get; }

        ICommand ResetCommand { get; }

        ICommand SaveCommand { get; }

        string ValidationPattern { get; }

        int Rows { get; }

        int Columns { get; }

        bool IsDirty { get; }
    }
}
