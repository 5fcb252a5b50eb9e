/*
 * Code-behind for the panels parent view: it takes an optional view model as its data context and
 * reports one nested region, SandboxPanelsNavigationContentRegion, into which SandboxModule
 * registers MaterialGridLiveDemoView.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.Sandbox.ViewModels.Panels;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;

#nullable enable

namespace CyveZo.Fuse2.Sandbox.Views.Panels;

public partial class PanelsView : IRegionsContainer
{
  #region Constructors

  public PanelsView() : this(null)
  {
  }

  public PanelsView(PanelsViewModel? viewModel)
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
      return new List<string>()
      {
        { "SandboxPanelsNavigationContentRegion" }
      };
    }
  }
  #endregion Public IRegionsContainer Interface Implementation
}
