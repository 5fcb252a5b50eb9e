/*
 * Code-behind for the components parent view: it takes an optional view model as its data context
 * and reports one nested region, SandboxComponentsNavigationContentRegion, into which
 * SandboxModule registers ComponentsDemoView.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.Sandbox.ViewModels.Components;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;

#nullable enable

namespace CyveZo.Fuse2.Sandbox.Views.Components;

public partial class ComponentsView : IRegionsContainer
{
  #region Constructors

  public ComponentsView() : this(null)
  {
  }

  public ComponentsView(ComponentsViewModel? viewModel)
  {
    // With no view model, DataContext is left unset here and is inherited from the parent element.
    if (viewModel != null)
    {
      DataContext = viewModel;
    }

    InitializeComponent();
  }
  #endregion Constructors

  #region Public IRegionsContainer Interface Implementation

  public bool NotAutoPopulate { get; set; }

  public bool IsPopulated { get; set; }

  public IList<string> Regions
  {
    get
    {
      // A fresh list is built on every read, so changes a caller makes to it are not kept.
      return new List<string>()
      {
        { "SandboxComponentsNavigationContentRegion" }
      };
    }
  }
  #endregion Public IRegionsContainer Interface Implementation
}
