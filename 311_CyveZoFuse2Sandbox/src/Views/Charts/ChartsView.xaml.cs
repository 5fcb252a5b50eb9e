/*
 * Code-behind for the charts parent view: it takes an optional view model as its data context and
 * reports one nested region, SandboxChartsNavigationContentRegion, into which SandboxModule
 * registers the audiogram demo view.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.Sandbox.ViewModels.Charts;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;

#nullable enable

namespace CyveZo.Fuse2.Sandbox.Views.Charts;

public partial class ChartsView : IRegionsContainer
{
  #region Constructors

  public ChartsView() : this(null)
  {
  }

  public ChartsView(ChartsViewModel? viewModel)
  {
    // With no view model, as from the parameterless constructor, DataContext is left unset here
    // and is inherited from the parent element.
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
        { "SandboxChartsNavigationContentRegion" }
      };
    }
  }
  #endregion Public IRegionsContainer Interface Implementation
}
