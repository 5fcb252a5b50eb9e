/*
 * Code-behind that lets a ColorSelectionViewModel open a colour picker popup for one string
 * resource entry and writes the picked hex back into that entry. The constructor hands the view
 * model a launch command. Launching records the entry as current, keeps a clone of it, and opens a
 * ColorPickerPopupView whose view model reports every hex change back here. Each valid change is
 * written into the entry and pushed through UpdateHexValue. The popup fields gate launching to one
 * popup at a time, and both close handlers clear the tracked entries so a new launch can start.
 */
using Prism.Commands;
using CyveZo.Fuse2.Controls.Extended.WPF.Helper;
using CyveZo.Fuse2.Theming.ViewModels;
using CyveZo.Fuse2.Theming.ViewModels.Colors;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Theming.Views.Colors
{
    public partial class ColorSelectionView : ContentPresenter
    {
        /// <summary>
        /// Clone of the entry taken at launch; the quick-picker close handler applies it when
        /// nothing was selected.
        /// </summary>
        private StringResourceViewModel _CachedStringResourceViewModel;
        /// <summary>
        /// Entry being edited; HexUpdated and ColorSelectionChanged write into it, and both ignore
        /// input while it is null.
        /// </summary>
        private StringResourceViewModel _CurrentStringResourceViewModel;
        private ColorPickerPopupView _ColorPickerPopupView;
        private ColorQuickPickerPopupView _ColorQuickPickerPopupView;

        public ColorSelectionView() : this(null)
        {

        }

        public ColorSelectionView(ColorSelectionViewModel viewModel)
        {
            if (viewModel != null)
            {
                viewModel.LaunchColorPickerOrSelectionCommand = new DelegateCommand<StringResourceViewModel>(LaunchColorPickerOrSelection);
                DataContext = viewModel;
            }

            InitializeComponent();
        }       

        private bool CanLaunchColorPickerOrSelection(StringResourceViewModel viewModel)
        {
            bool text = false;

            if (viewModel != null)
            {
                if (DataContext is ColorSelectionViewModel vm)
                {
                    text = true; 
                }                
            }

            return text;
        }

        private void LaunchColorPickerOrSelection(StringResourceViewModel viewModel)
        {
            // Refused while either popup field is set, so a second launch cannot replace the
            // tracked entry mid-edit.
            if (CanLaunchColorPickerOrSelection(viewModel) &&
                _ColorPickerPopupView == null &&
                _ColorQuickPickerPopupView == null)
            {
                // Cloned before any edit so the pre-launch key and value survive changes made to
                // the live entry.
                _CachedStringResourceViewModel = viewModel.Clone() as StringResourceViewModel;
                _CurrentStringResourceViewModel = viewModel;

                if (viewModel != null)
                {
                    LaunchColorPicker();
                }
            }
        }

        private void ColorSelectionChanged(StringResourceViewModel viewModel)
        {
            if (_CurrentStringResourceViewModel != null &&
                viewModel != null &&
                viewModel.IsValidKey() && 
                ColorUtilities.IsStringHex(viewModel.Value))
            {
                // A selection with a valid ParentKey passes that on; otherwise its own Key becomes
                // the parent, so picking entry "A" with no parent sets ParentKey to "A".
                _CurrentStringResourceViewModel.ParentKey = viewModel.IsValidParentKey() ? viewModel.ParentKey : viewModel.Key;
                _CurrentStringResourceViewModel.Value = viewModel.Value;

                if (DataContext is ColorSelectionViewModel vm)
                {
                    vm.UpdateHexValue(_CurrentStringResourceViewModel);
                }
            }
        }

        private void HexUpdated(string hex)
        {
            // A value that fails ColorUtilities.IsStringHex leaves the entry and the view model
            // untouched.
            if (_CurrentStringResourceViewModel != null &&
                ColorUtilities.IsStringHex(hex))
            {
                _CurrentStringResourceViewModel.Value = hex;

                if (DataContext is ColorSelectionViewModel vm)
                {
                    vm.UpdateHexValue(_CurrentStringResourceViewModel);
                }                
            }
        }

        private void ColorPickerPopupView_Closed(object sender, EventArgs e)
        {
            if (_ColorPickerPopupView != null)
            {
                _ColorPickerPopupView.Closed -= ColorPickerPopupView_Closed;

                // The final popup hex is applied before the entry fields are cleared below,
                // because HexUpdated does nothing once the current entry is null.
                HexUpdated(_ColorPickerPopupView.Hex);

                _ColorPickerPopupView = null;
            }

            _CurrentStringResourceViewModel = null;
            _CachedStringResourceViewModel = null;
        }

        private void ColorQuickPickerPopupView_Closed(object sender, EventArgs e)
        {
            if (_ColorQuickPickerPopupView != null)
            {
                _ColorQuickPickerPopupView.Closed -= ColorQuickPickerPopupView_Closed;

                // With no selection, the cached clone is applied, putting back the key and value
                // the entry had at launch.
                ColorSelectionChanged(_ColorQuickPickerPopupView.SelectedStringResourceViewModel != null ? _ColorQuickPickerPopupView.SelectedStringResourceViewModel : _CachedStringResourceViewModel);

                _ColorQuickPickerPopupView = null;
            }

            _CurrentStringResourceViewModel = null;
            _CachedStringResourceViewModel = null;
        }

        private void LaunchColorPicker()
        {
            if (_ColorPickerPopupView == null &&
                _ColorQuickPickerPopupView == null &&
                _CurrentStringResourceViewModel != null &&
                _CurrentStringResourceViewModel.IsValid())
            {
                ColorPickerViewModel viewModel = new ColorPickerViewModel
                {
                    HexUpdatedCommand = new DelegateCommand<string>(HexUpdated)
                };

                // Seeds the picker without triggering HexUpdated, so opening the popup does not
                // write the unchanged value back.
                viewModel.SetDefaultHex(_CurrentStringResourceViewModel.Value);

                _ColorPickerPopupView = new ColorPickerPopupView(viewModel);
                // The Closed handler unsubscribes itself and nulls the field, which re-enables
                // launching.
                _ColorPickerPopupView.Closed += ColorPickerPopupView_Closed;
                _ColorPickerPopupView.IsOpen = true;
            }
        }
    }
}
