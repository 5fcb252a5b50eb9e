using System.Windows.Controls;
using Prism.Events;
using CyveZo.Fuse2.FSNotify.ViewModels;

namespace CyveZo.Fuse2.FSNotify.Views;

/// <summary>
/// The notifier's settings popup, which NotifyViewModel builds once and reuses.
/// </summary>
public partial class SettingsView : ContentPresenter
{
    public SettingsView(SettingsViewModel viewModel, IEventAggregator eventAggregator)
    {
        DataContext = viewModel;
        InitializeComponent();
    }
}
