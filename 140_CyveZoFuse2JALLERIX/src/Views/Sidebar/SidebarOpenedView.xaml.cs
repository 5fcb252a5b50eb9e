/*
 * Code-behind for the expanded sidebar, which lists six Prism region names and, like the collapsed
 * view, is kept alive only during a fitting session. It also records which element was clicked
 * first and stops Enter from leaving a bindable text box.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Prism.Regions;

using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.JALLERIX.ViewModels.Sidebar;
using CyveZo.Fuse3.Bindable.WPF;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;

namespace CyveZo.Fuse2.JALLERIX.Views.Sidebar
{
  public partial class SidebarOpenedView : ContentControl, IRegionsContainer, IRegionMemberLifetime
  {
    private readonly ISystemStateService _SystemStateService;

    public SidebarOpenedView(SidebarOpenedViewModel viewModel, ISystemStateService systemStateService)
    {
      // DataContext is set before InitializeComponent so that XAML bindings find the view model
      // when they are first evaluated.
      DataContext = viewModel;
      InitializeComponent();
      _SystemStateService = systemStateService;
    }

    public bool NotAutoPopulate { get; set; } = false;

    public bool IsPopulated { get; set; } = false;

    public IList<string> Regions => new List<string>
    {
      "SidebarOpenedPatientInfoRegion",
      "SidebarOpenedTeleAudiologyRegion",
      "SidebarOpenedInstrumentsRegion",
      "SidebarOpenedMediaPlayerRegion",
      "SidebarOpenedGpsRegion",
      "SidebarOpenedCloseRegion",
    };

    public bool KeepAlive => _SystemStateService.IsInFittingSession;

    private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
    {
      // Stores the sender's ToString text in a static property of NavigationItem, so the value is
      // shared process-wide rather than kept per view.
      NavigationItem.FirstClickNavigationID = sender.ToString();
    }

    /// <summary>
    /// Marks Enter as handled only when the original source's runtime type is exactly
    /// BindableTextBox; derived types still pass the key on, and other keys keep routing.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      // Override the Enter key down behavior inside a textbox in SidebarOpenedView
      if (e.Key == Key.Enter && e.OriginalSource.GetType() == typeof(BindableTextBox)) { e.Handled = true; }
    }
  }
}
