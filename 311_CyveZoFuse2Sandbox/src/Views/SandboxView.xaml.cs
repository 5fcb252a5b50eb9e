/*
 * Hosts the sandbox's outer navigation region and shows at most one popup dialog at a time in
 * response to ShowPopupViewEvent. The subscription lives from Loaded to Unloaded. Each event
 * builds a PopupView around the view model it carries and hands that model a close command, and
 * ClosePopup clears the stored popup so the next event can open another.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.Sandbox.Common;
using CyveZo.Fuse2.Sandbox.ViewModels;
using CyveZo.Fuse2.Sandbox.ViewModels.Dialogs;
using CyveZo.Fuse2.Sandbox.Views.Dialogs;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;

#nullable enable

namespace CyveZo.Fuse2.Sandbox.Views;

public partial class SandboxView : IRegionsContainer
{
  private readonly IEventAggregator? _EventAggregator;
  private PopupView? _PopupView;

  #region Constructors

  public SandboxView() : this(null, null)
  {
  }

  public SandboxView(SandboxViewModel? viewModel, IEventAggregator? eventAggregator)
  {
    if (viewModel != null)
    {
      DataContext = viewModel;
    }
    _EventAggregator = eventAggregator;

    InitializeComponent();
  }
  #endregion Constructors

  #region Private Event Handlers

  private void ContentControl_Loaded(object sender, RoutedEventArgs e)
  {
    _EventAggregator?.GetEvent<ShowPopupViewEvent>().Subscribe(ShowPopupView);

    // Allow the hosting window to shrink below its minimum size.
    Window? parentWindow = Window.GetWindow(this);
    if (parentWindow != null)
    {
      parentWindow.MinHeight = 0.0;
      parentWindow.MinWidth = 0.0;
    }
  }

  private void ContentControl_Unloaded(object sender, RoutedEventArgs e)
  {
    _EventAggregator?.GetEvent<ShowPopupViewEvent>().Unsubscribe(ShowPopupView);
  }

  private void ShowPopupView(DialogViewModel viewModel)
  {
    // While a popup is open, further requests are ignored, as is a null view model.
    if (_PopupView == null)
    {
      if (viewModel != null)
      {
        // The added command runs ClosePopup; its result argument is not used when closing.
        viewModel.AddCommand(new DelegateCommand<MessageBoxResults?>(ClosePopup));

        _PopupView = new PopupView(viewModel);
        _PopupView.PlacementTarget = this;
        _PopupView.IsOpen = true;
        viewModel.Initialize();
      }
    }
  }

  private void ClosePopup(MessageBoxResults? messageBoxResult)
  {
    if (_PopupView != null)
    {
      // Setting IsOpen to false triggers PopupView's OnClosed, which disposes the view model;
      // clearing the field re-enables ShowPopupView.
      _PopupView.IsOpen = false;
      _PopupView = null;
    }
  }
  #endregion Private Event Handlers

  #region Public IRegionsContainer Interface Implementation

  public bool NotAutoPopulate { get; set; }

  public bool IsPopulated { get; set; }

  public IList<string> Regions
  {
    get
    {
      return new List<string>()
      {
        { "SandboxNavigationContentRegion" }
      };
    }
  }
  #endregion Public IRegionsContainer Interface Implementation
}
