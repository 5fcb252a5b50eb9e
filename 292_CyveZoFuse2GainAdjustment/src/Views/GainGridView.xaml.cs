/*
 * Shows the gain grid and sends load and unload to the view model's navigation callbacks. While
 * loaded, it watches for a Ctrl+Shift+left click, which asks the view model to save the fitting
 * rule to a file.
 */
using Prism.Regions;
using System.Threading.Tasks;


using System.Windows;
using CyveZo.Fuse2.GainAdjustment.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse2.GainAdjustment.Support;

namespace CyveZo.Fuse2.GainAdjustment.Views;
public partial class GainGridView : ContentPresenter
{
    public GainGridView(GainGridViewModel viewModel)
    {
        DataContext = viewModel;

        InitializeComponent();
    }

    private void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
    {
        (DataContext as INavigationAware)?.OnNavigatedTo(null);
        // Removed again on Unloaded, so loading the view again does not stack handlers.
        PreviewMouseDown += OnPreviewMouseDown;
    }

    private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // PreviewMouseDown tunnels, so this check runs before child controls in the grid get the
        // click.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // If DataContext is not the grid view model, the click passes through
                    // unhandled.
                    GainGridViewModel? vm = DataContext as GainGridViewModel;
                    if (vm != null)
                    {
                        // Marked handled before the save so that child controls ignore this click.
                        e.Handled = true;
                        vm.SaveFittingRuleToFile().Await();
                    }
                }
            }
        }
    }

    private void ContentPresenter_Unloaded(object sender, RoutedEventArgs e)
    {
        (DataContext as INavigationAware)?.OnNavigatedFrom(null);
        PreviewMouseDown -= OnPreviewMouseDown;
    }
}
